/*
 * Two converters built around the Options singleton. ParseDataFromLine turns a pipe command into
 * stored settings: listen mode, instrument number and name, and either the interactive flag or a
 * configured SerialPort. ParseFromSPLine uses those settings to turn one instrument reply into
 * text for SendKeys.SendWait. In addressed mode a reply is wrapped in a
 * {"t":[{"i":n,"v":"value"}]} string whose braces are pre-written as SendKeys escapes; in
 * multiplexed mode the bare value is sent. Any exception gives false or an empty string rather
 * than propagating.
 */
using System;
using System.IO.Ports;

namespace ValreNor.Classes.RalredorPort
{
    static class SuperParser
    {
        internal static bool ParseDataFromLine(string line)
        {
            try
            {
                Options o = Options.Instance;

                // The stored port is reset first, so a failed parse or an interactive command
                // leaves a default SerialPort rather than the previous one.
                o.SetPortCom(new SerialPort());

                // parsing
                line = line.Substring(line.IndexOf(':') + 1);
                string[] args = line.Split(';');
                string comPort = args[1];

                if (string.Equals(comPort, "StopListening"))
                {
                    Global.WriteLine("Stopped Listening... ");
                    return false;
                }
                // A "*" port is resolved by ScanPorts; its exception when no port opens is caught
                // below and returns false.
                if (string.Equals(comPort, "*"))
                {
                    comPort = DetectPortCom.ScanPorts();
                }
                int instrNb;
                // A numeric third field selects addressed mode; anything else selects multiplexed
                // mode with instrument number 0.
                if (Int32.TryParse(args[2], out instrNb))
                {
                    o.SetMode(Options.ListenMode.Adressed);
                    o.SetNumInstrument(instrNb);
                }
                else
                {
                    o.SetMode(Options.ListenMode.Multiplexed);
                    o.SetNumInstrument(0);
                }

                string instrName = args[3];
                o.SetInstrumentName(instrName);
                SerialPort serialPort;
                // A fifth field marks the interactive case: the port name goes to ComNumber and no
                // SerialPort is built.
                if (args.Length > 4)
                {
                    string interactive = args[4];
                    o.SetInteractive(interactive);
                    o.ComNumber = comPort;
                    return true;
                }
                else if (instrName == "D50S" || instrName == "D300S")
                {
                    serialPort = new SerialPort(comPort)
                    {
                        BaudRate = 4800,
                        DataBits = 7,
                        Parity = Parity.Even,
                        StopBits = StopBits.Two,
                        Handshake = Handshake.None,
                    };
                }
                else if (instrName == "MBRS")
                {
                    serialPort = new SerialPort(comPort)
                    {
                        BaudRate = 115200,
                        DataBits = 8,
                        Parity = Parity.None,
                        StopBits = StopBits.One,
                        Handshake = Handshake.None,
                    };
                }
                else
                {
                    serialPort = new SerialPort(comPort)
                    {
                        BaudRate = 9600,
                        DataBits = 8,
                        Parity = Parity.None,
                        StopBits = StopBits.One,
                        Handshake = Handshake.None,
                    };
                }


                o.SetPortCom(serialPort);



            }
            catch (Exception e)
            {
                // Any settings already written to Options before the failure stay as they are.
                Global.WriteLine($"Error : {line} : {e.Message}");
                return false;
            }
            return true;
        }

