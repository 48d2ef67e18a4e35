/*
 * Drives SEPAmacherForm end to end through xUnit facts. Each test first resets the shared settings
 * with TestData.FreshSettings, then prepares or saves a procedure and starts the form with
 * command-line style arguments. It then navigates the form's browser control and checks three
 * things: the HTML elements, the form's document, and the scripts the browser engine recorded.
 * Some navigation targets, such as ACCEPTCONDITIONS.html or DELETEALL.html, are not content pages;
 * the tests use them to change settings or the document. Start keeps the form so Dispose can
 * release it, and LastScript reads the engine's script list through Engine.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;

namespace SEPAmacher.Tests
{
    /// <summary>
    /// The screens, run through the real form as Main creates it, with the browser-engine
    /// stand-in (MONO_BROWSER_ENGINE=webkit) in place of Internet Explorer's engine.
    /// </summary>
    public class FormTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new FormTests instance for each fact, so every test gets its own data
        /// folder.
        /// </summary>
        private readonly string dir = TestData.NewFolder();
        /// <summary>
        /// The save page and the offline installer write their output here.
        /// </summary>
        private readonly string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        /// <summary>
        /// Stays null until Start is called.
        /// </summary>
        private SEPAmacherForm form;

        /// <summary>
        /// Recreated for each test because TheSavePageListsTheFileWrittenToTheDesktop deletes the
        /// desktop folder, and later tests write there again.
        /// </summary>
        public FormTests()
        {
            Directory.CreateDirectory(desktop);
        }

        /// <summary>
        /// Releases the form only if Start ran.
        /// </summary>
        public void Dispose()
        {
            if (form != null)
                form.Dispose();
        }

        /// <summary>
        /// The arguments are handed over as the program's command line. With none, the form shows
        /// the conditions or the start page, depending on the EULA flag that FreshSettings set.
        /// </summary>
        private SEPAmacherForm Start(params string[] args)
        {
            form = new SEPAmacherForm(args);
            return form;
        }

        private Mono.WebKit.WebBrowser Engine(WebBrowser browser)
        {
            // Reads the non-public instance property WebHost declared on WebBrowserBase and casts
            // the result. The cast throws if another engine hosts the browser.
            return (Mono.WebKit.WebBrowser)typeof(WebBrowserBase).GetProperty("WebHost", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(browser);
        }

        private string LastScript(string function)
        {
            // The prefix ends with the opening parenthesis, so LastScript("init") does not match
            // "eval ('initAuftraggeber(". Last throws if no recorded script matches at all.
            return Engine(form.wb).Scripts.Last(s => s.StartsWith("eval ('" + function + "("));
        }

        private void Go(string page)
        {
            // Pages resolve against SEPAmacherForm.basePath, which is the same base as the HTML
            // screens.
            form.wb.Navigate(new Uri(SEPAmacherForm.basePath + page));
        }

        private HtmlElement Element(string id)
        {
            // GetElementById returns null for an unknown id, so a missing element fails the test
            // with a NullReferenceException at the caller.
            return form.wb.Document.GetElementById(id);
        }

        /// <summary>
        /// A saved procedure with three members, known in the recent-file list.
        /// </summary>
        private SEPAmacherMainDocument SavedProcedure()
        {
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(dir);
            // Writes the file to doc.docPath; without it the recent link and the command-line
            // start would find nothing.
            doc.saveSmart();
            // Registers the document in the settings, which is where the start page's recent-file
            // list comes from.
            SEPAmacherForm.SEPASettings.update(doc);
            return doc;
        }

        [Fact]
        public void ConditionsAreAcceptedAndTheStartPageListsRecentFiles()
        {
            // False leaves the conditions unaccepted, so the form opens on the conditions page.
            TestData.FreshSettings(false);
            SEPAmacherMainDocument doc = SavedProcedure();
            Start();
            Assert.Equal("Nutzungsbedingungen", form.wb.DocumentTitle);
            Assert.Equal("nutzungsbedingungen.html", Element("navTabelle").GetAttribute("href"));
            // the header links lead back to the conditions
            form.wb.Navigate(new Uri(form.wb.Url, Element("navTabelle").GetAttribute("href")));
            Assert.Equal("Nutzungsbedingungen", form.wb.DocumentTitle);

            // Navigating here sets SEPASettings.EULA and moves on to the start page.
            Go("ACCEPTCONDITIONS.html");
            Assert.True(SEPAmacherForm.SEPASettings.EULA);
            Assert.Equal("Start", form.wb.DocumentTitle);
            // Takes the second anchor in the recent list; the saved procedure is expected at that
            // position.
            HtmlElement recent = Element("OPENRECENT").GetElementsByTagName("a")[1];
            // The link is "?" followed by the document path with forward slashes turned into
            // backslashes.
            Assert.Equal("?" + doc.docPath.Replace('/', '\\'), recent.GetAttribute("href"));
            // no procedure yet: the other screens point to the hint
            Assert.Equal("hinweisverfahren.html", Element("navSpeichern").GetAttribute("href"));
        }

        [Fact]
        public void AProcedureOpensFromTheRecentFileLink()
        {
            TestData.FreshSettings(true);
            SEPAmacherMainDocument doc = SavedProcedure();
            Start();
            string href = Element("OPENRECENT").GetElementsByTagName("a")[1].GetAttribute("href");
            // The relative "?path" link is resolved against the current page URL, which makes the
            // form open that procedure.
            form.wb.Navigate(new Uri(form.wb.Url, href));

            Assert.Equal("Auftraggeber", form.wb.DocumentTitle);
            Assert.Equal(doc.ID, form.doc.ID);
            Assert.Equal(3, form.doc.getMitgliedsCount());
            Assert.Equal("DE89 3704 0044 0532 0130 00", Element("IBAN").GetAttribute("value"));
            Assert.Equal("start.html", Element("navVerfahren").GetAttribute("href"));
        }

        [Fact]
        public void TheBatchCommandLineOpensTheProcedureUnderTheFreeLicence()
        {
            TestData.FreshSettings(true);
            string folder = Directory.CreateDirectory(Path.Combine(dir, "Verein")).FullName;
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(folder);
            doc.saveSmart();
            string csv = TestData.WriteFile(folder, "Mitglieder.csv", "Name;IBAN;Mandat;Mandatsdatum;Betrag", "Lang;DE02120300000000202051;M-7;01.03.2013;5");
            // The procedure and the CSV list are passed as they would be on the command line for a
            // batch run.
            Start(doc.docPath, csv, "-PD:18.12.2026");

            // The batch arguments are recognised (run is set), yet under the free licence no XML
            // or HTML output appears next to the CSV.
            Assert.True(form.run);
            Assert.Equal("Auftraggeber", form.wb.DocumentTitle);
            Assert.Equal(doc.ID, form.doc.ID);
            // the free licence runs no batch
            Assert.False(File.Exists(Path.ChangeExtension(csv, "xml")));
            Assert.False(File.Exists(Path.ChangeExtension(csv, "html")));
        }

        [Fact]
        public void TheCreditorPageTakesAndChecksTheInput()
        {
            TestData.FreshSettings(true);
            Start(SavedProcedure().docPath);
            Assert.Equal("Auftraggeber", form.wb.DocumentTitle);

            Element("Name").SetAttribute("value", "Turnverein Beispiel");
            Element("IBAN").SetAttribute("value", "DE02 1203 0000 0000 2020 51");
            Element("BIC").SetAttribute("value", "BYLADEM1001");
            // The values written with SetAttribute are pulled into form.doc by calling
            // auftraggeberChanged directly. Later steps raise onchange instead, which goes through
            // the page's event binding.
            form.auftraggeberChanged();
            Assert.Equal("Turnverein Beispiel", form.doc.Name);
            // The IBAN is stored without the spaces it was typed with.
            Assert.Equal("DE02120300000000202051", form.doc.IBAN);
            Assert.Equal("valid", Element("IBAN").GetAttribute("className"));
            Assert.Equal("inputok", Element("IBAN").Parent.GetElementsByTagName("DIV")[0].GetAttribute("className"));
            Assert.Equal("DKB Berlin", Element("BIC").GetAttribute("title"));
            Assert.StartsWith("eval ('initAuftraggeber(False,\"LASTSCHRIFT_EINZUGSERMAECHTIGUNG\",False,False)", LastScript("initAuftraggeber"));

            // The same digits with other check digits fail validation. The input gets the invalid
            // class, its status div gets inputerror, and the parent carries the message in
            // SEPA_TITLE.
            Element("IBAN").SetAttribute("value", "DE03120300000000202051");
            form.auftraggeberChanged();
            Assert.Equal("invalid", Element("IBAN").GetAttribute("className"));
            Assert.Equal("inputerror", Element("IBAN").Parent.GetElementsByTagName("DIV")[0].GetAttribute("className"));
            Assert.Equal("Falsche IBAN Schreibweise", Element("IBAN").Parent.GetAttribute("SEPA_TITLE"));

            // a bank code in the BIC field and an account number in the IBAN field are converted
            Element("BIC").SetAttribute("value", "37050198");
            Element("BIC").RaiseEvent("onchange");
            Assert.Equal("COLSDE33XXX", form.doc.BIC);
            Element("IBAN").SetAttribute("value", "1802057");
            Element("IBAN").RaiseEvent("onchange");
            Assert.Equal("DE02370501980001802057", form.doc.IBAN);

            // after all these updates a change still fills the page once
            int filled = Engine(form.wb).Scripts.Count(s => s.StartsWith("eval ('initAuftraggeber("));
            Element("IBAN").RaiseEvent("onchange");
            Assert.Equal(filled + 1, Engine(form.wb).Scripts.Count(s => s.StartsWith("eval ('initAuftraggeber(")));
        }

        [Fact]
        public void TheTableIsBuiltEditedAndItsDeletionsUndone()
        {
            TestData.FreshSettings(true);
            Start(SavedProcedure().docPath);
            // Adds two imported rows to the three saved members, giving five.
            form.doc.importSource(null, TestData.WriteFile(dir, "liste.csv", "Name;IBAN;Mandat;Mandatsdatum;Betrag;Zweck",
                "Lang;DE02120300000000202051;M-7;01.03.2013;5;Beitrag", "Kurz;DE02500105170137075030;M-8;01.03.2013;9;Beitrag"), false);
            Go("tabelle.html");
            // init receives the source file name and the "all" filter.
            Assert.Equal("eval ('init(\"liste.csv\",\"all\")');", LastScript("init"));
            HtmlElement container = Element("data-edit-table-container");
            // header, five members, the row to add one
            Assert.Equal(7, container.GetElementsByTagName("tr").Count);
            Assert.Contains("5 gültige Einträge mit einem Gesamtbetrag von 63,75 €", Element("CTRLSUM").InnerText);

            // Row 0, column NAME: the edit reaches the member and is written back into the row's
            // first input.
            form.onRecordEdited(0, "NAME", "Neumann");
            Assert.Equal("Neumann", form.doc.getMitgliedAt(0).Name);
            Assert.Equal("Neumann", Element("0").GetElementsByTagName("INPUT")[0].GetAttribute("value"));
            // Index 5 is one past the last member, the add row, so the edit creates a sixth
            // member. There are now 8 rows, and the new row is invalid because only its name is
            // set.
            form.onRecordEdited(5, "NAME", "Neu");
            Assert.Equal(6, form.doc.getMitgliedsCount());
            Assert.Equal(8, container.GetElementsByTagName("tr").Count);
            Assert.Equal("invalid odd", Element("5").GetAttribute("className"));

            // DELETEALL only marks members as deleted; NODELETEALL clears the marks, and the count
            // stays at 6 throughout.
            Go("DELETEALL.html");
            Assert.True(form.doc.Mitglieder.All(m => m.Deleted));
            Go("NODELETEALL.html");
            Assert.Equal(6, form.doc.getMitgliedsCount());
            Assert.True(form.doc.Mitglieder.All(m => !m.Deleted));

            // The row's button named enable toggles the member's Enabled flag.
            HtmlElement disable = Element("1").GetElementsByTagName("button").Cast<HtmlElement>().First(b => b.Name == "enable");
            disable.RaiseEvent("onclick");
            Assert.False(form.doc.getMitgliedAt(1).Enabled);
        }

        [Fact]
        public void TheDeleteButtonMarksAMemberUntilAnotherPageIsOpened()
        {
            TestData.FreshSettings(true);
            SEPAmacherMainDocument doc = TestData.Procedure(dir);
            foreach (string name in new[] { "Albers", "Brandt", "Claussen" })
                doc.addMitglied(TestData.Member(name, "DE02120300000000202051", "M-" + name, "10"));
            doc.saveSmart();
            Start(doc.docPath);
            Go("tabelle.html");
            // Finds the button named delete inside the row whose element id is the member index.
            Func<string, HtmlElement> deleteButton = id => Element(id).GetElementsByTagName("button").Cast<HtmlElement>().First(b => b.Name == "delete");

            // Each click toggles the Deleted mark, and the button text changes to the keep option.
            // Clicking 0, 0, 0 and then 1 leaves members 0 and 1 marked.
            deleteButton("0").RaiseEvent("onclick");
            Assert.Equal(3, form.doc.getMitgliedsCount());
            Assert.True(form.doc.getMitgliedAt(0).Deleted);
            Assert.Contains("Eintrag beibehalten", deleteButton("0").InnerHtml);
            deleteButton("0").RaiseEvent("onclick");
            Assert.False(form.doc.getMitgliedAt(0).Deleted);
            deleteButton("0").RaiseEvent("onclick");
            deleteButton("1").RaiseEvent("onclick");
            Assert.Equal(new[] { true, true, false }, form.doc.Mitglieder.Select(m => m.Deleted));

            // Leaving the table page removes the marked members for good. saveIfDirty(false) then
            // writes the file, and reading it back shows only Claussen.
            Go("start.html");
            Assert.Equal("Claussen", form.doc.Mitglieder.Single().Name);
            form.doc.saveIfDirty(false);
            SEPAmacherMainDocument saved;
            SEPAmacherDocumentFactory.readDocSafe(doc.docPath, out saved);
            Assert.Equal("Claussen", saved.Mitglieder.Single().Name);
        }

        [Fact]
        public void TheTablePageRefusesAnImportPastTheLicencesLimit()
        {
            TestData.FreshSettings(true);
            Start(SavedProcedure().docPath);
            // Eight members are imported; then the same file is rewritten with 12 rows, above the
            // licence's limit of 10.
            form.doc.importSource(null, TestData.MemberList(dir, "liste.csv", 8), true);
            Go("tabelle.html");
            TestData.MemberList(dir, "liste.csv", 12);

            // ShownMessage returns the message text shown while the action runs.
            string shown = TestData.ShownMessage(() => Go("REPEATIMPORTCSV.html"));
            Assert.Equal("Laden der Quelltabelle fehlgeschlagen: Die Tabelle enthält mehr Einträge, als Ihre Lizenz in einem Verfahren erlaubt (höchstens 10).", shown);
            // The failed repeat import leaves the eight members, and the table still has 1 header
            // + 8 members + 1 add row = 10 rows.
            Assert.Equal(8, form.doc.getMitgliedsCount());
            // header, eight members, the row to add one
            Assert.Equal(10, Element("data-edit-table-container").GetElementsByTagName("tr").Count);
        }

        [Fact]
        public void TheTableIsPrinted()
        {
            TestData.FreshSettings(true);
            Start(SavedProcedure().docPath);
            Go("tabelle.html");
            Go("SELECTPRINTTABLE.html");

            // Printing fills a second WebBrowser control on the form, separate from wb, and then
            // asks the page for the preview.
            WebBrowser printer = form.Controls.OfType<WebBrowser>().Single(b => b != form.wb);
            Assert.Contains("SEPAmacher-Ausgabe", printer.DocumentText);
            Assert.Contains("<td class='valid'>Schulz, Anna</td>", printer.DocumentText);
            Assert.Contains("printSEPAmacher.css", printer.DocumentText);
            Assert.Equal("eval ('showPrintPreview()');", LastScript("showPrintPreview"));
        }

        [Fact]
        public void TheSavePageListsTheFileWrittenToTheDesktop()
        {
            TestData.FreshSettings(true);
            Start(SavedProcedure().docPath);
            // Deleted first, so the existence check proves that this run wrote the file.
            File.Delete(Path.Combine(desktop, "SEPA.xml"));
            Go("CREATESEPARECORDDESKTOP.html");

            Assert.True(File.Exists(Path.Combine(desktop, "SEPA.xml")));
            Assert.Equal("Speichern", form.wb.DocumentTitle);
            HtmlElement table = Element("SEPARECORDTABLE");
            HtmlElement row = table.GetElementsByTagName("tr")[1];
            Assert.Equal("Erstlastschrift (3.0)", row.Children[1].InnerText);
            // The execution date defaults to five days from today, formatted as dd.MM.yyyy.
            Assert.Equal(DateTime.Today.AddDays(5).ToString("dd.MM.yyyy"), Element("AUSFUEHRDATUM").GetAttribute("value"));

            // Clicking the first cell of the row shows that record's content through showRecord.
            row.Children[0].RaiseEvent("onclick");
            Assert.Contains("Meier, Anna", LastScript("showRecord"));
            // saved once more, to a desktop that is not there
            Directory.Delete(desktop, true);
            row.GetElementsByTagName("button").Cast<HtmlElement>().Single(b => b.Name == "save").RaiseEvent("onclick");
            Assert.Contains("Es wurde keine Datei erzeugt", LastScript("showDialog"));
            // the page's selects are filled with the procedure's settings
            Assert.StartsWith("eval ('init(True,\"Lastschrift\",\"Erstlastschrift\",\"3.0\",", LastScript("init"));
        }

        [Fact]
        public void NoFileIsWrittenWhenNoMemberIsDue()
        {
            TestData.FreshSettings(true);
            Start(SavedProcedure().docPath);
            File.Delete(Path.Combine(desktop, "SEPA.xml"));
            // a final debit, and no member has its last date on the execution date
            form.doc.ausfuehrArt = ELastSchriftType.Letztlastschrift;
            Go("CREATESEPARECORDDESKTOP.html");

            Assert.False(File.Exists(Path.Combine(desktop, "SEPA.xml")));
            Assert.Contains("Es wurde keine Datei erzeugt", LastScript("showDialog"));
        }

        [Fact]
        public void ABackupRestoresTheOlderVersion()
        {
            TestData.FreshSettings(true);
            Start(SavedProcedure().docPath);
            form.doc.Name = "Neuer Name";
            form.doc.saveSmart();
            // backups.Single() expects exactly one backup, the one left by the second save.
            BackupManager backups = new BackupManager(form.doc.ID);
            // restoring keeps the current file as a backup too, named by the second
            System.Threading.Thread.Sleep(1100);

            form.showBackups(form.doc.ID);
            // The backup dialog offers a loadBackup call built from the document ID and the file
            // name DT2FileName produces for that backup.
            Assert.Contains("window.external.loadBackup(\"" + form.doc.ID + "\",\"" + backups.DT2FileName(backups.backups.Single()) + "\")", LastScript("showDialog"));
            // Restoring brings back the name from the first save and shows the creditor page.
            form.loadBackup(form.doc.ID, backups.DT2FileName(backups.backups.Single()));
            Assert.Equal("Sportverein Musterstadt e.V.", form.doc.Name);
            Assert.Equal("Auftraggeber", form.wb.DocumentTitle);
        }

        [Fact]
        public void ADTAUSFileIsOfferedForConversion()
        {
            TestData.FreshSettings(true);
            // An old DTAUS document is serialized with XmlSerializer to a .dtam file, which is the
            // input for the conversion.
            DTAus.DTAUSDocument1 dtaus = new DTAus.DTAUSDocument1();
            dtaus.Name = "Alter Verein";
            dtaus.BLZ = "37040044";
            dtaus.Kto = "532013000";
            dtaus.Mitgliederliste.Add(new DTAus.Mitgliedsdaten { Name = "Meier", BLZ = "12030000", Konto = "202051", Betrag = "1250", Zweck = "Beitrag" });
            string path = Path.Combine(dir, "alt.dtam");
            using (StreamWriter writer = new StreamWriter(path))
                new XmlSerializer(typeof(DTAus.DTAUSDocument1)).Serialize(writer, dtaus);
            Start();
            // Opening the file through a "?path" link offers the conversion in a dialog instead of
            // opening it directly.
            form.wb.Navigate(new Uri(form.wb.Url, "?" + path));

            Assert.Contains("DTAUSCONVERSION.html", LastScript("showDialog"));
            // what follows the save dialog of the conversion: the converted procedure
            SEPAmacherMainDocument converted;
            // readDocSafe returns 1 for a converted file. The result gets a .sepam path in the
            // same folder, with IBAN and BIC derived from the old bank code and account data.
            Assert.Equal(1, SEPAmacherDocumentFactory.readDocSafe(path, out converted));
            Assert.Equal(Path.Combine(dir, "alt.sepam"), converted.docPath);
            Assert.Equal("DE89370400440532013000", converted.IBAN);
            Assert.Equal("COBADEFFXXX", converted.BIC);
            Assert.Equal("DE02120300000000202051", converted.getMitgliedAt(0).IBAN);
            Assert.Equal("BYLADEM1001", converted.getMitgliedAt(0).BIC);

            // a cut-off file is not converted into an empty procedure
            File.WriteAllText(path, File.ReadAllText(path).Substring(0, 200));
            Assert.NotNull(TestData.ShownMessage(() => SEPAmacherDocumentFactory.readDocSafe(path, out converted)));
            Assert.Null(converted);
        }

        [Fact]
        public void AnOfflineInstallerIsPackedFromTheInstallation()
        {
            TestData.FreshSettings(true);
            // Backslashes are replaced so the paths below can be joined with "/".
            string install = SEPASettings.InstallFolder.Replace('\\', '/');
            Directory.CreateDirectory(install + "/bin/GUI");
            Directory.CreateDirectory(install + "/bin/GUIlibs");
            // Each file's content is its own relative path. The setup can therefore only start
            // with the 14 bytes "SEPAmacher.exe" if that file was copied in first.
            foreach (string file in new[] { "SEPAmacher.exe", "bin/SEPAmacherKrn.exe", "bin/Interop.Excel.dll", "bin/blz.txt", "bin/GUI/start.html", "bin/GUIlibs/lib.js" })
                File.WriteAllText(install + "/" + file, file);
            Start();
            form.createOfflineInstaller();

            string setupName = "SetupSEPAmacher" + Application.ProductVersion + ".exe";
            Assert.Equal("eval ('onCreatedOfflineInstaller(\"" + setupName + "\")');", LastScript("onCreatedOfflineInstaller"));
            byte[] setup = File.ReadAllBytes(Path.Combine(desktop, setupName));
            Assert.Equal("SEPAmacher.exe", Encoding.ASCII.GetString(setup, 0, 14));
            // The last 8 bytes hold packed as an Int64. For example, with a length of 1000 and
            // packed = 300, the marker starts at 693 and runs 21 bytes, and the zip takes the 278
            // bytes from 714 up to byte 992, just before the trailer.
            long packed = BitConverter.ToInt64(setup, setup.Length - 8);
            Assert.Equal("####SEPAINSTALLER####", Encoding.ASCII.GetString(setup, (int)(setup.Length - 8 - packed + 1), 21));
            using (ZipArchive zip = new ZipArchive(new MemoryStream(setup, (int)(setup.Length - 8 - packed + 22), (int)packed - 22)))
                Assert.Contains(zip.Entries, e => e.FullName.EndsWith("settings.dat"));
        }

        [Fact]
        public void HelpInfoAndDownloadPagesAreFilledAndTakeTheServersAnswer()
        {
            TestData.FreshSettings(true);
            Start();
            Go("hilfe.html");
            // Once the conditions are accepted, the help page leaves their text empty and shows
            // only the accepted note.
            Assert.Equal("", Element("NUTZUNGSBEDINGUNGEN").InnerHtml);
            Assert.StartsWith("Die Nutzungsbedingungen wurden akzeptiert", Element("NUTZUNGSBEDINGUNGEN_VERWEIS").InnerText);

            Go("download.html");
            // initPage receives an empty string here.
            Assert.Equal("eval ('initPage(\"\")');", LastScript("initPage"));
            // The apostrophe must come out escaped as \' inside the single-quoted script string.
            SEPAmacherForm.SEPASettings.LastName = "D'Angelo";
            Go("info.html");
            Assert.Contains("info.License='SEPAmacher S';", LastScript("eval"));
            Assert.Contains("info.LastName='D\\'Angelo';", LastScript("eval"));
            Assert.Equal("eval ('initInfo()');", LastScript("initInfo"));

            // The arguments are the news HTML, the server version and an empty licence.
            form.processServerResponse("<p>Neuigkeiten</p>", "2.0.0.0", "");
            Assert.True(SEPAmacherForm.SEPASettings.ProcessedServerInfo);
            Assert.Equal("eval ('updateInfoHint(\"Neue Version 2.0.0.0 verfügbar\")');", LastScript("updateInfoHint"));
            Assert.Contains("info.ServerVersion='2.0.0.0';", LastScript("eval"));
            // no licence came with the answer: the free one stays
            Assert.Equal("eval ('updateLicenseHint(\"SEPAmacher S\")');", LastScript("updateLicenseHint"));
        }

        [Fact]
        public void TheAssistantAcceptsTheConditions()
        {
            TestData.FreshSettings(false);
            Start();
            // The assistant swaps ObjectForScripting to its bridge. acceptEULA sets the flag,
            // returns to the start page and gives the form back as ObjectForScripting.
            form.activateSEPAssistent();
            Assert.Equal("SEPAssistent", form.wb.DocumentTitle);
            ((SEPAssistent.SEPAssistentBridge)form.wb.ObjectForScripting).acceptEULA();

            Assert.True(SEPAmacherForm.SEPASettings.EULA);
            Assert.Equal("Start", form.wb.DocumentTitle);
            Assert.Same(form, form.wb.ObjectForScripting);
        }
    }
}
