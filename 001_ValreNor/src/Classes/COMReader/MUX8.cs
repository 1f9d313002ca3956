using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.Ports;

namespace ValreNor.Classes.COMReader
{
    /// <summary>
    /// Lecteur pour le multiplexeur en version 8 voies.
    /// </summary>
    class MUX8 : ValreNor.COMReader.COMReader
    {
        //Constructeur
        public MUX8(string portCom)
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
                // Buffers are emptied before the handler is attached, so stale bytes are never
                // parsed as a reply.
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

        //Charge la liste des requêtes pour le mux 8 voies soit 8 requêtes : de "1" à "8"
        internal override void LoadListInst()
        {
            // Single-digit requests "1" to "8"; index i here matches index i in Values.
            ListInst = new List<string>() { "1", "2", "3", "4", "5", "6", "7", "8" };
        }

        //Envoie une requête sur le port sélectionner suivant l'index de la requête courrante
        internal override void QueryValue()
        {
            try
            {
                // nextInst only grows; the modulo brings it back to channel 1 after channel 8.
                // Once every channel is marked "skip", polling stops.
                if (ListInst.TrueForAll(s => s == "skip"))
                    return;
                string sInst = ListInst[nextInst%ListInst.Count];
                // Skipped channels are passed over by recursing with the next index.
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
            // Eight zeros, one per request in ListInst.
            Values = new ObservableCollection<float>() { 0, 0, 0, 0, 0, 0, 0, 0 };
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
                    // A carriage return ends a reply; partial replies build up in tmpSPData across
                    // events.
                    if (newChar == '\r')
                    {
                        tmpSPData += newChar.ToString();
                        Console.WriteLine(tmpSPData);
                        // The sign is the character right after the last space and the number
                        // follows it; with no space the first character is taken as the sign.
                        string sValue = tmpSPData.Substring(tmpSPData.LastIndexOf(" ") + 2).Trim();
                        string Sign = tmpSPData.Substring(tmpSPData.LastIndexOf(" ") + 1, 1).Trim();
                        tmpSPData = "";
                        // value is stored only when DataCoherent accepts the same string, so the 0
                        // left by a failed parse is never written.
                        float.TryParse(sValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float value);
                        // An invalid reply marks the channel "skip" permanently without advancing;
                        // QueryValue then moves past it.
                        if (!DataCoherent(sValue))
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