        internal static string ParseFromSPLine(string indata)
        {
            Options o = Options.Instance;
            // Trim removes the carriage return the caller appends, along with any other leading or
            // trailing whitespace.
            indata = indata.Trim();
            try
            {
                string toBeRet = "";
                string valuesToBeRet = "";
                string NumInstr = "";
                string negMarker = "";
                switch (o.GetInstrumentName())
                {
                    case "RawData":
                        toBeRet = indata + AppConstants.CR;
                        break;
                    case "M400":
                        int i = 0;
                        var tab = indata.Split(',');

                        if (o.GetMode() == Options.ListenMode.Adressed)
                        {
                            // Each comma-separated field becomes an entry numbered from 1. For
                            // example, "1.2,3.4" becomes {"t":[ {"i":1,"v" : "1.2 "},{"i":2,"v" :
                            // "3.4 "}]} once SendKeys reads {{} as { and {}} as }. The trailing
                            // comma is cut before the closing brackets.
                            toBeRet = "{{}\"t\":[ ";
                            foreach (var str in tab)
                            {
                                i++;
                                toBeRet += "{{}\"i\":" + i.ToString() + ",\"v\" : \"" + str + " \"{}},";
                            }
                            toBeRet = toBeRet.Substring(0, toBeRet.Length - 1) + "]{}}" + AppConstants.CR;
                        }
                        else
                        {
                            foreach (var str in tab)
                            {
                                i++;
                                toBeRet += str + AppConstants.CR;
                            }

                        }
                        break;
                    case "EMUX":
                    case "MUX":
                        // The instrument number is the text between the first character and the
                        // first ':' with one leading zero removed, and the value is the last
                        // space-separated field, so "#03: +1.234" gives 3 and "+1.234".
                        NumInstr = indata.Substring(1, indata.IndexOf(':') - 1);
                        NumInstr = NumInstr.StartsWith("0") ? NumInstr.Substring(1) : NumInstr;
                        valuesToBeRet = indata.Substring(indata.LastIndexOf(" ")).Trim();

                        if (o.GetMode() == Options.ListenMode.Adressed)
                        {
                            toBeRet = "{{}\"t\":[{{}\"i\":" + NumInstr + ",\"v\" : \"" + valuesToBeRet + "\"{}}]{}}" + AppConstants.CR;
                        }
                        else
                        {
                            toBeRet = valuesToBeRet + AppConstants.CR;
                        }
                        break;
                    case "DMX-3":
                        // Check if data has the correct formatting
                        if (indata.Substring(indata.IndexOf(' ') + 1, 2) != "MW")
                        {
                            return "";
                        }

                        // Positions are fixed: sign at index 5, nine value characters from index
                        // 6, and the instrument number before the first space. A shorter line
                        // throws and yields an empty string, so the caller types nothing.
                        valuesToBeRet = indata.Substring(6, 9);
                        NumInstr = indata.Substring(0, indata.IndexOf(' '));
                        negMarker = (indata.Substring(5, 1) == "-") ? "-" : "";

                        if (o.GetMode() == Options.ListenMode.Adressed)
                        {
                            toBeRet = "{{}\"t\":[{{}\"i\":" + NumInstr + ",\"v\" : \"" + negMarker + valuesToBeRet + "\"{}}]{}}" + AppConstants.CR;
                        }
                        else
                        {
                            toBeRet = negMarker + valuesToBeRet + AppConstants.CR;
                        }
                        break;
                    case "D50S":
                    case "D300S":
                        valuesToBeRet = indata;
                        toBeRet = valuesToBeRet + AppConstants.CR;
                        break;
                    case "DMX-16":
                        // The value is the 8 characters from index 8 with the sign at index 7;
                        // addressed mode takes the instrument number from the first 2 characters.
                        valuesToBeRet = indata.Substring(8, 8);
                        negMarker = (indata.Substring(7, 1) == "-") ? "-" : "";
                        if (o.GetMode() == Options.ListenMode.Adressed)
                        {
                            NumInstr = indata.Substring(0, 2);
                            toBeRet = "{{}\"t\":[{{}\"i\":" + NumInstr + ",\"v\" : \"" + negMarker + valuesToBeRet + "\"{}}]{}}" + AppConstants.CR;
                        }
                        else
                        {
                            toBeRet = negMarker + valuesToBeRet + AppConstants.CR;
                        }
                        break;
                    default:
                        toBeRet = indata + AppConstants.CR;
                        break;

                }
                // Escaping runs on the whole result, so a "+" sign is sent as {+}.
                return EscapeSpecialCharacters(toBeRet);
            }
            catch (Exception e)
            {
                Global.WriteLine($"Error parsing line : {e.Message}");
                return "";
            }
        }

        // Replace special character between "{}" to allow SendKeys.SendWait()
        private static string EscapeSpecialCharacters(string toBeRet)
        {
            string result = "";
            foreach (char c in toBeRet)
            {
                // Braces pass through unchanged, so the {{} and {}} sequences built above still
                // reach SendKeys as escaped braces.
                switch (c)
                {
                    case '^':
                    case '%':
                    case '+':
                    case '(':
                    case ')':
                    case '~':
                        result += "{" + c + "}";
                        continue;
                    default:
                        result += c;
                        break;
                }
            }
            return result;
        }
    }
}
