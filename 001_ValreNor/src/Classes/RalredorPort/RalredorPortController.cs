/*
 * Receives configuration commands over the named pipe "RalredorPipe" and starts the matching
 * listener. LaunchOrRelaunch starts a background thread running StartServer and prepares, but does
 * not start, an external process. StartServer reads one line per client, stops any running
 * listener, hands the line to SuperParser.ParseDataFromLine and, on success, calls StartListening.
 * StartListening then does one of three things: it launches the external process, it hands the
 * port to the channel visualiser's multiplexer reader, or it opens the port itself and attaches
 * DataReceivedHandler, which types each reply through SendKeys. The Options singleton carries the
 * parsed settings between these steps.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.IO.Ports;
using System.Windows.Forms;
using ValreNor.Windows;

using System.Diagnostics;
using System.Threading;

namespace ValreNor.Classes.RalredorPort
{
    class RalredorPortController
    {
        /// <summary>
        /// Holds the part of a serial reply received so far; it survives across DataReceived calls
        /// until a carriage return completes the line.
        /// </summary>
        private string tmpSPData;
        /// <summary>
        /// Keeps StartServer looping; only an exception in the pipe loop clears it, and after that
        /// no more commands are read.
        /// </summary>
        private bool alive;
        /// <summary>
        /// Starts true so the first command does not try to kill a process that was never started;
        /// StartListening clears it and the Exited handler sets it again.
        /// </summary>
        private bool SteinProcessExited = true;

        // nouveau thread
        private Thread serverThread;
        private Process SteinProcess;

        private ChannelVisualiser channelVisualiser;

        public RalredorPortController(ChannelVisualiser channelVisualiser)
        {
            alive = true;
            this.channelVisualiser = channelVisualiser;
        }

        /// <summary>
        /// Always returns true. The process object created here is reused by each StartListening
        /// call, which sets its arguments and starts it.
        /// </summary>
        public bool LaunchOrRelaunch()
        {
            SteinProcess = new Process();
            // création et exécution du thread
            serverThread = new Thread(StartServer);
            // A background thread, so the wait for a pipe client does not keep the process alive.
            serverThread.IsBackground = true;
            serverThread.Start();

            SteinProcess.StartInfo.FileName = Path.Combine(Environment.CurrentDirectory, @"SteinWald\SolnoTix.exe");
            SteinProcess.EnableRaisingEvents = true;
            SteinProcess.Exited += SteinProcess_Exited;
            SteinProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            SteinProcess.StartInfo.CreateNoWindow = false;
            return true;
        }

        public void StartServer()
        {
            try
            {
                while (alive)
                {
                    // A fresh pipe instance is made for each client and disposed after its single
                    // line, so each connection carries one command.
                    NamedPipeServerStream pipe = new NamedPipeServerStream("RalredorPipe", PipeDirection.InOut);
                    pipe.WaitForConnection();
                    StreamReader pipeReader = new StreamReader(pipe);
                    string line = pipeReader.ReadLine();
                    // An empty or missing line closes this connection and waits for the next one
                    // without touching the running listener.
                    if (string.IsNullOrEmpty(line))
                    {
                        pipeReader.Close();
                        pipe.Close();
                        pipe.Dispose();
                        continue;
                    }
                    // A running listener holds the serial port, so it is killed, with a short
                    // pause, before new settings are applied; one that has just exited is passed over.
                    if (!SteinProcessExited)
                    {
                        // Kill can throw InvalidOperationException when the process ended after
                        // the flag was read; that case is ignored.
                        try { SteinProcess.Kill(); } catch (InvalidOperationException) { }
                        Thread.Sleep(200);
                    }
                    // A running multiplexer reader holds its port too.
                    if (channelVisualiser.chan != null)
                    {
                        channelVisualiser.StopMultiListening();
                    }
                    // A false result, such as a StopListening command, leaves nothing running,
                    // because both listeners were already stopped above.
                    if (SuperParser.ParseDataFromLine(line))
                        StartListening();
                    else Global.WriteLine("Parametre non correct ou arrêt demandé, la configuration reste la même");
                    pipeReader.Close();
                    pipe.Close();
                    pipe.Dispose();
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a pipe instance that cannot be created, ends the loop for
                // good.
                Global.WriteLine($"Pipe connection failed : {e.Message}");
                alive = false;
            }
        }

        internal void StartListening()
        {
            Options o = Options.Instance;
            SerialPort serialPort = o.GetPortCom();

            if (o.GetInstrumentName() == "Steinwald")
            {
                try
                {
                    // The arguments are the port name in quotes, with any quotes inside it
                    // removed, then the instrument number, e.g. "COM3" 2.
                    SteinProcess.StartInfo.Arguments = $"\"{serialPort.PortName.Replace("\"", "")}\" {o.GetNumInstrument()}";
                    Console.WriteLine("ArgsLine");
                    Console.WriteLine(SteinProcess.StartInfo.Arguments);
                    SteinProcess.Start();
                    SteinProcessExited = false;
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Unable to launch SolnoTix : {e}");
                }
            }
            else
            {
                // For an interactive command the parser builds no port, so the port name comes
                // from o.ComNumber and not from serialPort.
                if (string.Equals(o.GetInteractive(), "true"))
                {
                    channelVisualiser.StartMultiListening(o.ComNumber, o.GetInstrumentName());
                    return;
                }
                try
                {
                    Global.WriteLine($"Listening to port {serialPort.PortName} on Instrument Number {o.GetNumInstrument()} and Instrument Name {o.GetInstrumentName()} with mode : {o.GetMode()}");
                    serialPort.Open();
                }
                catch (Exception e)
                {
                    Global.WriteLine("Le port ne peut être ouvert veuillez vérifier la configuration");
                    // Returning here leaves no handler attached, so nothing is read until a new
                    // command arrives.
                    return;
                }
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
                // The listed instruments are first put in remote state; in addressed mode a
                // channel command follows, e.g. EMUX number 5 gives "@*N05\r\n".
                switch (o.GetInstrumentName())
                {
                    case "M400":
                    case "MUX":
                    case "EMUX":
                    case "MBRS":
                    case "DMX-3":
                    case "DMX-16":
                        // Switch to remote side/state
                        serialPort.Write("@*R\r\n");

                        if (o.GetMode() == Options.ListenMode.Adressed)
                        {
                            // Switch to channel mode
                            string channelQuery = "@*N";
                            channelQuery += Tools.Util.GetInstrPrefix(o.GetInstrumentName(), o.GetNumInstrument());
                            serialPort.Write(channelQuery);
                        }
                        else
                        {
                            // Switch to display mode
                            serialPort.Write("@*R\r\n");
                        }
                        break;
                    default:
                        // Do nothing
                        break;
                }
                serialPort.DataReceived += DataReceivedHandler;
            }

        }

        private void DataReceivedHandler(
        object sender,
        SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;
                string indata = sp.ReadExisting();
                for (int i = 0; i < indata.Length; i++)
                {
                    char c = indata[i];
                    // Line feeds are dropped and a carriage return ends a line; the line is
                    // logged, converted and typed into the window that has focus, and SendWait
                    // blocks this event thread until the keys are processed.
                    if (c == '\r')
                    {
                        Global.WriteLine($"Received : {tmpSPData}");

                        tmpSPData += c.ToString();
                        SendKeys.SendWait(SuperParser.ParseFromSPLine(tmpSPData));
                        tmpSPData = "";
                    }
                    else if (c != '\n')
                    {
                        tmpSPData += c.ToString();
                        
                    }
                }
               
                
            }
            catch (Exception ex)
            {
                Global.WriteLine($"Error when receiving datas : {ex.Message}");
            }
        }

        private void SteinProcess_Exited(object sender, EventArgs e)
        {
            // Lets the next command skip the kill step.
            SteinProcessExited = true;
        }
    }
}
