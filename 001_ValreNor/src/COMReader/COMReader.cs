namespace ValreNor.COMReader
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO.Ports;

    /// <summary>
    /// Classe du port COM
    /// </summary>
    public abstract class COMReader
    {
        //Liste des instructions à envoyer au module SCT 
        public List<string> ListInst { get; internal set; }
        //Les instructions envoyées peuvent ne pas toutes répondre il faut donc une liste contenant la dernière valeur reçue pour chaque instruction
        public ObservableCollection<float> Values { get; set; }
        //Un port COM
        public SerialPort sp;
        //Les données reçues sont envoyées par caractères il faut une variable pour rassembler les caractères en une chaîne
        public string tmpSPData;
        //Une variable contenant l'indice de l'instruction suivante à envoyer
        public int nextInst;

        //Manipulateur de l'événement dataReceived d'un port série elle traite les données reçues pour chaque port
        internal abstract void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e);

        //Charge la liste des instructions à envoyer en fonction du module SCT branché
        internal abstract void LoadListInst();
        //Vide la liste des valeurs récupéré
        internal abstract void ResetValues();
        //Vérifie que la chaîne retournée est dans un format validé
        internal abstract bool DataCoherent(string sValue);
        //Envoie l'instruction suivante
        internal abstract void QueryValue();
    }
}
