/*
 * Polls a four-channel multiplexer over a 9600-baud 8N1 serial port. Each query writes one channel
 * command from ListInst. Each reply is collected up to a carriage return and parsed into a signed
 * float, which is stored in the same channel's slot in Values. The reply handler issues the next
 * query itself, so once one query goes out the cycle moves from channel to channel by itself,
 * steered by the shared counter nextInst taken modulo the channel count. A channel whose reply
 * fails to parse is replaced by "skip" in ListInst and is passed over from then on.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.Ports;

namespace ValreNor.Classes.COMReader
{
    class MUX4 : ValreNor.COMReader.COMReader
    {

        /// <summary>
        /// If opening fails, the error is only logged and no handler is attached; the object still
        /// exists with four zero values.
        /// </summary>
        public MUX4(string portCom)
        {
            Values = new ObservableCollection<float>() { 0, 0, 0, 0 };
            sp = new SerialPort(portCom)
            {
                BaudRate = 9600,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One,
                Handshake = Handshake.None,
            };
            try
            {
                sp.Open();
                // Both buffers are cleared before the handler is attached, so bytes queued before
                // opening do not reach it.
                sp.DiscardInBuffer();
                sp.DiscardOutBuffer();

                sp.DataReceived += DataReceivedHandler;
            }
            catch (System.Exception e)
            {
                Global.WriteLine("Le port ne peut être ouvert : " + e);
            }
        }

        internal override bool DataCoherent(string sValue)
        {
            float value;
            // Accepts invariant-culture numbers with thousands separators and exponents, e.g.
            // "1,234.5" or "1e3"; an empty string fails.
            return float.TryParse(sValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
        }

        internal override void LoadListInst()
        {
            // The channel commands are the digits 1 to 4, one for each slot of Values.
            ListInst = new List<string>() { "1", "2", "3", "4" };
        }

        internal override void QueryValue()
        {
            try
            {
                // A channel that gave an unparsable reply is marked "skip" for good and the next
                // one is queried at once; once all four are marked, polling stops.
                if (ListInst.TrueForAll(s => s == "skip"))
                    return;
                string str = ListInst[nextInst % ListInst.Count];
                if (str != "skip")
                {
                    sp.Write(str);
                }
                else
                {
                    nextInst++;
                    QueryValue();
                }
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e);
            }
        }

        internal override void ResetValues()
        {
            // A new collection replaces the old one instead of clearing it, so anything still
            // holding the previous instance keeps the previous readings.
            Values = new ObservableCollection<float>() { 0, 0, 0, 0 };
        }

        internal override void DataReceivedHandler(
                object sender,
                SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;
                string indata = sp.ReadExisting();
                // ReadExisting may return part of a reply or several replies, so characters build
                // up in tmpSPData across calls until a carriage return closes a reply.
                for (int i = 0; i < indata.Length; i++)
                {
                    char c = indata[i];
                    if (c == '\r')
                    {
                        tmpSPData += c.ToString();
                        System.Console.WriteLine(tmpSPData);
                        // Sign is the character after the last space and the number is the rest,
                        // so "01: +12.50\r" gives Sign "+" and sValue "12.50", i.e. 12.5. With no
                        // space, LastIndexOf gives -1, so Sign is the first character and the
                        // number is everything after it.
                        string sValue = tmpSPData.Substring(tmpSPData.LastIndexOf(" ") + 2).Trim();
                        string Sign = tmpSPData.Substring(tmpSPData.LastIndexOf(" ") + 1, 1).Trim();
                        tmpSPData = "";

                        float value;
                        float.TryParse(sValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
                        if (!DataCoherent(sValue))
                        {
                            // nextInst is not advanced here; QueryValue finds this "skip" and
                            // moves on by itself. An empty reply also ends up here, because an
                            // empty sValue fails to parse.
                            ListInst[nextInst % ListInst.Count] = "skip";
                        }
                        else
                        {
                            value = (Sign == "-") ? value * -1 : value;
                           
                            Values[nextInst % ListInst.Count] = value;
                            nextInst++;
                        }
                        
                        QueryValue();

                    }
                    else
                    {
                        tmpSPData += c.ToString();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Global.WriteLine($"Error when receiving datas : {ex.Message}");
            }
        }
    }
}
