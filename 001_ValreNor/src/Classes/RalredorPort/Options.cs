/*
 * Keeps one shared set of serial-port and instrument settings for the whole program, reached
 * through the lazily created Instance. It holds the current SerialPort with the instrument number,
 * name, listening mode, COM number and an interactive string, and each one is read and written
 * through its own getter and setter. SetPortCom closes and disposes the held port before it takes
 * the new one. UnSetPortCom closes and disposes the port but keeps the reference.
 */
using System.IO.Ports;

namespace ValreNor.Classes.RalredorPort
{
    class Options
    {
        private static Options instance;
        private int numInstrument;
        private string instrumentName;
        private ListenMode listenMode;

        internal string ComNumber { get; set; }

        /// <summary>
        /// Starts as an unopened port, so the first SetPortCom or UnSetPortCom has an object to
        /// close.
        /// </summary>
        SerialPort portCom = new SerialPort();
        private string interactive;

        public static Options Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Options();
                }
                return instance;
            }
        }

        /// <summary>
        /// Private so that Instance is the only way to get an Options.
        /// </summary>
        private Options() { }

        internal int GetNumInstrument()
        {
            return numInstrument;
        }

        internal void SetNumInstrument(int numInstr)
        {
            numInstrument = numInstr;
        }

        internal SerialPort GetPortCom()
        {
            return portCom;
        }

        internal void SetPortCom(SerialPort port)
        {
            portCom.Close();
            portCom.Dispose();
            portCom = port;
        }
        internal void UnSetPortCom()
        {
            portCom.Close();
            portCom.Dispose();
        }
        public enum ListenMode { Multiplexed, Adressed};

        internal ListenMode GetMode()
        {
            return listenMode;
        }

        internal void SetMode(ListenMode mode)
        {
            listenMode = mode;
        }

        internal void SetInstrumentName(string name)
        {
            instrumentName = name;
        }

        internal string GetInstrumentName()
        {
            return instrumentName;
        }

        internal void SetInteractive(string interactive)
        {
            this.interactive = interactive;
        }

        internal string GetInteractive()
        {
            return interactive;
        }
    }
}
