/*
 * Turns a spreadsheet into a UTF-8 CSV file by driving Excel through COM. The constructor only
 * checks whether Excel can be started. createCSVFile starts a fresh instance for each call, opens
 * the workbook read-only, saves it as CSV under a numbered temp name and quits. If the saved file
 * lacks a UTF-8 byte order mark, its bytes are re-encoded from the system ANSI code page into a
 * second temp file. Every generated name is recorded in tempFiles, and deleteTempCSVFiles, also
 * run by the finalizer, removes those files from disk.
 */
using Excel;
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace SEPAmacher
{
    /// <summary>
    /// Converts spreadsheets to CSV through the installed Excel via COM; temporary files are
    /// tracked in tempFiles for later deletion.
    /// </summary>
    public class ExcelImporter
    {
        /// <summary>
        /// Set only by the constructor's probe; while false, createCSVFile returns null without
        /// touching COM.
        /// </summary>
        private Boolean excelAvailable;
        /// <summary>
        /// Every name handed out by generateUniqueTempFileName, intermediate files included, kept
        /// so deleteTempCSVFiles can remove them.
        /// </summary>
        private List<String> tempFiles;
        private String temppath;

        public ExcelImporter(String TempPath)
        {
            temppath = TempPath;
            tempFiles = new List<string>();
            Excel.Application app = null;
            // Exceldll versucht einen normalen Start und stürzt sonst ab
            // daher nutze ich ein direktes CreateInstance
            try
            {
                // Any failure to create the instance is swallowed, which leaves app null and
                // excelAvailable false.
                Guid guid = new Guid("00024500-0000-0000-C000-000000000046"); // Guid for Excel.Application
                Type type = Type.GetTypeFromCLSID(guid);
                app = (Excel.Application)Activator.CreateInstance(type);
            }
            catch (System.Exception)
            {
            }
            if (app != null)
            {
                // The probe instance is quit and released at once; each conversion starts its own.
                excelAvailable = true;
                // Wieder runterfahren
                app.Quit();
                Marshal.ReleaseComObject(app);
            }
        }
        /// <summary>
        /// Cleanup here happens whenever the garbage collector finalizes the object, so files stay
        /// on disk until then unless deleteTempCSVFiles is called earlier.
        /// </summary>
        ~ExcelImporter()
        {
            deleteTempCSVFiles();
        }
        /// <summary>
        /// Deletes each tracked file that still exists; names stay in the list, so later calls
        /// simply skip them.
        /// </summary>
        public void deleteTempCSVFiles()
        {
            foreach (String file in tempFiles)
            {
                FileInfo fi = new FileInfo(file);
                if (fi.Exists)
                {
                    fi.Delete();
                }
            }
        }
        public Boolean available
        {
            get { return excelAvailable; }
        }
        /// <summary>
        /// Returns the first ~excimpN.csv, with N counting up from 1, that does not exist yet,
        /// creating the folder if needed. The file itself is not created, so two calls return the
        /// same name unless the first file was written in between; createCSVFile relies on SaveAs
        /// having written intName before it asks for convName.
        /// </summary>
        private String generateUniqueTempFileName()
        {
            String subdir = temppath;
            Directory.CreateDirectory(subdir);
            FileInfo tfi;
            int i = 1;
            String fileName;
            do
            {
                fileName = subdir + "/~excimp" + i.ToString() + ".csv";
                tfi = new FileInfo(fileName);
                i++;
            }
            while (tfi.Exists);
            return fileName;
        }

        /// <summary>
        /// Konvertiert eine Excel-Tabelle in eine csv-Datei und gibt deren Pfaddatei zurueck
        /// </summary>
        public String createCSVFile(String srcFile)
        {
            if (!excelAvailable)
            {
                return null;
            }
            Excel.Application app;

            Guid guid = new Guid("00024500-0000-0000-C000-000000000046"); // Guid for Excel.Application
            Type type = Type.GetTypeFromCLSID(guid);
            app = (Excel.Application)Activator.CreateInstance(type);

            if (app == null)
            {
                throw new System.Exception("Fehler bei der Erzeugung des Excel-Objekts");
            }
            Workbook book = null;
            try
            {
                // Opens read-only, without updating links and without adding the file to the
                // recently used list.
                book = app.Workbooks.Open(srcFile, XlUpdateLinks.xlUpdateLinksNever, true, 5, "", "", true, XlPlatform.xlWindows, "\t", false, false, 0, false, false, XlCorruptLoad.xlNormalLoad);
            }
            finally
            {
                // Excel ohne geöffnete Tabelle wieder beenden, sonst läuft der unsichtbare Prozess weiter
                if (book == null)
                {
                    app.Quit();
                    Marshal.ReleaseComObject(app);
                }
            }

            // Reached when Open returned no workbook without throwing; an exception from Open
            // propagates after the finally block has shut Excel down.
            if (book == null)
            {
                throw new System.Exception("Fehler bei der Erzeugung des Excel-Workbook-Objekts");
            }

            // Tracked before saving, so even a partly written file is deleted later.
            String intName = generateUniqueTempFileName();
            tempFiles.Add(intName);
            bool ok = true;
            try
            {
                ((_Workbook)book).SaveAs(intName, XlFileFormat.xlCSV, "", "", false, false, XlSaveAsAccessMode.xlNoChange, XlSaveConflictResolution.xlUserResolution, false, "", "", false);
            }
            catch (System.Exception)
            {
                ok = false;
            }

            // A failed first save is retried once, with shared access mode, to the same path; the
            // outcome of the retry alone decides ok.
            if (!ok)
            {
                ok = true;
                try
                {
                    ((_Workbook)book).SaveAs(intName, XlFileFormat.xlCSV, "", "", false, false, XlSaveAsAccessMode.xlShared, XlSaveConflictResolution.xlUserResolution, false, "", "", false);
                }
                catch (System.Exception)
                {
                    ok = false;
                }
            }

            ((_Workbook)book).Close(false, "", false);
            // Excel is closed and released whether or not saving worked, and before any failure is
            // reported.
            app.Quit();
            Marshal.ReleaseComObject(app);
            if (!ok)
            {
                throw new System.Exception("Fehler bei der Erzeugung der Excel-Tabellendatei");
            }

            // Excel schreibt die csv im default ANSI Format
            // da C# mit UTF-16LE liest als erstes in UTF-8 konvertieren falls Bom nicht bereits gesetzt ist
            FileInfo fi = new FileInfo(intName);
            // Only files longer than three bytes are checked for the EF BB BF mark; a file that
            // starts with it is returned unchanged.
            if (fi.Length > 3)
            {
                using (FileStream fileStream = new FileStream(intName, FileMode.Open))
                {
                    int b1 = fileStream.ReadByte();
                    int b2 = fileStream.ReadByte();
                    int b3 = fileStream.ReadByte();

                    if ((b1 == 0xEF) && (b2 == 0xBB) && (b3 == 0xBF))
                    {
                        return intName;
                    }
                }
            }
            // intName now exists on disk, so the generator moves past it to the next free number.
            String convName = generateUniqueTempFileName();
            tempFiles.Add(convName);
            using (FileStream sourceFileStream = new FileStream(intName, FileMode.Open))
            {
                using (FileStream destFileStream = new FileStream(convName, FileMode.Create))
                {
                    int b;
                    // Each byte is decoded on its own from Encoding.Default and written as UTF-8:
                    // ASCII bytes stay single bytes, while a byte above 0x7F in a single-byte code
                    // page becomes two or more UTF-8 bytes. No byte order mark is written.
                    while ((b = sourceFileStream.ReadByte()) >= 0)
                    {
                        byte[] ba = new byte[] { (byte)b };
                        byte[] converted = Encoding.Convert(Encoding.Default, Encoding.UTF8, ba);
                        destFileStream.Write(converted, 0, converted.Length);
                    }
                }
            }
            return convName;
        }
    }
}
