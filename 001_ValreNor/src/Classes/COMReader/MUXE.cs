using System;
using System.Linq;
using System.IO.Ports;
using System.Collections.ObjectModel;
using System.Globalization;

namespace ValreNor.Classes.COMReader
{
    /// <summary>
    /// Lecteur du multiplexeur version fond d'échelle
    /// </summary>
    class MUXE : ValreNor.COMReader.COMReader
    {
        //Constructeur
        public MUXE(string portCom)
        {
            // Fixed line settings of 9600 baud, 8 data bits, no parity, one stop bit and no
            // handshake; the device must use the same.
            sp = new SerialPort(portCom)
            {
                BaudRate = 9600,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One,
                Handshake = Handshake.None
            };
            try
            {
                sp.Open();
                // Buffers are emptied before the handler is attached, so bytes left from an
                // earlier session are never parsed as a reply.
                sp.DiscardInBuffer();
                sp.DiscardOutBuffer();
                sp.DataReceived += DataReceivedHandler;
            }
            catch (Exception ex)
            {
                Global.WriteLine("Le port ne peut être ouvert veuillez vérifier la configuration");
            }
        }
        
        //Vérifie si la donnée est bien formatée
        internal override bool DataCoherent(string sValue)
        {
            return float.TryParse(sValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _);
        }

        //Charge la liste des requêtes pour le mux fond d'échelle soit 99 requêtes: "01" jusqu'à "99"
        internal override void LoadListInst()
        {
            // Two-digit requests "01" to "99"; index i in this list matches index i in Values.
            ListInst = Enumerable.Range(1, 99).Select(i => i.ToString("00")).ToList();
        }

        //Envoie une requête sur le port sélectionner suivant l'index de la requête courrante
        internal override void QueryValue()
        {
            try
            {
                // nextInst only grows; the modulo wraps it back to the first channel after the
                // last one. Once every channel is marked "skip", polling stops.
                if (ListInst.TrueForAll(s => s == "skip"))
                    return;
                string sInst = ListInst[nextInst%ListInst.Count];
                // A channel marked "skip" is stepped over by calling again with the next index.
                if (sInst == "skip")
                {
                    nextInst++;
                    QueryValue();
                }
                else
                    sp.Write(sInst);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        //Vide les données d'acquisitions enregistrer
        internal override void ResetValues()
        {
            // 99 zeros, one per request in ListInst.
            Values = new ObservableCollection<float>(new float[99]);
        }

        //Gestionnaire de l'événement Port.DataReceived
        internal override void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort serialPort = (SerialPort)sender;
                string receivedData = serialPort.ReadExisting();

                foreach (char newChar in receivedData)
                {
                    // A carriage return ends a reply; characters arriving across several events
                    // build up in tmpSPData until then.
                    if (newChar == '\r')
                    {
                        tmpSPData += newChar.ToString();
                        Console.WriteLine(tmpSPData);
                        // Keeps the text starting two characters after the last space; the
                        // character after the space is the sign. With no space, LastIndexOf gives
                        // -1 and the first character is taken as the sign.
                        string sValue = tmpSPData.Substring(tmpSPData.LastIndexOf(" ") + 2).Trim();
                        string Sign = tmpSPData.Substring(tmpSPData.LastIndexOf(" ") + 1, 1).Trim();
                        tmpSPData = "";
                        // On an unreadable value the channel is replaced by "skip" for good and
                        // nextInst is not advanced. The following QueryValue call then steps past
                        // it.
                        if (!float.TryParse(sValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float value))
                            ListInst[nextInst%ListInst.Count] = "skip";
                        else
                        {
                            Values[nextInst%ListInst.Count] = (Sign == "-") ? value * -1 : value;
                            nextInst++;
                        }
                        //Demande la requête suivante
                        QueryValue();
                    }
                    else tmpSPData += newChar.ToString();
                }
            }
            catch (Exception ex)
            {
                Global.WriteLine("Error when receiving datas : " + ex.Message);
            }
        }
    }
}
