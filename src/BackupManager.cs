/*
 * Keeps timestamped copies of one document's file in a backup folder named from the document ID in
 * braces. Existing copies are found by parsing file names against the yyyyMMdd-HHmmss pattern into
 * a sorted list, which is then used to build paths for comparing, deleting and restoring.
 * beforeDocumentSaving copies the file as it currently is on disk, at most once per ten minutes.
 * It then drops the previous copy when the two are identical and trims the set to six.
 * restoreBackup first keeps the current file as a new copy when no listed copy matches it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SEPAmacher
{
    public class BackupManager
    {
        SEPAmacherMainDocument doc;
        /// <summary>
        /// Backup times in ascending order; shrinkBackups relies on the last entry being the newest
        /// and the first the oldest.
        /// </summary>
        public List<DateTime> backups = new List<DateTime>();
        private string bakPath;
        private DateTime lastSaved;
        private const string format = "yyyyMMdd-HHmmss";
        /// <summary>
        /// Lists existing backups for an ID alone; doc stays null and a missing folder is not
        /// created.
        /// </summary>
        public BackupManager(string id)
        {
            bakPath = SEPASettings.BAKPath + "{" + id + "}/";
            readBackups();
        }
        public BackupManager(SEPAmacherMainDocument doc)
        {
            this.doc = doc;
            bakPath = SEPASettings.BAKPath + "{" + doc.ID + "}/";
            if (!readBackups())
            {
                Directory.CreateDirectory(bakPath);
            }
            // A zero time makes needsSaving true on the first check, so the first save in a
            // session copies the file if it exists.
            lastSaved = new DateTime(0);
        }
        private bool readBackups()
        {
            if (!Directory.Exists(bakPath)) return false;
            CultureInfo provider = CultureInfo.InvariantCulture;
            foreach (string p in Directory.GetFiles(bakPath))
            {
                DateTime dt;
                FileInfo fi = new FileInfo(p);
                // Names that do not match the exact pattern are ignored, so other files in the
                // folder are not treated as backups.
                if (DateTime.TryParseExact(fi.Name, format, provider, System.Globalization.DateTimeStyles.None, out dt))
                {
                        backups.Add(dt);
                }
            }
            backups.Sort((a, b) => a.CompareTo(b));
            return true;
        }
        public string DocID { get => doc.ID; }
        public string DT2FileName(DateTime dt)
        {
            return dt.ToString(format);
        }
        public bool needsSaving()
        {
            // Example: after a copy at 12:00, calls up to and including 12:10:00 return false.
            return lastSaved.AddMinutes(10) < DateTime.Now;
        }
        public void beforeDocumentSaving()
        {
            if (needsSaving())
            {
                // With no file yet there is nothing to copy, and lastSaved is left unchanged so
                // the next save checks again.
                if (File.Exists(doc.docPath))
                {
                    lastSaved = DateTime.Now;
                    backups.Add(lastSaved);
                    File.Copy(doc.docPath, bakPath + lastSaved.ToString(format));
                    shrinkBackups();
                }
            }
        }
        public void restoreBackup(string docpath, string bakName)
        {
            if( File.Exists(docpath))
            {
                // The current file is compared with every listed backup and copied as a new one
                // only if none matches, so the state being replaced stays recoverable.
                bool backedUp = false;
                foreach( DateTime dt in backups)
                {
                    if( areEqualFiles(docpath, bakPath + DT2FileName(dt)))
                    {
                        backedUp = true;
                        break;
                    }
                }
                if (!backedUp)
                {
                    lastSaved = DateTime.Now;
                    backups.Add(lastSaved);
                    File.Copy(docpath, bakPath + lastSaved.ToString(format));
                }
            }
            // bakName is a file name inside the backup folder, such as one from DT2FileName; the
            // document is overwritten.
            File.Copy(bakPath + bakName, docpath, true);
        }
        public void clearAll()
        {
            if (Directory.Exists(bakPath))
            {
                Directory.Delete(bakPath, true);
            }
            backups.Clear();
        }
        private bool areEqualFiles(string f1, string f2)
        {
            bool equal = false;
            using (FileStream fs1 = File.OpenRead(f1),
                fs2 = File.OpenRead(f2))
            {   
                if( fs1.Length == fs2.Length)
                {
                    int i;
                    // Reads both streams in step and stops at the first differing byte, so i
                    // equals the length only when all bytes match; two empty files count as equal.
                    for (i=0; i < fs1.Length && fs1.ReadByte()==fs2.ReadByte();i++);
                    equal = i == fs1.Length;
                }
            }
            return equal;
        }
        private void shrinkBackups()
        {
            // When the newest copy equals the one before it, the older is removed, so repeated
            // saves of unchanged content keep one copy under the latest time.
            if (backups.Count > 1)
            {
                string cname = bakPath + DT2FileName(backups[backups.Count-1]);
                string pname = bakPath + DT2FileName(backups[backups.Count - 2]);
                if (areEqualFiles(cname, pname))
                {
                    File.Delete(pname);
                    backups.RemoveAt(backups.Count - 2);
                }
            }
            // Deletes oldest first until six remain; with eight entries, backups[0] is deleted
            // twice.
            while(backups.Count >6)
            {
                File.Delete(bakPath + backups[0].ToString(format));
                backups.RemoveAt(0);
            }
        }
    }
}
