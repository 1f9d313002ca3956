/*
 * Chooses a serial port name when none is given. Every name reported by SerialPort.GetPortNames is
 * logged, and an exception is thrown when there are none. A lone port is returned without testing;
 * with several, the first one that opens and closes at 9600 baud 8N1 is returned.
 */
using System;
using System.IO.Ports;

namespace ValreNor.Classes.RalredorPort
{
    class DetectPortCom
    {
        /// <summary>
        /// Find the right port to listen.
        /// 
        /// This function searches for a serial com port that can be opened
        /// and returns its name
        /// </summary>
        public static string ScanPorts()
        {
            string[] portNames = SerialPort.GetPortNames();

            Global.WriteLine("No port given searching one : ");
            foreach (string portName in portNames)
            {
                Global.WriteLine($"portNames : {portName}");
            }
            if (portNames.Length == 0)
            {
                throw new Exception(@"Unable to find any COM connected to this machine !");
            }
            else if (portNames.Length == 1)
            {
                return portNames[0];

            }
            else
            {
                // Ports are tried in the order GetPortNames returns them, and each test port is
                // closed again at once.
                foreach (string portName in portNames)
                {
                    try
                    {
                        Global.WriteLine($"Trying to open Port {portName}");
                        SerialPort serialPort = new SerialPort(portName)
                        {
                            BaudRate = 9600,
                            DataBits = 8,
                            Parity = Parity.None,
                            StopBits = StopBits.One,
                            Handshake = Handshake.None,
                        };
                        serialPort.Open();
                        serialPort.Close();
                        Global.WriteLine($"{portName} opened listening on it");
                        return serialPort.PortName;
                    }
                    catch (Exception e)
                    {
                        Global.WriteLine($"Le port {portName} n'a pas pu être ouvert");
                    }
                }
                // Reached only when every port failed to open.
                throw new Exception(@"Unable to open any COM connected to this machine !");
            }

        }
    }
}
