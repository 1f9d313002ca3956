using ValreNor.Classes.COMReader;
using ValreNor.COMReader;
using System.Windows.Controls;
using System.Windows.Data;

namespace ValreNor.Windows
{
    /// <summary>
    /// Logique d'interaction pour ChannelVisualiser.xaml
    /// </summary>
    public partial class ChannelVisualiser : UserControl
    {

        internal COMReader.COMReader chan;


        public ChannelVisualiser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only "MUX4", "MUX8" and "MUXE" select a reader; any other name leaves chan as it was.
        /// </summary>
        internal void StartMultiListening(string portCom, string instrumentName)
        {
            switch (instrumentName)
            {
                case "MUX4":
                    chan = new MUX4(portCom);
                    break;
                case "MUX8":
                    chan = new MUX8(portCom);
                    break;
                case "MUXE":
                    chan = new MUXE(portCom);
                    break;
            }

            chan.LoadListInst();
            chan.ResetValues();
            chan.QueryValue();

            // This method may run off the UI thread, so the binding is set through the dispatcher,
            // which waits until it is applied. The reader writes Values from the serial port's
            // thread, so the binding is told to accept changes from another thread.
            Dispatcher.Invoke(() =>
            {
                BindingOperations.EnableCollectionSynchronization(chan.Values, chan.Values);
                DataContext = chan;
            });
        }


        internal void StopMultiListening()
        {
            // The port is closed and disposed, but chan keeps its reference.
            chan.sp.Close();
            chan.sp.Dispose();
        }

        private void Send_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            
        }
    }
}
