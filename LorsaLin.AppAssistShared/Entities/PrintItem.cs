/*
 * Describes one print request for DataContract serialization; only members marked DataMember are
 * written, and the copy count travels as text.
 */
using System.Runtime.Serialization;


namespace LorsaLin.AppAssist.Entities
{
    [DataContract]
    public class PrintItem
    {
        [DataMember]
        public string Url { get; set; }
        [DataMember]
        public string PrinterNames { get; set; }
        [DataMember]
        public string NumberOfCopies { get; set; }
        [DataMember]
        public int SilentPrintType { get; set; }
    }
}
