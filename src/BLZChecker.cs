/*
 * Loads a fixed-width bank code file named blz.txt from the executable's folder on first use, and
 * answers lookups by BLZ and by BIC from it. BLZFileData reads one raw record of byte fields.
 * BLZData decodes that record into trimmed strings. loadBLZFile files each decoded record into two
 * static dictionaries, one keyed by BLZ and one by BIC. Each dictionary value is a
 * BLZDataContainer holding the distinct institutes that share that key, and every public lookup
 * reaches verifyBLZMap before touching the maps, so callers need no setup call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace SEPAmacher
{
    class BLZChecker
    {
        /// <summary>
        /// Holds one raw record as fixed-width byte fields whose array sizes are the field widths;
        /// with the single-byte fields and the two trailing bytes, a record spans
        /// 8+1+58+5+35+27+5+11+2+6+1+1+8+2 = 170 bytes.
        /// </summary>
        public class BLZFileData
        {
            public byte[] blz = new byte[8];
            public byte blzFuehrend = 0;
            public byte[] name = new byte[58];
            public byte[] plz = new byte[5];
            public byte[] ort = new byte[35];
            public byte[] kurzbez = new byte[27];
            public byte[] instNummerPAN = new byte[5];
            public byte[] bic = new byte[11];
            public byte[] pzVerfahren = new byte[2];
            public byte[] nr = new byte[6];
            public byte changeID = 0;
            public byte delInd = 0;
            public byte[] nachFolge = new byte[8];
            /// <summary>
            /// A record counts as leading only when its flag byte is the character '1'; any other
            /// byte, including a space, gives false.
            /// </summary>
            public bool isFuehrend() { return blzFuehrend == '1'; }
            /// <summary>
            /// Fills the fields in file order and returns false as soon as any field comes up
            /// short, so a truncated last record ends the caller's loop; on a false return, earlier
            /// fields may already hold bytes from the partial record.
            /// </summary>
            public bool Read(FileStream fs)
            {
                int ires;
                if (fs.Read(blz, 0, blz.Length) != blz.Length) return false;
                if ((ires = fs.ReadByte()) < 0) return false; blzFuehrend = (byte)ires;
                if (fs.Read(name, 0, name.Length) != name.Length) return false;
                if (fs.Read(plz, 0, plz.Length) != plz.Length) return false;
                if (fs.Read(ort, 0, ort.Length) != ort.Length) return false;
                if (fs.Read(kurzbez, 0, kurzbez.Length) != kurzbez.Length) return false;
                if (fs.Read(instNummerPAN, 0, instNummerPAN.Length) != instNummerPAN.Length) return false;
                if (fs.Read(bic, 0, bic.Length) != bic.Length) return false;
                if (fs.Read(pzVerfahren, 0, pzVerfahren.Length) != pzVerfahren.Length) return false;
                if (fs.Read(nr, 0, nr.Length) != nr.Length) return false;
                if ((ires = fs.ReadByte()) < 0) return false; changeID = (byte)ires;
                if ((ires = fs.ReadByte()) < 0) return false; delInd = (byte)ires;
                if (fs.Read(nachFolge, 0, nachFolge.Length) != nachFolge.Length) return false;
                // The two trailing bytes are consumed without testing the result, so reaching end
                // of file here still returns true.
                fs.ReadByte(); fs.ReadByte(); // skip cr and lf
                return true;
            }
        }
        public class BLZDataContainer
        {
            /// <summary>
            /// Never empty: the only constructor adds its argument and nothing removes entries, so
            /// first() always has an element.
            /// </summary>
            private List<BLZData> institutes;

            /// <summary>
            /// While the front entry is not a leading one, each new entry is inserted at the front;
            /// once a leading entry is at the front, new entries are appended. Example: non-leading
            /// A, then B gives [B, A]; a leading C gives [C, B, A]; a later D gives [C, B, A, D].
            /// </summary>
            public void add(BLZData data)
            {
                if( institutes.Count > 0 && ! institutes[0].isFuehrend )
                {
                    institutes.Insert(0, data);
                    return;
                }
                institutes.Add(data);
            }
            /// <summary>
            /// Used by the BIC map, where all entries share one BIC: an entry is added only if its
            /// BLZ is non-empty and no held entry has the same BLZ, compared as strings by value.
            /// </summary>
            public void addIfBLZNotExists(BLZData data)
            {
                if (data.BLZ.Length == 0)
                {
                    return;
                }
                foreach(BLZData e in institutes)
                {
                    if( e.BLZ == data.BLZ)
                    {
                        return;
                    }
                }
                add(data);
            }
            /// <summary>
            /// Used by the BLZ map: skips an empty BIC or one already held, so a BLZ listed several
            /// times under one BIC keeps only the first such record read.
            /// </summary>
            public void addIfBICNotExists(BLZData data)
            {
                if (data.BIC.Length == 0)
                {
                    return;
                }
                foreach (BLZData e in institutes)
                {
                    if (e.BIC == data.BIC)
                    {
                        return;
                    }
                }
                add(data);
            }
            public BLZData first()
            {
                return institutes[0];
            }
            public int count { get => institutes.Count; }
            /// <summary>
            /// Joins the short names in list order with ", "; a single entry yields just its name.
            /// </summary>
            public String KurzBez
            {
                get
                {
                    String s = "";
                    String seperator = "";
                    foreach (BLZData e in institutes)
                    {
                        s = s + seperator + e.KurzBez;
                        seperator = ", ";
                    }
                    return s;
                }
            }
            public String AllBICs
            {
                get
                {
                    String s = "";
                    String seperator = "";
                    foreach (BLZData e in institutes)
                    {
                        s = s + seperator + e.BIC;
                        seperator = ", ";
                    }
                    return s;
                }
            }
            /// <summary>
            /// Returns the first leading entry in list order, or null when none is flagged leading.
            /// </summary>
            public BLZData GetFirstFuehrend()
            {
                foreach (BLZData e in institutes)
                {
                    if (e.isFuehrend)
                    {
                        return e;
                    }
                }
                return null;
            }
            public BLZDataContainer(BLZData fd)
            {
                institutes = new List<BLZData>();
                add(fd);
            }
        }
        /// <summary>
        /// Decoded view of one record; assign sets all values once in the constructor, and they are
        /// exposed through getters only.
        /// </summary>
        public class BLZData
        {
            private String blz;
            private string bic;
            private String name;
            private String plz;
            private String ort;
            private String kurzbez;
            private String changeID;
            private string pzVerfahren;
            private bool fuehrend;
            public String BLZ { get => blz; }
            public String BIC { get => bic; }
            public String Name { get => name; }
            public String Ort { get => ort; }
            public String KurzBez { get => kurzbez; }
            public String ChangeID { get => changeID; }
            public bool isFuehrend { get => fuehrend; }
            public String KontoPruefverfahren { get => pzVerfahren; }
            protected void assign(BLZFileData fd)
            {
                // The single change byte is wrapped in a one-element array so it is decoded with
                // the same Windows-1252 encoding as the other fields.
                byte[] da = new byte[] { fd.changeID };
                Encoding win1252 = Encoding.GetEncoding(1252);
                // Trimming drops the fixed-width padding, so an all-blank field becomes the empty
                // string the loader tests for.
                blz = win1252.GetString(fd.blz).Trim();
                bic = win1252.GetString(fd.bic).Trim();
                name = win1252.GetString(fd.name).Trim();
                plz = win1252.GetString(fd.plz).Trim();
                ort = win1252.GetString(fd.ort).Trim();
                kurzbez = win1252.GetString(fd.kurzbez).Trim();
                // The check-method code keeps both of its characters untrimmed.
                pzVerfahren = win1252.GetString(fd.pzVerfahren);
                changeID = win1252.GetString(da).Trim();
                // fd is refilled by the loader for each record; GetString returns new strings, so
                // later reads do not change this object.
                fuehrend = fd.isFuehrend();
            }
            public BLZData(BLZFileData fd)
            {
                assign(fd);
            }
        }
        /// <summary>
        /// Both maps stay null until the first lookup; verifyBLZMap uses null as the not-yet-loaded
        /// marker.
        /// </summary>
        private static Dictionary<String, BLZDataContainer> blzMap;
        private static Dictionary<String, BLZDataContainer> bicMap;
        private static void loadBLZFile()
        {
            // Both maps are assigned before reading, so after a missing file or failed read they
            // stay empty or partly filled but non-null, and later lookups do not load again.
            blzMap = new Dictionary<String, BLZDataContainer>();
            bicMap = new Dictionary<String, BLZDataContainer>();
            try
            {
                String path = Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar + "blz.txt";
                // A single buffer is refilled for every record; each BLZData copies out what it
                // needs before the next Read.
                BLZFileData bdf = new BLZFileData();
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                while (bdf.Read(fs))
                {
                    BLZData bd = new BLZData(bdf);
                    // Records whose change marker decodes to "D" go into neither map.
                    if (bd.ChangeID != "D")
                    {
                        if (bd.BLZ.Length > 0)
                        {
                            // A repeated BLZ joins the existing container only when it brings a
                            // BIC not yet listed there.
                            if (blzMap.ContainsKey(bd.BLZ))
                            {
                                blzMap[bd.BLZ].addIfBICNotExists(bd);
                            }
                            else
                            {
                                blzMap.Add(bd.BLZ, new BLZDataContainer(bd));
                            }
                        }
                        // The same record is also filed under its BIC, where a repeat is kept only
                        // for a new BLZ.
                        if (bd.BIC.Length > 0)
                        {
                            if (bicMap.ContainsKey(bd.BIC))
                            {
                                bicMap[bd.BIC].addIfBLZNotExists(bd);
                            }
                            else {
                                bicMap.Add(bd.BIC, new BLZDataContainer(bd));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors go to a message box instead of propagating, so callers later see only
                // unknown keys.
                MessageBox.Show(e.Message, "Fehler beim Einlesen der Bankleitzahlendatei");
            }
        }
        public static void verifyBLZMap()
        {
            if (blzMap == null)
                loadBLZFile();
        }
        public static bool ExistsBLZ(String BLZ)
        {
            verifyBLZMap();
            return blzMap.ContainsKey(BLZ);
        }
        public static bool ExistsBIC(String BIC)
        {
            verifyBLZMap();
            if (bicMap.ContainsKey(BIC))
                return true;
            return false;
        }
        /// <summary>
        /// Returns null both for an unknown BLZ and for a BLZ with no leading entry.
        /// </summary>
        public static BLZData GetFirstFuehrendByBLZ(String BLZ)
        {
            verifyBLZMap();
            BLZDataContainer idc = GetByBLZSafe(BLZ);
            if (idc == null)
                return null;
            return idc.GetFirstFuehrend();
        }
        /// <summary>
        /// Returns a record only when exactly one institute is listed under the BLZ; an unknown BLZ
        /// or several candidates both give null.
        /// </summary>
        public static BLZData GetUniqueByBLZ(String BLZ)
        {
            verifyBLZMap();
            BLZDataContainer idc = GetByBLZSafe(BLZ);
            if (idc != null && idc.count == 1)
            {
                return idc.first();
            }
            return null;
        }
        public static BLZDataContainer GetByBLZSafe(String BLZ)
        {
            verifyBLZMap();
            if (!blzMap.ContainsKey(BLZ))
                return null;
            return blzMap[BLZ];
        }
        /// <summary>
        /// Indexes directly, so an unknown BLZ throws KeyNotFoundException; GetByBLZSafe returns
        /// null instead.
        /// </summary>
        public static BLZDataContainer GetByBLZ(String BLZ)
        {
            verifyBLZMap();
            return blzMap[BLZ];
        }
        /// <summary>
        /// The key must match exactly, case included, and an unknown BIC throws
        /// KeyNotFoundException.
        /// </summary>
        public static BLZDataContainer GetByBIC(string bic)
        {
            verifyBLZMap();
            return bicMap[bic];
        }
        public static Boolean ExistsUniqueBIC(BICIdentifier BIC)
        {
            if (GetUniqueByBIC(BIC) != null)
                return true;
            return false;
        }
        /// <summary>
        /// Unique means a single BLZ listed under this BIC; two institutes sharing the BIC give
        /// null.
        /// </summary>
        public static BLZData GetUniqueByBIC(BICIdentifier BIC)
        {
            BLZDataContainer idc = GetByBICSafe(BIC);
            if (idc != null && idc.count == 1)
            {
                return idc.first();
            }
            return null;
        }
        public static BLZDataContainer GetByBICSafe(BICIdentifier BIC)
        {
            verifyBLZMap();
            BLZDataContainer result = null;
            if (bicMap.ContainsKey(BIC.value))
            {
                result = bicMap[BIC.value];
            }
            return result;
        }
    }
}
