/*
 * Holds one procedure: the party issuing the order, the member table, the settings for the SEPA
 * file, and the SEPA files created from it. Changes to the member list bind or unbind each member
 * through setDoc and set a dirty flag. saveIfDirty and saveSmart then write the document through
 * SEPAmacherDocumentFactory, after the backup manager has run. Members are imported from a CSV
 * file, or from an Excel file converted to CSV, by matching the header names. They can be exported
 * again with the same column set. createSEPARecord picks a SEPA file class by mode and version,
 * fills it from this document, saves it and records it. An index keyed by upper-cased mandate
 * reference serves the uniqueness checks; afterRead must run after deserialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace SEPAmacher
{
    /// <summary>
    /// Das Verfahren: Auftraggeber, Mitgliedertabelle, Einstellungen der SEPA-Datei und die Liste
    /// der daraus erzeugten SEPA-Dateien. Wird von SEPAmacherDocumentFactory als .sepam-Paket
    /// gespeichert; die SEPA-Dateien liegen dort als eigene Teile und werden hier nicht serialisiert.
    /// </summary>
    public class SEPAmacherMainDocument
    {
        /// <summary>
        /// The only TransactionType value that means direct debit; every other value switches the
        /// document into transfer mode (isUeberweisungsMode).
        /// </summary>
        public const string LASTSCHRIFT = "LASTSCHRIFT_EINZUGSERMAECHTIGUNG";

        /// <summary>
        /// Empty after deserializing a document that had no ID; afterRead then assigns a new GUID.
        /// </summary>
        public string ID = "";

        // Auftraggeber
        public string Name = "";
        public string CreditorID = "";
        public string IBAN = "";
        public string BIC = "";
        public string BICConversionBLZ = "";

        // Einstellungen der SEPA-Datei
        public string TransactionType = LASTSCHRIFT;
        /// <summary>
        /// "2.6", "2.7" and "RB 6.0" select specific writers in newSEPAFile; any other value,
        /// including this default, gets the 2016 classes, and "RB 6.0" exists only for direct
        /// debits.
        /// </summary>
        public string SEPAFileVersion = "3.0";
        /// <summary>
        /// Compared only with "fast" and "business"; any other value means normal processing.
        /// </summary>
        public string TransactionMode = "normal";
        public string InstructionPriority = "NORM";
        /// <summary>
        /// Kept as text; only the exact value "false" counts as single booking in
        /// GetBatchBookingString.
        /// </summary>
        public string BatchBooking = "true";
        public string CategoryPurpose = "";
        public ELastSchriftType ausfuehrArt = ELastSchriftType.Erstlastschrift;
        public DateTime ausfuehrDatum = DateTime.Today;
        public bool useOnlyGermanBankRecords = false;
        public bool checkUniqueMandat = false;
        public bool importAllRecords = true;

        public string lastCSVSource = "";
        public string lastXMLDest = "";
        /// <summary>
        /// Starts at 1 and is raised after each SEPA file that was created and saved.
        /// </summary>
        public int SEPACreationCounter = 1;

        /// <summary>
        /// Public for serialization, but changes should go through the methods below so that setDoc
        /// and the dirty flag stay in step.
        /// </summary>
        public List<Mitgliedsdaten> Mitglieder = new List<Mitgliedsdaten>();

        [XmlIgnore]
        public List<SEPAFile> SEPAFileList = new List<SEPAFile>();

        /// <summary>
        /// Without a path saveSmart writes nothing, so a document that never had a path stays
        /// unsaved and dirty.
        /// </summary>
        [XmlIgnore]
        public string docPath;

        private bool dirty = false;
        /// <summary>
        /// Created on the first save and reused for every later one.
        /// </summary>
        private BackupManager backupManager = null;
        /// <summary>
        /// Keyed by MandatUpper, so references that differ only in case share one entry.
        /// </summary>
        private Dictionary<string, MandatsReferenz> mandatDictionary = new Dictionary<string, MandatsReferenz>();

        /// <summary>
        /// Parameterless constructor, which XmlSerializer needs; it leaves ID empty until
        /// afterRead.
        /// </summary>
        public SEPAmacherMainDocument()
        {
        }

        /// <summary>
        /// Ein neues, leeres Verfahren mit eigener ID.
        /// </summary>
        public SEPAmacherMainDocument(bool newDocument)
        {
            // With false the result equals the parameterless constructor, including the empty ID.
            if (newDocument)
                ID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Nach dem Einlesen: Mitglieder wieder an das Verfahren binden und den Mandatsindex aufbauen.
        /// </summary>
        public void afterRead()
        {
            if (ID.Length == 0)
                ID = Guid.NewGuid().ToString();
            // The index is emptied before the members are bound again, so it holds nothing from an
            // earlier state.
            mandatDictionary.Clear();
            foreach (Mitgliedsdaten md in Mitglieder)
                md.setDoc(this);
        }

        #region Speichern

        public void saveSmart()
        {
            if (string.IsNullOrEmpty(docPath))
                return;
            if (backupManager == null)
                backupManager = new BackupManager(this);
            // The backup step runs before the write, so it sees the file as it was before this
            // save.
            backupManager.beforeDocumentSaving();
            // On a failed write the flag stays dirty and the stored default values are not
            // updated.
            if (!SEPAmacherDocumentFactory.writeDoc(this))
                return;
            dirty = false;

            // vollständige Auftraggeberdaten werden zur Auswahl in anderen Verfahren gemerkt
            if (isUeberweisungsMode() ? isValidDebitor() : isValidCreditor())
                SEPAmacherForm.SEPASettings.updateDefaultValue(new DefaultValue { Applicant = Name, BIC = BIC, IBAN = IBAN, CreditorID = CreditorID });
        }

        public void saveIfDirty(bool force)
        {
            // force only skips the dirty check; without docPath saveSmart still does nothing.
            if (dirty || force)
                saveSmart();
        }

        /// <summary>
        /// Entfernt die zum Löschen markierten Mitglieder und SEPA-Dateien.
        /// </summary>
        public void deletePreparedRecords()
        {
            // Walks backwards so that removing an entry does not shift entries not yet visited:
            // with marks at 1 and 2 of three entries, 2 goes first, then 1.
            for (int i = Mitglieder.Count - 1; i >= 0; i--)
                if (Mitglieder[i].Deleted)
                    RemoveMitgliedAt(i);
            // Only a removal marks the document dirty; member removals already do so through
            // RemoveMitgliedAt.
            if (SEPAFileList.RemoveAll(file => file.Deleted) > 0)
                dirty = true;
        }

        #endregion

        #region Mitglieder

        public int getMitgliedsCount()
        {
            return Mitglieder.Count;
        }

        public Mitgliedsdaten getMitgliedAt(int index)
        {
            return Mitglieder[index];
        }

        public int getMitgliedIndex(Mitgliedsdaten md)
        {
            return Mitglieder.IndexOf(md);
        }

        public void addMitglied(Mitgliedsdaten md)
        {
            // Appending goes through InsertMitgliedAt, so a new member is bound and the document
            // marked dirty the same way.
            InsertMitgliedAt(Mitglieder.Count, md);
        }

        public void InsertMitgliedAt(int index, Mitgliedsdaten md)
        {
            Mitglieder.Insert(index, md);
            md.setDoc(this);
            dirty = true;
        }

        public void RemoveMitgliedAt(int index)
        {
            // The member is unbound before it leaves the list, so it no longer refers to this
            // document.
            Mitglieder[index].setDoc(null);
            Mitglieder.RemoveAt(index);
            dirty = true;
        }

        public void ReplaceMitgliedAt(int index, Mitgliedsdaten md)
        {
            // The old entry is unbound and the new one bound in the same slot, so the count and
            // the positions of the others do not change.
            Mitglieder[index].setDoc(null);
            Mitglieder[index] = md;
            md.setDoc(this);
            dirty = true;
        }

        public void toogleMitgliedDelete(int index)
        {
            // Only toggles the mark; the entry is removed later by deletePreparedRecords.
            Mitglieder[index].Deleted = !Mitglieder[index].Deleted;
            dirty = true;
        }

        public void toogleMitgliedEnable(int index)
        {
            Mitglieder[index].Enabled = !Mitglieder[index].Enabled;
            dirty = true;
        }

        /// <summary>
        /// Summe der Beträge (in Cent) und Anzahl der gültigen Einträge.
        /// </summary>
        public int calcValidCtrlSumInCent(out int countValid)
        {
            // Betrag holds whole cents as text: two valid entries with "1250" and "800" return
            // 2050 and set countValid to 2, and invalid entries add nothing.
            int sum = 0;
            countValid = 0;
            foreach (Mitgliedsdaten md in Mitglieder)
            {
                if (md.isValidSEPA(isUeberweisungsMode(), this))
                {
                    countValid++;
                    sum += int.Parse(md.Betrag);
                }
            }
            return sum;
        }

        /// <summary>
        /// Vergibt allen Einträgen ohne Mandat eine im Verfahren noch freie Mandatsreferenz.
        /// </summary>
        public void autoMandat()
        {
            // n runs across the whole loop, so each generated number is used at most once per
            // call, and numbers already in the index are skipped: if M000001 is taken, the first
            // entry without a mandate gets M000002, the next M000003.
            int n = 0;
            foreach (Mitgliedsdaten md in Mitglieder)
            {
                // Entries that already have a reference keep it.
                if (md.Mandat.Length > 0)
                    continue;
                string mandat;
                do
                {
                    mandat = string.Format("M{0:000000}", ++n);
                } while (mandatDictionary.ContainsKey(mandat));
                md.Mandat = mandat;
            }
            // Set even when no entry was changed.
            dirty = true;
        }

        #endregion

        #region Mandatsindex

        public void addToMandatDictonary(Mitgliedsdaten md)
        {
            MandatsReferenz mref;
            // A second member with the same reference joins the existing entry instead of
            // replacing it.
            if (mandatDictionary.TryGetValue(md.MandatUpper, out mref))
                mref.addMitglied(md);
            else
                mandatDictionary.Add(md.MandatUpper, new MandatsReferenz(md));
        }

        public void removeFromMandatDictonary(Mitgliedsdaten md)
        {
            MandatsReferenz mref;
            // A member whose reference is not indexed is ignored.
            if (!mandatDictionary.TryGetValue(md.MandatUpper, out mref))
                return;
            mref.removeMitglied(md);
            // An emptied entry is dropped, so isUniqueMandat treats that reference as unused
            // again.
            if (mref.getCount() == 0)
                mandatDictionary.Remove(md.MandatUpper);
        }

        /// <summary>
        /// Ein Mandat ist eindeutig, wenn alle Einträge mit diesem Mandat dieselbe Bankverbindung
        /// haben oder höchstens einer von ihnen sonst gültig ist.
        /// </summary>
        public bool isUniqueMandat(Mitgliedsdaten md)
        {
            MandatsReferenz mref;
            // A reference not in the index counts as unique.
            if (!mandatDictionary.TryGetValue(md.MandatUpper, out mref))
                return true;
            return mref.hasUniqueMitglied() || mref.getValidCountIgnoringMandat(this) <= 1;
        }

        #endregion

        #region Sortierung

        private void sortMitglieder(Comparison<Mitgliedsdaten> comparison, bool descending)
        {
            // Descending order swaps the arguments of the same comparison. List.Sort is not
            // stable, so entries with equal keys may change places between sorts.
            if (descending)
                Mitglieder.Sort((x, y) => comparison(y, x));
            else
                Mitglieder.Sort(comparison);
            dirty = true;
        }

        private static int compareDates(string x, string y)
        {
            return ((DateTime)new ISODate(x)).CompareTo((DateTime)new ISODate(y));
        }

        /// <summary>
        /// string.Compare is culture-sensitive, and a null value sorts before any string.
        /// </summary>
        public void sortByName(bool descending) { sortMitglieder((x, y) => string.Compare(x.Name, y.Name), descending); }
        public void sortByVorname(bool descending) { sortMitglieder((x, y) => string.Compare(x.Vorname, y.Vorname), descending); }
        public void sortByE2E(bool descending) { sortMitglieder((x, y) => string.Compare(x.E2E, y.E2E), descending); }
        public void sortByBIC(bool descending) { sortMitglieder((x, y) => string.Compare(x.BIC, y.BIC), descending); }
        public void sortByIBAN(bool descending) { sortMitglieder((x, y) => string.Compare(x.IBAN, y.IBAN), descending); }
        public void sortByMandat(bool descending) { sortMitglieder((x, y) => string.Compare(x.Mandat, y.Mandat), descending); }
        public void sortByZweck(bool descending) { sortMitglieder((x, y) => string.Compare(x.Zweck, y.Zweck), descending); }
        /// <summary>
        /// Compares the euro amount numerically, so 9 sorts before 10, unlike a text comparison.
        /// </summary>
        public void sortByBetrag(bool descending) { sortMitglieder((x, y) => x.BetragInEuro.CompareTo(y.BetragInEuro), descending); }
        public void sortByMandatsDatum(bool descending) { sortMitglieder((x, y) => compareDates(x.Mandatsdatum, y.Mandatsdatum), descending); }
        public void sortByErstLastSchriftDatum(bool descending) { sortMitglieder((x, y) => compareDates(x.DatumErstLastschrift, y.DatumErstLastschrift), descending); }
        public void sortByLetztLastSchriftDatum(bool descending) { sortMitglieder((x, y) => compareDates(x.DatumLetztLastschrift, y.DatumLetztLastschrift), descending); }

        #endregion

        #region Import und Export

        /// <summary>
        /// Die Spalten einer Mitgliederliste mit den (klein geschriebenen) Überschriften, unter
        /// denen sie erkannt werden; die erste ist die des Exports.
        /// </summary>
        private static ColumnDescription[] getColumnDescriptions()
        {
            // The order here fixes the export column order, and during import each header column
            // takes the first unused description that knows the header. BLZ and KTO are only read,
            // to build an IBAN.
            return new ColumnDescription[] {
                new ColumnDescription(Mitgliedsdaten.FIELD.NAME, "name", "nachname", "zahlungspflichtiger", "empfänger"),
                new ColumnDescription(Mitgliedsdaten.FIELD.VORNAME, "vorname"),
                new ColumnDescription(Mitgliedsdaten.FIELD.IBAN, "iban"),
                new ColumnDescription(Mitgliedsdaten.FIELD.BIC, "bic", "swift"),
                new ColumnDescription(Mitgliedsdaten.FIELD.MANDAT, "mandat", "mandatsreferenz"),
                new ColumnDescription(Mitgliedsdaten.FIELD.MANDATSDATUM, "mandatsdatum", "erteilung"),
                new ColumnDescription(Mitgliedsdaten.FIELD.ERSTLASTSCHRIFT, "erstlastschrift"),
                new ColumnDescription(Mitgliedsdaten.FIELD.LETZTLASTSCHRIFT, "letztlastschrift"),
                new ColumnDescription(Mitgliedsdaten.FIELD.BETRAG, "betrag"),
                new ColumnDescription(Mitgliedsdaten.FIELD.ZWECK, "verwendungszweck", "zweck"),
                new ColumnDescription(Mitgliedsdaten.FIELD.E2E, "identifikation", "e2e"),
                new ColumnDescription(Mitgliedsdaten.FIELD.TRANSAKTIONSTYP, "transaktionstyp"),
                new ColumnDescription(Mitgliedsdaten.FIELD.BLZ, "blz", "bankleitzahl"),
                new ColumnDescription(Mitgliedsdaten.FIELD.KTO, "kto", "konto", "kontonummer")
            };
        }

        /// <summary>
        /// Teilt eine Zeile am Trennzeichen; ein Wert, der mit einem Anführungszeichen beginnt,
        /// reicht bis zum schließenden ("" steht für ein Anführungszeichen im Wert).
        /// </summary>
        private static List<string> splitCSVLine(string line, char separator)
        {
            // Example with ';': a;"b;""c""";d gives a, b;"c" and d. A quote inside a value that
            // did not start with one is kept as a plain character.
            List<string> values = new List<string>();
            StringBuilder value = new StringBuilder();
            bool withinQuotes = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (withinQuotes && c == '"')
                {
                    if (i + 1 < line.Length && line[i + 1] == '"')
                        value.Append(line[++i]);
                    else
                        withinQuotes = false;
                }
                else if (!withinQuotes && c == '"' && value.Length == 0)
                    withinQuotes = true;
                else if (!withinQuotes && c == separator)
                {
                    values.Add(value.ToString());
                    value.Clear();
                }
                else
                    value.Append(c);
            }
            // The last value is always added, so n separators give n+1 values and an empty line
            // gives one empty value.
            values.Add(value.ToString());
            return values;
        }

        /// <summary>
        /// Liest eine Mitgliederliste (csv, mit Excel auch xls/xlsx) ein, die erste Zeile nennt die
        /// Spalten. replace ersetzt die Tabelle, sonst wird angehängt; ohne importAllRecords werden
        /// ungültige Einträge nicht übernommen.
        /// </summary>
        public void importSource(ExcelImporter excelImporter, string path, bool replace)
        {
            string csvPath = path;
            string extension = Path.GetExtension(path).ToLower();
            if (extension == ".xls" || extension == ".xlsx")
            {
                // A null result means the conversion was not possible, and the import stops with
                // the Excel message before anything changes.
                csvPath = excelImporter.createCSVFile(path);
                if (csvPath == null)
                    throw new Exception("Excel-Tabellen können nur mit installiertem Excel eingelesen werden. Bitte speichern Sie die Tabelle als csv-Datei.");
            }

            CSVImporter csv = new CSVImporter(csvPath);
            // The separator and the code page are read only after analyse has run.
            csv.analyse();
            List<List<string>> rows = new List<List<string>>();
            foreach (string line in File.ReadAllLines(csvPath, csv.isAnsiCodePage() ? Encoding.GetEncoding(1252) : Encoding.UTF8))
                if (line.Trim().Length > 0)
                    rows.Add(splitCSVLine(line, csv.separator));

            ColumnDescription[] descriptions = getColumnDescriptions();
            Dictionary<int, Mitgliedsdaten.FIELD> columns = new Dictionary<int, Mitgliedsdaten.FIELD>();
            // Each description is used once, so a second column with a known header is ignored, as
            // are columns with unknown headers. The used flags start fresh because
            // getColumnDescriptions builds new objects for every call.
            for (int col = 0; rows.Count > 0 && col < rows[0].Count; col++)
            {
                foreach (ColumnDescription description in descriptions)
                {
                    if (!description.used && description.getIndex(rows[0][col].Trim()) >= 0)
                    {
                        description.used = true;
                        columns.Add(col, description.id);
                        break;
                    }
                }
            }
            // Thrown before the member list is touched.
            if (columns.Count == 0)
                throw new Exception("Die Tabelle enthält in der ersten Zeile keine bekannten Spaltenüberschriften (z.B. Name, IBAN, Betrag).");

            // Snapshot of the members before the import, used to restore the table when the
            // licence limit is exceeded.
            List<Mitgliedsdaten> before = new List<Mitgliedsdaten>(Mitglieder);
            if (replace)
                while (Mitglieder.Count > 0)
                    RemoveMitgliedAt(Mitglieder.Count - 1);

            for (int row = 1; row < rows.Count; row++)
            {
                Mitgliedsdaten md = new Mitgliedsdaten();
                string blz = "";
                string kto = "";
                foreach (KeyValuePair<int, Mitgliedsdaten.FIELD> column in columns)
                {
                    // Rows shorter than the header give "" for their missing columns; extra cells
                    // are ignored.
                    string value = (column.Key < rows[row].Count) ? rows[row][column.Key] : "";
                    if (column.Value == Mitgliedsdaten.FIELD.BLZ)
                        blz = value.Trim();
                    else if (column.Value == Mitgliedsdaten.FIELD.KTO)
                        kto = value.Trim();
                    else
                        md.set(column.Value, value);
                }
                // A row with BLZ and account number but no IBAN value has its IBAN built from
                // those two; a filled IBAN column takes precedence.
                if (md.IBAN.Length == 0 && blz.Length > 0 && kto.Length > 0)
                    md.convertBLZKTO2IBAN(blz, kto);

                // Every row is added first and taken off again at once if invalid while
                // importAllRecords is off.
                addMitglied(md);
                if (!importAllRecords && !md.isValidSEPA(isUeberweisungsMode(), this))
                    RemoveMitgliedAt(Mitglieder.Count - 1);
            }

            // Mehr Einträge, als die Lizenz einem Verfahren erlaubt, werden nicht übernommen: das Verfahren bleibt, wie es war.
            int maxCount = SEPAmacherForm.SEPASettings.getLicense().MaxMitgliedCount;
            // The table is emptied and the snapshot added back, which also undoes a replacing
            // import. lastCSVSource then keeps its old value.
            if (Mitglieder.Count > maxCount)
            {
                while (Mitglieder.Count > 0)
                    RemoveMitgliedAt(Mitglieder.Count - 1);
                before.ForEach(addMitglied);
                throw new Exception("Die Tabelle enthält mehr Einträge, als Ihre Lizenz in einem Verfahren erlaubt (höchstens " + maxCount + ").");
            }
            lastCSVSource = path;
            dirty = true;
        }

        public void importSourceAgain(ExcelImporter excelImporter)
        {
            // Always replaces the table, using the path of the last successful import.
            importSource(excelImporter, lastCSVSource, true);
        }

        public string getImportSourceName()
        {
            return (lastCSVSource.Length > 0) ? Path.GetFileName(lastCSVSource) : "";
        }

        /// <summary>
        /// BLZ and KTO fall to the default "", but exportCSV removes those columns anyway.
        /// </summary>
        private static string getField(Mitgliedsdaten md, Mitgliedsdaten.FIELD id)
        {
            switch (id)
            {
                case Mitgliedsdaten.FIELD.NAME: return md.Name;
                case Mitgliedsdaten.FIELD.VORNAME: return md.Vorname;
                case Mitgliedsdaten.FIELD.IBAN: return md.IBAN;
                case Mitgliedsdaten.FIELD.BIC: return md.BIC;
                case Mitgliedsdaten.FIELD.MANDAT: return md.Mandat;
                case Mitgliedsdaten.FIELD.MANDATSDATUM: return md.Mandatsdatum;
                case Mitgliedsdaten.FIELD.ERSTLASTSCHRIFT: return md.DatumErstLastschrift;
                case Mitgliedsdaten.FIELD.LETZTLASTSCHRIFT: return md.DatumLetztLastschrift;
                case Mitgliedsdaten.FIELD.BETRAG: return md.StringBetragInEuro;
                case Mitgliedsdaten.FIELD.ZWECK: return md.Zweck;
                case Mitgliedsdaten.FIELD.E2E: return md.E2E;
                case Mitgliedsdaten.FIELD.TRANSAKTIONSTYP: return md.TransaktionsTyp;
                default: return "";
            }
        }

        /// <summary>
        /// Schreibt die Tabelle als csv-Datei (UTF-8, Semikolon), die wieder eingelesen werden kann.
        /// </summary>
        public void exportCSV(string path)
        {
            List<ColumnDescription> descriptions = new List<ColumnDescription>(getColumnDescriptions());
            // BLZ and KTO are only read during import, so the export has no columns for them.
            descriptions.RemoveAll(d => d.id == Mitgliedsdaten.FIELD.BLZ || d.id == Mitgliedsdaten.FIELD.KTO);

            using (StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8))
            {
                // The header uses each description's first label in upper case, e.g.
                // "NAME";"VORNAME";"IBAN".
                writer.WriteLine(string.Join(";", descriptions.ConvertAll(d => "\"" + d.labels[0].ToUpper() + "\"")));
                foreach (Mitgliedsdaten md in Mitglieder)
                    writer.WriteLine(string.Join(";", descriptions.ConvertAll(d => "\"" + (getField(md, d.id) ?? "").Replace("\"", "\"\"") + "\"")));
            }
        }

        #endregion

        #region SEPA-Datei

        [XmlIgnore]
        public int sepaCount
        {
            get { return SEPAFileList.Count; }
        }

        private SEPAFile newSEPAFile()
        {
            // Transfer mode never gets the "RB 6.0" class, because that version falls to the
            // default branch here.
            if (isUeberweisungsMode())
            {
                switch (SEPAFileVersion)
                {
                    case "2.6": return new SEPAFileUeberweisung();
                    case "2.7": return new SEPAFileUeberweisung3();
                    default: return new SEPAFileUeberweisung2016();
                }
            }
            switch (SEPAFileVersion)
            {
                case "2.6": return new SEPAFileLastSchrift();
                case "2.7": return new SEPAFileLastSchrift3();
                case "RB 6.0": return new SEPAFileLastSchriftRB6();
                default: return new SEPAFileLastSchrift2016();
            }
        }

        /// <summary>
        /// Erzeugt die SEPA-Datei zu den gültigen Einträgen, speichert sie unter path und nimmt sie
        /// in die Liste der erzeugten Dateien auf; false, wenn kein Eintrag in die Datei kommt.
        /// </summary>
        public bool createSEPARecord(string path)
        {
            SEPAFile file = newSEPAFile();
            file.Create(this);
            // Nothing is saved, listed or counted when the file has no collective order or zero
            // transactions.
            if (file.sammelAuftrag == null || int.Parse(file.sammelAuftrag.getTransactionCount()) == 0)
                return false;

            // A failed save leaves the list and the counter unchanged.
            if (!file.save(path))
                return false;
            SEPAFileList.Add(file);
            SEPACreationCounter++;
            dirty = true;
            // Saves right away so that the new list entry and counter are written, provided a
            // document path is set.
            saveSmart();
            return true;
        }

        public void setDefaultFileVersion()
        {
            // "3.0" matches no case in newSEPAFile and so selects the 2016 classes.
            SEPAFileVersion = "3.0";
        }

        public bool isUeberweisungsMode()
        {
            return TransactionType != LASTSCHRIFT;
        }

        public bool isFastTransaction()
        {
            return TransactionMode == "fast";
        }

        public bool isBusinessTransaction()
        {
            return TransactionMode == "business";
        }

        public bool isHighInstructionPriority()
        {
            return InstructionPriority == "HIGH";
        }

        /// <summary>
        /// Eilverfahren, das die Lizenz erlaubt und das die gewählte Dateiversion auch schreibt.
        /// </summary>
        public bool isEffectiveFastTransaction()
        {
            // Requires the mode "fast" and a licence that allows choosing it. After that,
            // transfers qualify with any version except "2.6", and direct debits only with "2.7";
            // with "3.0" a transfer is fast and a direct debit is not.
            if (!isFastTransaction() || !SEPAmacherForm.SEPASettings.getLicense().AllowTransactionSelection)
                return false;
            if (isUeberweisungsMode())
                return SEPAFileVersion != "2.6";
            return SEPAFileVersion == "2.7";
        }

        public static string GetTransactionModeString(string transactionType, string instructionPriority)
        {
            string text;
            switch (transactionType)
            {
                // Example: "COR1" with priority "HIGH" gives "Eilverfahren (COR1), hohe
                // Priorität"; an unknown type is shown as given.
                case "CORE": text = "Normal (CORE)"; break;
                case "COR1": text = "Eilverfahren (COR1)"; break;
                case "B2B": text = "Firmenlastschrift (B2B)"; break;
                case "SEPA": text = "Normal"; break;
                case "URGP": text = "Eilüberweisung (URGP)"; break;
                default: text = transactionType; break;
            }
            if (instructionPriority == "HIGH")
                text += ", hohe Priorität";
            return text;
        }

        public static string GetBatchBookingString(string batchBooking)
        {
            // Any value other than "false", including an empty one, reads as collective booking.
            return (batchBooking == "false") ? "Einzelbuchung" : "Sammelbuchung";
        }

        #endregion

        #region Prüfungen

        public bool isValidName()
        {
            return new Max70Text(Name).isValid();
        }

        public bool isValidIBAN()
        {
            return new IBAN2007Identifier(IBAN).isValid();
        }

        public bool isValidBIC()
        {
            return new BICIdentifier(BIC).isValid();
        }

        public bool isValidCreditorID()
        {
            return new CreditorID(CreditorID).isValid();
        }

        /// <summary>
        /// Auftraggeber einer Lastschrift: Name, Bankverbindung und Gläubiger-ID.
        /// </summary>
        public bool isValidCreditor()
        {
            // A direct-debit creditor needs everything a transfer debtor needs plus a valid
            // creditor ID.
            return isValidDebitor() && isValidCreditorID();
        }

        /// <summary>
        /// Auftraggeber einer Überweisung: Name und Bankverbindung.
        /// </summary>
        public bool isValidDebitor()
        {
            return isValidName() && isValidIBAN() && isValidBIC();
        }

        #endregion
    }
}
