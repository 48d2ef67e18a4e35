/*
 * Defines the data kept in a DTAUS project file and how it is loaded from XML: a document with the
 * owner's bank details, a list of member debit records and a list of stored raw records.
 * XmlSerializer reads and writes public fields and read/write properties, and docPath is excluded,
 * so the file location lives only in memory. readDoc deserializes into a new instance. The sortBy
 * methods reorder the member list in place, using a pair of ascending and descending comparers on
 * one text field each.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace DTAus
{
    public class DTAUSDocumentBase
    {
        [XmlIgnore]
        public String docPath;
        public String Version;
    }
    public class Mitgliedsdaten
    {
        public String Name;
        public String Vorname;
        public String BLZ;
        public String Konto;
        public String Betrag;
        public String Zweck;
        /// <summary>
        /// The flags are private fields behind public properties, so XmlSerializer handles them
        /// through Deleted and Enabled; a new record starts enabled and not deleted.
        /// </summary>
        private bool deleted = false;
        private bool enabled = true;
        /// <summary>
        /// Empty strings rather than null let the sort comparers call CompareTo on any field of a
        /// new record.
        /// </summary>
        public Mitgliedsdaten()
        {
            Name = "";
            Vorname = "";
            BLZ = "";
            Konto = "";
            Betrag = "";
            Zweck = "";
        }
        /// <summary>
        /// Copies every text field and both flags; strings are immutable, so the copy shares no
        /// changeable state with copyRec.
        /// </summary>
        public Mitgliedsdaten(Mitgliedsdaten copyRec)
        {
            this.BLZ = copyRec.BLZ;
            this.Betrag = copyRec.Betrag;
            this.Konto = copyRec.Konto;
            this.Name = copyRec.Name;
            this.Vorname = copyRec.Vorname;
            this.Zweck = copyRec.Zweck;
            this.Deleted = copyRec.Deleted;
            this.Enabled = copyRec.Enabled;
        }
        public bool Deleted { get => deleted; set => deleted = value; }
        public bool Enabled { get => enabled; set => enabled = value; }
        /// <summary>
        /// Accepts only the ASCII digits 0 to 9: "0123" passes, "12a" fails at 'a', and an empty
        /// string passes because the loop never runs.
        /// </summary>
        public static bool justContainsDigits(String text)
        {
            String digits = "0123456789";
            bool bValid = false;
            foreach (char c in text)
            {
                bValid = false;
                foreach (char d in digits)
                {
                    if (d == c) { bValid = true; break; }
                }
                if (!bValid) return false;
            }
            return true;
        }
        /// <summary>
        /// True as soon as any character is not '0', so "000" and "" give false while "0a" gives
        /// true; it does not check that the text is numeric.
        /// </summary>
        public static bool isNotZero(String text)
        {
            foreach (char c in text) if (c != '0') return true;
            return false;
        }
    }
    public class DTAusRecord
    {
        public DateTime erstellungsDatum;
        /// <summary>
        /// XmlSerializer stores a byte array as base64 text.
        /// </summary>
        public byte[] data;
        private bool deleted = false;
        public DTAusRecord()
        {
        }
        public bool Deleted { get => deleted; set => deleted = value; }
    }
    public class DTAUSDocument1 : DTAUSDocumentBase
    {
        public String Name;
        public String BLZ;
        public String Kto;
        public String TransactionType;
        public System.DateTime letzteDTAUSErstellung;
        public System.DateTime ausfuehrDatum;
        public bool nutzeAusfuehrDatum;
        public String lastError;
        public List<Mitgliedsdaten> Mitgliederliste;
        public List<DTAusRecord> DTAUSRecordList;
        public DTAUSDocument1()
        {
            Version = "1.0.0";
            Name = "";
            BLZ = "";
            Kto = "";
            lastError = "";
            ausfuehrDatum = DateTime.Now;
            nutzeAusfuehrDatum = false;
            Mitgliederliste = new  List<Mitgliedsdaten>();
            DTAUSRecordList = new List<DTAusRecord>();
            TransactionType = "LASTSCHRIFT_EINZUGSERMAECHTIGUNG";
        }
        public int recordCount { get => Mitgliederliste.Count; }
        public int dtausCount { get => DTAUSRecordList.Count; }
        public bool isValidPath()
        {
            return (docPath != null && docPath != "");
        }
        /// <summary>
        /// String.CompareTo is culture-sensitive and compares text, not numbers, so in ascending
        /// order a Betrag of "10,00" sorts before "9,00".
        /// </summary>
        private static int CompareByZweckAsc(Mitgliedsdaten x, Mitgliedsdaten y)
        {
          return x.Zweck.CompareTo(y.Zweck);
        }
        /// <summary>
        /// Swaps the arguments instead of negating the result, which gives the reverse order.
        /// </summary>
        private static int CompareByZweckDesc(Mitgliedsdaten x, Mitgliedsdaten y)
        {
            return y.Zweck.CompareTo(x.Zweck);
        }
        private static int CompareByBLZAsc(Mitgliedsdaten x, Mitgliedsdaten y)
        {
            return x.BLZ.CompareTo(y.BLZ);
        }
        private static int CompareByBLZDesc(Mitgliedsdaten x, Mitgliedsdaten y)
        {
            return y.BLZ.CompareTo(x.BLZ);
        }
        private static int CompareByKontoAsc(Mitgliedsdaten x, Mitgliedsdaten y)
        {
            return x.Konto.CompareTo(y.Konto);
        }
        private static int CompareByKontoDesc(Mitgliedsdaten x, Mitgliedsdaten y)
        {
            return y.Konto.CompareTo(x.Konto);
        }
        private static int CompareByBetragAsc(Mitgliedsdaten x, Mitgliedsdaten y)
        {
            return x.Betrag.CompareTo(y.Betrag);
        }
        private static int CompareByBetragDesc(Mitgliedsdaten x, Mitgliedsdaten y)
        {
            return y.Betrag.CompareTo(x.Betrag);
        }
        private static int CompareByVornameAsc(Mitgliedsdaten x, Mitgliedsdaten y)
        {
            return x.Vorname.CompareTo(y.Vorname);
        }
        private static int CompareByVornameDesc(Mitgliedsdaten x, Mitgliedsdaten y)
        {
            return y.Vorname.CompareTo(x.Vorname);
        }
        private static int CompareByNameAsc(Mitgliedsdaten x, Mitgliedsdaten y)
        {
            return x.Name.CompareTo(y.Name);
        }
        private static int CompareByNameDesc(Mitgliedsdaten x, Mitgliedsdaten y)
        {
            return y.Name.CompareTo(x.Name);
        }
        /// <summary>
        /// Returns null when the file is not a serializable DTAUSDocument1 or cannot be read.
        /// </summary>
        public static DTAUSDocument1 readDoc(String path, DTAUSDocument1 doc)
        {
            StreamReader reader = null;
            doc.docPath = path;
            try
            {
                // The serializer is built for the runtime type of doc, so a subclass instance
                // deserializes as that subclass and the cast still holds.
                XmlSerializer s = new XmlSerializer(doc.GetType());
                reader = new StreamReader(doc.docPath);
                // The reader refuses DTD content and resolves no external resources while parsing.
                XmlReader xmlReader = new XmlTextReader(reader) { XmlResolver = null, DtdProcessing = DtdProcessing.Prohibit };
                // CanDeserialize checks the root element; returning here still runs finally, which
                // closes the file.
                if (!s.CanDeserialize(xmlReader)) return null;
                doc = (DTAUSDocument1)s.Deserialize(xmlReader);
            }
            catch (Exception)
            {
                // Any failure, such as a missing file or malformed XML, yields null.
                doc = null;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            return doc;
        }
        /// <summary>
        /// List.Sort is not stable, so records with equal keys may change their relative order
        /// between sorts.
        /// </summary>
        public void sortByName(bool descending) {
            if( descending) Mitgliederliste.Sort(CompareByNameDesc);
            else Mitgliederliste.Sort(CompareByNameAsc);
        }
        public void sortByVorname(bool descending) {
            if (descending) Mitgliederliste.Sort(CompareByVornameDesc);
            else Mitgliederliste.Sort(CompareByVornameAsc);
        }
        public void sortByBetrag(bool descending) {
            if (descending) Mitgliederliste.Sort(CompareByBetragDesc);
            else Mitgliederliste.Sort(CompareByBetragAsc);
        }
        public void sortByBLZ(bool descending) {
            if (descending) Mitgliederliste.Sort(CompareByBLZDesc);
            else Mitgliederliste.Sort(CompareByBLZAsc);
        }
        public void sortByKonto(bool descending) {
            if (descending) Mitgliederliste.Sort(CompareByKontoDesc);
            else Mitgliederliste.Sort(CompareByKontoAsc);
        }
        public void sortByZweck(bool descending) {
            if (descending) Mitgliederliste.Sort(CompareByZweckDesc);
            else Mitgliederliste.Sort(CompareByZweckAsc);
        }
    }
}
