/*
 * Runs the application's main window, whose user interface is a set of local HTML pages shown in
 * an embedded browser. Page scripts call the public methods of this form through window.external,
 * and the form writes state back by editing page elements and calling page functions with
 * InvokeScript. wb_Navigating intercepts every navigation: pseudo-page names become commands, and
 * URLs with a '?' open a document. After each page loads, wb_DocumentCompleted refreshes it by
 * page title from the shared state, which is the open document in doc and the static SEPASettings.
 * When started with a settings document and a table file, the constructor runs one unattended
 * batch instead and writes an XML file and an HTML log next to the table.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.Win32;
using System.IO;
using System.Security.Principal;
using System.Linq;

namespace SEPAmacher
{
	/// <summary>
	/// Window class and script bridge in one. The constructor sets it as ObjectForScripting, so
	/// every public method here can be called by page scripts, usually with Object arguments that
	/// are cast to string or bool.
	/// </summary>
	public class SEPAmacher : System.Windows.Forms.Form
	{
        private System.ComponentModel.Container components;
		private System.Windows.Forms.OpenFileDialog openFileDialogBrowseTable;
		/// <summary>
		/// The only visible content control; every page, dialog and server round trip runs through
		/// its document.
		/// </summary>
		public SEPAWebBrowser wb;
		private System.Windows.Forms.OpenFileDialog openFileDialogVerfahren;
		private System.Windows.Forms.OpenFileDialog openFileDialogDTAUSVerfahren;
		private System.Windows.Forms.SaveFileDialog saveFileDialogVerfahren;
        /// <summary>
        /// Working document that every page edit and command acts on. Opening, restoring or
        /// creating a document replaces this reference rather than changing it.
        /// </summary>
        public SEPAmacherMainDocument doc = new SEPAmacherMainDocument(true);
        /// <summary>
        /// Holds the document read by openDocument until setWorkingDocument accepts it under the
        /// license. It stays set after a DTAUS file is read so the DTAUSCONVERSION command can give
        /// it a new path.
        /// </summary>
        private SEPAmacherMainDocument lastLoadedDoc = null;
		/// <summary>
		/// Set to false only by batch mode in the constructor, which tells Main to exit instead of
		/// showing the window.
		/// </summary>
		public bool run = true;
		/// <summary>
		/// Process-wide settings, read once in the constructor and then used by all pages, license
		/// checks and server requests.
		/// </summary>
		public static SEPASettings SEPASettings;
		/// <summary>
		/// Static handle to the single window, assigned first thing in the constructor.
		/// </summary>
		public static SEPAmacher formSEPAmacher;
		/// <summary>
		/// Folder of the HTML pages, always ending in a backslash, so page names are appended
		/// directly when navigating.
		/// </summary>
		public static String basePath;

        private System.Windows.Forms.StatusStrip statusStrip1;
        private ExcelImporter excelImporter;
        private ODSImporter ooImporter;
        private DataTableEditor dataTableEditor;
        private System.Windows.Forms.SaveFileDialog saveFileDialogCSV;
        public PrintEngine printEngine = null;
        /// <summary>
        /// Makes the starter update check in wb_DocumentCompleted run on the first completed page
        /// load only.
        /// </summary>
        private bool SEPAStarterVersionChecked = false;
        private System.Windows.Forms.SaveFileDialog saveFileDialogSEPAOnly;
        /// <summary>
        /// Shown as the last-change text in every page footer by updatePage.
        /// </summary>
        private const string letzteAenderung = "13.03.2020";
        private const string VersionAddOn = "";

        /// <summary>
        /// Registers the file type, builds the window, finds the page folder and loads the first
        /// page. It then reads the command line, which either opens a document interactively or
        /// runs a complete batch and clears run.
        /// </summary>
        public SEPAmacher(String[] args)
		{
			/*
			 * Achtung: Nach dem Start sollte der das Component Initialisiert werden, obwohl danach die genaue Größe noch nicht
			 * feststeht (das ist erst nach dem Navigate der Fall)
			 */
			SEPAmacher.formSEPAmacher = this;
			// Register file extension
			RegistryKey key, key2;
			// Writes under the current user's classes key, so no administrator rights are needed;
			// if access is still denied, registration is skipped and startup goes on.
			try {
				key = Registry.CurrentUser.CreateSubKey("Software\\Classes\\.sepam");
				key.SetValue("", "SEPAmacher", RegistryValueKind.String);
				key.Close();
				// Register SEPAmacher Starter
				key = Registry.CurrentUser.CreateSubKey("Software\\Classes\\SEPAmacher");
				key.SetValue("", "SEPAmacher-Verfahren", RegistryValueKind.String);
				key2 = key.CreateSubKey("shell\\open\\command");
				// The open command starts the starter program and passes it the double-clicked
				// file as its argument.
				key2.SetValue("", "\"" + SEPASettings.StarterInstallPath + "\" \" %1\"", RegistryValueKind.String);
				key2.Close();
				key.Close();
			} catch (UnauthorizedAccessException) { }
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
            // The print engine is given the form, so it must be created after InitializeComponent
            // has built the controls.
            printEngine = new PrintEngine(this);
            dataTableEditor = new DataTableEditor();
            // Settings must be loaded before the EULA check below and before any license or path
            // lookup.
            SEPASettings = SEPASettings.read();
            //
            String startFile = "start.html";
            // Until the terms of use are accepted, the first page shown is the terms page instead
            // of the start page.
            if (!SEPASettings.EULA) {
                startFile = "Nutzungsbedingungen.html";
            }

            // The page folder is searched next to the program, then one level up. If neither place
            // holds the chosen start page, startup fails with an exception.
            basePath = Application.StartupPath + @"\GUI\";
            // SEPAmacher-Schlüssel ../GUI/SEPAmacher...exe
            if (!File.Exists(basePath + startFile)) {
                basePath = Application.StartupPath + @"\..\GUI\";
            }
            // SEPAmacher-Schlüssel ../GUI/SEPAmacher...exe
            if (!File.Exists(basePath + startFile)) {
                throw new Exception("Could not find application resources");
            }
			// From here on, page scripts calling window.external reach the public methods of this
			// form.
			this.wb.ObjectForScripting = this;
			wb.Navigate(new Uri(SEPAmacher.basePath + startFile));
            // Blocks the constructor, polling every 100 ms, until the browser has a Document
            // object. openDocument below shows its dialogs through that document.
            while (wb.Document == null)
            {
                Thread.Sleep(100);
            }
            // The table importer works in the configured temporary folder.
            this.excelImporter = new ExcelImporter(SEPASettings.TempPath);

            // Standard commands
            Commands.Manager = new Commands();

            // Kommandozeile auswerten
            if (SEPAmacher.SEPASettings.EULA && 
                args.Length > 0 && args[0].Length > 0) {

                // With a single argument, that argument is the document to open. Further arguments
                // are only looked at when there are at least two.
                string SEPAPath = args[0];
                string CSVImportPath = "";
                DateTime ausfuehrDatum = DateTime.Now;
                // Every argument, including the first, is lowercased and checked. "-pd:" followed
                // by a date sets the execution date, an existing .sepam file replaces the document
                // path, and an existing .csv, .xlsx or .xls file becomes the table to import.
                // Later matches win, existing files with other extensions are ignored, and any
                // other text throws.
                if (args.Length > 1)
                {
                    FileInfo info;
                    String ext;
                    foreach (string a in args)
                    {
                        string aa = a.Trim().ToLower();
                        bool ok = false;
                        // The length test keeps Substring from throwing on arguments shorter than
                        // four characters.
                        if (aa.Length > 3 && aa.Substring(0, 4) == "-pd:")
                        {
                            // DateTime.Parse uses the current culture. A text it cannot read
                            // throws out of the constructor, so the program does not start.
                            ausfuehrDatum = DateTime.Parse(aa.Substring(4));
                            ok = true;
                        }
                        if (!ok)
                        {
                            // Arguments are lowercased before use, so the paths used for loading
                            // and for the output files are lowercase too.
                            info = new FileInfo(aa);
                            if (info.Exists)
                            {
                                ext = info.Extension;
                                if (ext == ".sepam")
                                {
                                    SEPAPath = aa;
                                }
                                else if (ext == ".csv" || ext == ".xlsx" || ext == ".xls")
                                {
                                    CSVImportPath = aa;
                                }
                            }
                            else
                                throw new Exception("CLI: Ungültige Pfadangabe: " + aa);
                        }
                    }
                }
                // Without a table, or when the license forbids batch mode, the document is only
                // opened and shown on the client page. run stays true, so Main shows the window.
                if (CSVImportPath == "" ||
                    !SEPASettings.getLicense().AllowBatchMode
                    )
                {
                    if (this.openDocument(SEPAPath))
                    {
                        wb.Navigate(new Uri(SEPAmacher.basePath + @"auftraggeber.html"));
                    }
                    return;
                }
                // Batch execute
                this.run = false;
                // The log is placed next to the table with the same name and an .html extension,
                // for example C:\data\list.csv gives C:\data\list.html. FileMode.Create overwrites
                // an existing log.
                string logPath = System.IO.Path.ChangeExtension(CSVImportPath, @"html");
                FileStream wfs = new FileStream(logPath, FileMode.Create);
                TextWriter log = new StreamWriter(wfs);
                log.WriteLine("<html><head><style>");
                log.WriteLine("html { font-family: Trebuchet MS,Arial,sans-serif;}");
                log.WriteLine("h1 { font-size:14pt; margin-bottom:0.2em; margin-top:1em;}");
                log.WriteLine(".log p { margin:0.2em; }");
                log.WriteLine("td, th { border: 1px solid rgb(50,50,50); text-align:left; padding: 0.1em 0.5em; }");
                log.WriteLine("td:first-child, th:first-child { text-align:right; }");
                log.WriteLine("th { background-color: rgb(100,100,100); color:rgb(220,220,220); }");
                log.WriteLine("tr:nth-child(odd)  { background-color: rgb(220,220,220); }");
                log.WriteLine("tr:nth-child(even) { background-color: rgb(250,250,250); }");
                log.WriteLine("table { border-collapse: collapse; }");
                log.WriteLine("table.sepa-head { border: 1px solid rgb(50,50,50); }");
                log.WriteLine("table.sepa-head td { border:none }");
                log.WriteLine("table.sepa-records td {}");
                log.WriteLine(".accordion { margin-left:1em; }");
                log.WriteLine(".log { font-family:Courier; display:block}");
                log.WriteLine("</style></head><body>");
                log.WriteLine("<h1>Batch-Verarbeitung</h1><div class='accordion log'>");

                // Each failing step writes a paragraph starting with ABBRUCH and throws. The catch
                // below shows the message, and the finally block always closes the HTML and the
                // file.
                try
                {

                    log.WriteLine(
                        "<p>Lade Verfahren: " + SEPAPath + "</p>"
                        );

                    if (!this.openDocument(SEPAPath))
                    {
                        log.WriteLine(
                            "<p>ABBRUCH - Verfahren konnte nicht geladen werden!</p>"
                            );
                        throw new Exception("CLI: Verfahren konnte nicht geöffnet werden " + SEPAPath);
                    }

                    log.WriteLine(
                        "<p>Importiere CSV-Datei: " + CSVImportPath + "</p>"
                        );
                    try {
                        // Passing true replaces any rows already in the document with the table's
                        // rows.
                        doc.importSource(excelImporter, CSVImportPath, true);
                    } catch (Exception e) {
                        log.WriteLine(
                            "<p>ABBRUCH - CSV konnte nicht importiert werden! ("+e.Message+")</p>"
                            );
                        throw new Exception("CLI: CSV konnte nicht importiert werden " + CSVImportPath);
                    }

                    // The payment file gets the table's base name with an .xml extension, in the
                    // table's folder.
                    string SEPAFilePath = System.IO.Path.ChangeExtension(CSVImportPath, @"xml");

                    // Both values are set on the document before createSEPARecord so the file uses
                    // the command-line date, or the current time when no date was given.
                    doc.ausfuehrDatum = ausfuehrDatum;
                    doc.lastXMLDest = System.IO.Path.GetDirectoryName(CSVImportPath);

                    log.WriteLine(
                        "<p>Schreibe SEPA-Datei " + SEPAFilePath + " mit Ausführungsdatum " + doc.ausfuehrDatum.ToShortDateString() + "</p>"
                        );
                    // A false result means no file was written. The early return still runs the
                    // finally block, which closes the body and the file.
                    if (!doc.createSEPARecord(SEPAFilePath))
                    {
                        log.WriteLine(
                            "<p>ABBRUCH - SEPA Datei konnte nicht gespeichert werden - keine Datensätze zu speichern!</p>"
                            );
                        log.WriteLine(@"</div>");
                        return;
                    }
                    else
                    {
                        log.WriteLine(
                            "<p>SEPA Datei wurde erfolgreich gespeichert</p>"
                            );
                        // LOG
                        log.WriteLine(@"</div>");
                        // The log table is written from the last entry of SEPAFileList, together
                        // with that entry's collective order.
                        SammelAuftrag sa = doc.SEPAFileList.Last().sammelAuftrag;
                        sa.writeLogFile(log, doc.SEPAFileList.Last());
                    }
                } catch (Exception e) {
                    // Any batch error ends up only as a message box. The partial log written so
                    // far is still closed in the finally block.
                    MessageBox.Show(e.Message, "Batchbearbeitung fehlgeschlagen");
                } finally
                {
                    log.WriteLine(@"</body></html>");
                    log.Close();
                }
            }
        }
        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			// Disposes the designer's component container only on an explicit Dispose call, not
			// when called from a finalizer.
			if( disposing )
			{
                if (components != null) 
                    components.Dispose();
			}
			base.Dispose( disposing );
		}

	    #region Von Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SEPAmacher));
			this.openFileDialogBrowseTable = new System.Windows.Forms.OpenFileDialog();
			this.wb = new SEPAWebBrowser();
			this.openFileDialogVerfahren = new System.Windows.Forms.OpenFileDialog();
			this.openFileDialogDTAUSVerfahren = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialogVerfahren = new System.Windows.Forms.SaveFileDialog();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.saveFileDialogCSV = new System.Windows.Forms.SaveFileDialog();
			this.saveFileDialogSEPAOnly = new System.Windows.Forms.SaveFileDialog();
			this.SuspendLayout();
			// 
			// openFileDialogBrowseTable
			// 
			this.openFileDialogBrowseTable.Filter = "csv Dateien|*.csv|Alle Dateien|*.*";
			// 
			// wb
			// 
			this.wb.allowScreenUpdate = true;
			this.wb.AllowWebBrowserDrop = false;
			this.wb.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.wb.IsWebBrowserContextMenuEnabled = false;
			this.wb.Location = new System.Drawing.Point(0, 0);
			this.wb.Name = "wb";
			this.wb.Size = new System.Drawing.Size(1217, 540);
			this.wb.TabIndex = 13;
			this.wb.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.wb_DocumentCompleted);
			this.wb.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.wb_Navigated);
			this.wb.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.wb_Navigating);
			this.wb.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.wb_PreviewKeyDown);
			// 
			// openFileDialogVerfahren
			// 
			this.openFileDialogVerfahren.Filter = "sepam Dateien|*.sepam|dtam Dateien|*.dtam|Alle Dateien|*.*";
			// 
			// openFileDialogDTAUSVerfahren
			// 
			this.openFileDialogDTAUSVerfahren.Filter = "dtam Dateien|*.dtam";
			// 
			// saveFileDialogVerfahren
			// 
			this.saveFileDialogVerfahren.DefaultExt = "sepam";
			this.saveFileDialogVerfahren.Filter = "sepam Dateien|*.sepam|Alle Dateien|*.*";
			// 
			// statusStrip1
			// 
			this.statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.statusStrip1.Location = new System.Drawing.Point(0, 544);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(1211, 22);
			this.statusStrip1.TabIndex = 14;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// saveFileDialogCSV
			// 
			this.saveFileDialogCSV.DefaultExt = "csv";
			this.saveFileDialogCSV.Filter = "csv-Dateien|*.csv|Alle Dateien|*.*";
			// 
			// saveFileDialogSEPAOnly
			// 
			this.saveFileDialogSEPAOnly.Filter = "sepam Dateien|*.sepam";
			// 
			// SEPAmacher
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ClientSize = new System.Drawing.Size(1211, 566);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.wb);
			this.DoubleBuffered = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(1229, 554);
			this.Name = "SEPAmacher";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "SEPAmacher";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SEPAmacher_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

        }
		#endregion

		/// <summary>
		/// Der Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		static void Main(String[] args)
		{
            // Refuses to start unless the first argument equals the starter's marker text. The
            // marker is then removed, so the constructor sees only the user's arguments.
            if (args.Length == 0 || args[0].Length == 0 || args[0] != "::SEPAmacherStarter::") {
                Application.Exit();
                return;
            }
            args = args.Skip(1).ToArray();
            SEPAmacher launch;
            launch = new SEPAmacher(args);
            // After a batch run the window is never created on screen.
            if (launch.run) {
                Application.Run(launch);
            }
            else {
                Application.Exit();
            }
        }

		/// <summary>
		/// Writes the execution date into the AUSFUEHRDATUM field as dd.MM.yyyy and colors the DIV
		/// next to it. Dates more than 14 days ahead warn. Dates earlier than three days from today
		/// warn unless the document is an effective fast transaction. Dates before tomorrow always
		/// warn. For example, today plus two days warns in normal mode and is accepted in fast
		/// mode.
		/// </summary>
		private void updateAusfuehrDatum() {
			HtmlElement ausf = this.wb.Document.GetElementById("AUSFUEHRDATUM");
			if (ausf != null) {
				ausf.SetAttribute("value", this.doc.ausfuehrDatum.Day.ToString("00") + "." + this.doc.ausfuehrDatum.Month.ToString("00") + "." + this.doc.ausfuehrDatum.Year.ToString());
			}
			// The first DIV inside the field's parent element is the status marker whose class and
			// tooltip attribute show the result.
			HtmlElement inner = ausf.Parent.GetElementsByTagName("DIV")[0];
			DateTime vierzehn = DateTime.Today.AddDays(14);
			DateTime drei = DateTime.Today.AddDays(3);
			DateTime einTag = DateTime.Today.AddDays(1);
			if (this.doc.ausfuehrDatum.CompareTo(vierzehn) > 0) {
				inner.SetAttribute("className", "inputwarning");
				ausf.Parent.SetAttribute("SEPA_TITLE", "Ausführungsdatum liegt mehr als 2 Wochen in der Zukunft");
			} else if (!this.doc.isEffectiveFastTransaction() && this.doc.ausfuehrDatum.CompareTo(drei) < 0) {
				inner.SetAttribute("className", "inputwarning");
				ausf.Parent.SetAttribute("SEPA_TITLE", "Ausführungsdatum ist bereits in weniger als 3 Tagen");
			} else if (this.doc.ausfuehrDatum.CompareTo(einTag) < 0) {
				inner.SetAttribute("className", "inputwarning");
				ausf.Parent.SetAttribute("SEPA_TITLE", "Ausführungsdatum ist bereits in weniger als einem Tag");
			} else {
				inner.SetAttribute("className", "inputok");		
			}
		}

		/// <summary>
		/// Called by the page when the date field changes. Text that cannot be parsed is ignored,
		/// and the refresh that follows writes the stored date back into the field.
		/// </summary>
		public void onAusfuehrDatumChanged() {
			HtmlElement ausf = this.wb.Document.GetElementById("AUSFUEHRDATUM");
			String value = ausf.GetAttribute("value");
			try {
				DateTime date = DateTime.Parse(value);
				this.doc.ausfuehrDatum = date;
			} catch {}
			updateAusfuehrDatum();
            doc.saveSmart();
		}

		/// <summary>
		/// Hands window.external to a different bridge object. After this, page calls no longer
		/// reach this form until ObjectForScripting is set again.
		/// </summary>
		public void activateSEPAssistent() {
			this.wb.ObjectForScripting = new SEPAssistent.SEPAssistentBridge();
			wb.Navigate(new Uri(SEPAmacher.basePath + @"../SEPAssistent/SEPAssistent.html"));
		}

		private void ausfuehrDatumChanged(object sender, EventArgs e) {
			this.onAusfuehrDatumChanged();
		}

		/// <summary>
		/// The date check runs again after the file version changes, and the document is saved.
		/// </summary>
		public void SEPAFileVersionChanged(Object value) {
			this.doc.SEPAFileVersion = (String) value;
			this.updateAusfuehrDatum();
            doc.saveSmart();
		}

		public void BatchBookingChanged(Object value) {
			this.doc.BatchBooking = (String) value;
            doc.saveSmart();
		}

		/// <summary>
		/// The page offers "instrprty" as a pseudo mode, stored as normal mode with HIGH
		/// instruction priority. Any other value is stored as the mode with NORM priority.
		/// updateSpeichernPage turns this back into "instrprty" for the page.
		/// </summary>
		public void TransactionModeChanged(Object value) {
			if ((String)value == "instrprty") {
				this.doc.TransactionMode = "normal";
				this.doc.InstructionPriority = "HIGH";
			} else {
				this.doc.TransactionMode = (String)value;
				this.doc.InstructionPriority = "NORM";
			}
			this.updateAusfuehrDatum();
            doc.saveSmart();
		}

        public void CtgyPurpChanged(Object value)
        {
            this.doc.CategoryPurpose = (String)value;
            doc.saveSmart();
        }

        /// <summary>
        /// Maps the page's text onto the direct debit sequence type. Any text not listed becomes
        /// Unbekannt.
        /// </summary>
        public void ausfuehrArtChanged(Object value) {
			String AusfArt = (String) value;
			switch (AusfArt) {
				case "Erstlastschrift":
					this.doc.ausfuehrArt = ELastSchriftType.Erstlastschrift;
					break;
				case "Folgelastschrift":
					this.doc.ausfuehrArt = ELastSchriftType.Folgelastschrift;
					break;
				case "Einmallastschrift":
					this.doc.ausfuehrArt = ELastSchriftType.Einmallastschrift;
					break;
				case "Letztlastschrift":
					this.doc.ausfuehrArt = ELastSchriftType.Letztlastschrift;
					break;
				case "Automatik":
					this.doc.ausfuehrArt = ELastSchriftType.Automatik;
					break;
				default:
					this.doc.ausfuehrArt = ELastSchriftType.Unbekannt;
					break;
			}
            doc.saveSmart();
		}

		/// <summary>
		/// Reads all four client fields at once and saves and re-renders only when at least one
		/// stored value changes.
		/// </summary>
		public void auftraggeberChanged() {
            bool changed = false;
            HtmlElement auftrag = this.wb.Document.GetElementById("Name");
			// The comparison uses the untrimmed text, so added spaces also count as a change, and
			// the stored value is then trimmed.
			if (this.doc.Name != auftrag.GetAttribute("value")) {
				this.doc.Name = auftrag.GetAttribute("value").Trim();
                changed = true;
            }
			auftrag = this.wb.Document.GetElementById("CreditorID");
			if (this.doc.CreditorID != auftrag.GetAttribute("value"))
			{
				this.doc.CreditorID = auftrag.GetAttribute("value").Trim();
                changed = true;
            }
            auftrag = this.wb.Document.GetElementById("IBAN");
			String iban = IBAN2007Identifier.Validate(auftrag.GetAttribute("value"));
			if (this.doc.IBAN != iban)
			{
				this.doc.IBAN = iban;
                changed = true;
            }
            auftrag = this.wb.Document.GetElementById("BIC");
			String original = auftrag.GetAttribute("value");
			String bic = BICIdentifier.Validate(original.Trim());
			// The second test also rewrites a field whose typed form differs from the normalized
			// BIC, even when the stored BIC is the same.
			if (this.doc.BIC != bic || original != bic)
			{
				this.doc.BIC = bic;
                changed = true;
            }
            if (changed)
            {
                doc.saveSmart();
                updateAuftraggeberPage();
            }
        }

		/// <summary>
		/// Change handler for the name field alone, attached by updateAuftraggeberPage. It saves
		/// and re-renders only on a real change.
		/// </summary>
		private void auftragNameChanged(object sender, EventArgs e) {
			HtmlElement auftrag = this.wb.Document.GetElementById("Name");
			if (this.doc.Name != auftrag.GetAttribute("value")) {
				this.doc.Name = auftrag.GetAttribute("value").Trim();
                doc.saveSmart();
                updateAuftraggeberPage();
            }
		}

		private void auftragCreditorIDChanged(object sender, EventArgs e) {
			HtmlElement auftrag = this.wb.Document.GetElementById("CreditorID");
			if (this.doc.CreditorID != auftrag.GetAttribute("value"))
			{
				this.doc.CreditorID = auftrag.GetAttribute("value").Trim();
                doc.saveSmart();
                updateAuftraggeberPage();
            }
		}

		/// <summary>
		/// If the typed IBAN is not valid but the stored BIC is, the input is treated as an account
		/// number and an IBAN is built from a bank code. That code is the unique code found for the
		/// BIC, otherwise the one remembered when a BIC was converted from a code. If conversion
		/// yields an empty string, the normalized input is kept.
		/// </summary>
		private void auftragIBANChanged(object sender, EventArgs e) {
			HtmlElement auftrag = this.wb.Document.GetElementById("IBAN");
			String iban = IBAN2007Identifier.Validate(auftrag.GetAttribute("value"));
			IBAN2007Identifier ib = new IBAN2007Identifier(iban);
			if (!ib.isValid() && doc.isValidBIC()) {
				BLZChecker.BLZData data =  BLZChecker.GetUniqueByBIC(doc.BIC);
				String converionBlz = "";
				if (data != null)
				{
					converionBlz = data.BLZ;
				} else {
					converionBlz = doc.BICConversionBLZ;
				}
				if (converionBlz.Length > 0) {
					iban = Mitgliedsdaten.ConvertBLZKTO2IBAN(converionBlz, iban);
					if (iban.Length == 0) {
						iban = IBAN2007Identifier.Validate(auftrag.GetAttribute("value"));
					}
				}
			}
			if (this.doc.IBAN != iban) {
				this.doc.IBAN = iban;
				doc.saveSmart();
            }
			// The page is always re-rendered so the field shows the stored IBAN in its display
			// form, even if nothing changed.
			updateAuftraggeberPage();
		}

		/// <summary>
		/// Normalizes the typed BIC. A BIC not in the bank table is retried with "XXX" appended
		/// when it has 8 characters, turning an 8-character BIC into the 11-character form.
		/// Otherwise the input is tried as a German bank code.
		/// </summary>
		private void auftragBICChanged(object sender, EventArgs e) {
			HtmlElement auftrag = this.wb.Document.GetElementById("BIC");
			String originalBIC = auftrag.GetAttribute("value");
			String bic = BICIdentifier.Validate(originalBIC.Trim());
			String conversionBLZ = "";
			if (!BLZChecker.ExistsBIC(bic))
			{
				if (bic.Length == 8 &&
					BLZChecker.ExistsBIC(bic+"XXX"))
				{
					bic = bic + "XXX";
				}
				else
				{
					// When the input is a known bank code, that code is remembered as the
					// conversion code and replaced by its BIC. With several banks under one code,
					// the leading bank is used, or else the first entry, and the user is warned to
					// check the result.
					BLZChecker.BLZDataContainer data =  BLZChecker.GetByBLZSafe(bic);
					if (data != null)
					{
						conversionBLZ = bic;
						if (data.count == 1)
						{
							bic = data.first().BIC;
						}
						else
						{
							BLZChecker.BLZData d = data.GetFirstFuehrend();
							if (d == null)
							{
								d = data.first();
							}
							bic = d.BIC;
							showMessageBox("Zur angegebenen BLZ existiert keine eindeutige BIC. Bitte überprüfen Sie die Umwandlung!");

						}

					}
				}
			}
			// Saves only when the BIC value changed. When only the field's text differs from the
			// stored BIC, the page is still re-rendered so the field shows the normalized value.
			if (this.doc.BIC != bic)
			{
				this.doc.BICConversionBLZ = conversionBLZ;
				this.doc.BIC = bic;
                doc.saveSmart();
                updateAuftraggeberPage();
			} else {
				if (originalBIC != bic) {
					updateAuftraggeberPage();
				}
			}
		}

		/// <summary>
		/// Opens the page's own dialog with the given HTML, an optional position hint and a null
		/// third argument.
		/// </summary>
		public void showMessageBox(string innerHtml, string position = "") {
			wb.Document.InvokeScript("showDialog", new object[] { innerHtml, position, null });
		}

		/// <summary>
		/// Transfers that are business transactions are forced to normal mode. A transfer document
		/// still set to the "RB 6.0" file version is reset to the default version.
		/// </summary>
		public void onTransactionTypeChanged(Object name) {
			this.doc.TransactionType = (String) name;
			if (this.doc.isUeberweisungsMode() && this.doc.isBusinessTransaction()) {
				this.doc.TransactionMode = "normal";
			}
			if (this.doc.isUeberweisungsMode() && this.doc.SEPAFileVersion == "RB 6.0") {
				this.doc.setDefaultFileVersion();
			}
            doc.saveSmart();
		}

		public void onUseGermanBankAccounts(Object useOnlyGerman) {
			this.doc.useOnlyGermanBankRecords = (bool) useOnlyGerman;
            doc.saveSmart();
            updateAuftraggeberPage();
		}

		public void onCheckUniqueMandat(Object checkUniqueMandat)
		{
			this.doc.checkUniqueMandat = (bool) checkUniqueMandat;
            doc.saveSmart();
            updateAuftraggeberPage();
        }

        /// <summary>
        /// The page reports "ignore wrong records", which is stored inverted as importAllRecords.
        /// </summary>
        public void onIgnoreWrongRecordChanged(Object ignorewrong) {
            this.doc.importAllRecords = !(bool)ignorewrong;
            doc.saveSmart();
        }

		/// <summary>
		/// Lets the user pick a table file and imports it into the document, replacing or appending
		/// rows as replaceContent says.
		/// </summary>
		private void browseSourceTable(bool replaceContent) {
			// Last Path
			String path = "";
			// Path.GetDirectoryName can throw on a malformed stored path, and then the dialog
			// simply opens without a start folder.
			try 
			{
				path = Path.GetDirectoryName(doc.lastCSVSource) ?? "";
			}
			catch(Exception) 
			{
			}
			if (path.Length > 0) {
				this.openFileDialogBrowseTable.InitialDirectory = path;
			}
			// Excel files are offered only when the Excel importer reports that it is available.
			if (excelImporter.available)
			{
				this.openFileDialogBrowseTable.Filter = "Daten Dateien (Excel oder csv)|*.xls;*.xlsx;*.csv|Alle Dateien|*.*";
			} else {
				this.openFileDialogBrowseTable.Filter = "csv Dateien|*.csv|Alle Dateien|*.*";
			}
			if (this.openFileDialogBrowseTable.ShowDialog() == DialogResult.OK) {
				// Staus-Zeig it busy
				Application.UseWaitCursor = true;
				try {
					// Import errors are shown to the user and the table page is refreshed either
					// way, so it always shows what the document currently holds.
					this.doc.importSource(excelImporter, this.openFileDialogBrowseTable.FileName, replaceContent);
				} catch (System.Exception e) {
					MessageBox.Show(e.Message, "Laden der Quelltabelle fehlgeschlagen");   
				}
				updateTabelleeinlesenPage();
				Application.UseWaitCursor = false;
			}
		}

		/// <summary>
		/// The page passes the entry's index as text; int.Parse throws if it is not a number.
		/// </summary>
		public void removeDefaultApplicant(Object index) {
			SEPASettings.removeDefaultValue(int.Parse((String)index));
		}

		/// <summary>
		/// A value for a string in JSON: backslashes and double quotes escaped.
		/// </summary>
		private static String jsonText(String value) {
			// A null value gives an empty string; for example a"b becomes a\"b.
			return (value ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		/// <summary>
		/// Returns the stored default clients matching the hint as JSON array text for the page.
		/// The separator is empty before the first element, so no matches give "[]".
		/// </summary>
		public String getDefaultApplicantList(Object hint) {
			System.Collections.Generic.List<DefaultValue> defaultValues = SEPAmacher.SEPASettings.getDefaultValueByApplicantHint((String)hint);
			String s = "[";
			String f = "";
			foreach (DefaultValue v in defaultValues) {
				s += f + "{ \"index\": \"" + v.index + "\", \"applicant\": \"" + jsonText(v.Applicant) + "\", \"bic\": \"" + jsonText(v.BIC) + "\", \"iban\": \"" + jsonText(v.IBAN) + "\", \"creditorID\": \"" + jsonText(v.CreditorID) + "\"}";
				f = ", ";
			}
			s += "]";
			return s;
		}

		/// <summary>
		/// Records the current document in the recent-files list of the settings and redraws that
		/// list if the start page is showing.
		/// </summary>
		private void updateRecent() {
            SEPASettings.update(this.doc);
            updateStartPage();
        }

		/// <summary>
		/// Shows a dialog with one link per backup of the document with this id. Each entry is put
		/// in front of the ones already built, so the list comes out in the reverse of the backup
		/// manager's order. A click calls loadBackup with the id and the backup's file name.
		/// </summary>
		public void showBackups(Object id) {
            string idStr = (String)id;
            String backups = "";
            BackupManager backupManager = new BackupManager(idStr);
            foreach ( DateTime d in backupManager.backups) {
                backups = "<p style='text-align:center'><a class='action' onclick='window.external.loadBackup(\"" + idStr + "\",\"" + backupManager.DT2FileName(d) + "\");'>" + d.ToString("dddd - dd.MM.yyyy - HH:mm:ss U\\hr") + "</a></p>" + backups;
            }
            if (backups.Length > 0)
            {
                showMessageBox("<div class='backup-filelist'><div>Sie wollen eine alte Dateiversion wiederherstellen?</div><div style='border-bottom:1px solid grey; padding-bottom:5px; margin-bottom:10px;'>Bitte klicken Sie dazu auf die gewünschte Version:</div><div style='overflow:auto;'>" + backups + "</div></div>", "right");
            }
            else
            {
                showMessageBox("<div class='backup-filelist'><div>SEPAmacher fertigt automatische Sicherheitskopien eines Verfahrens an</div><div>Sobald Sicherheitskopien zur Verfügung stehen, können Sie sie hier abrufen</div>");
            }
        }

        /// <summary>
        /// Replaces a document's file with one of its backups and opens it.
        /// </summary>
        public void loadBackup(Object id, Object filename)
        {
            string idStr = (String)id;
            string FileName = (String)filename;
            BackupManager backupManager = new BackupManager(idStr);
            string destPath = SEPAmacher.SEPASettings.getRecentFileDocPathByID(idStr);
            // Pending edits are saved first, because the restore overwrites the file at destPath.
            doc.saveIfDirty(false);
            backupManager.restoreBackup(destPath, FileName);
            // A fresh empty document stands in before opening, so the saveIfDirty inside
            // openDocument cannot write the old contents over the file just restored.
            this.doc = new SEPAmacherMainDocument(true);
            if (this.openDocument(destPath))
            {
                wb.Navigate(new Uri(SEPAmacher.basePath + @"auftraggeber.html"));
            }
        }

        /// <summary>
        /// Rebuilds the recent-files list, but only while the loaded page has the title Start. That
        /// page must contain OPENRECENT, or an exception is thrown.
        /// </summary>
        private void updateStartPage() {
			if (wb.Document == null) {
				return;
			}
			if (wb.Document.Title != "Start") {
				return;
			}
			HtmlElement recent = this.wb.Document.GetElementById("OPENRECENT");
			if (recent == null) {
				throw new Exception("Could not find application link OPENRECENT");
			}
			String inner = "";
			foreach (RecentFileData data in SEPAmacher.SEPASettings.recFiles ) {
				string path = data.path;
				// Each entry has a date link that opens the backup list, a file link whose href is
				// "?" plus the path, which wb_Navigating turns into opening the file, and a delete
				// icon span.
				inner +=  "<p><a class='backupdate' style='cursor:pointer;' onclick='window.external.showBackups(\"" + data.id + "\");'>" + data.lastUsed + "</a>: <a class='recentfile' href='?" + path + "'>" + path + "</a> <span class='icon delete' style='display:inline-block; cursor:pointer;' title='Aus Liste entfernen und Sicherheitskopien löschen'></span></p>";
			}
			try {
				recent.InnerHtml = inner;
			} catch (System.Exception) {
			}

            // Click handlers go on the new spans after InnerHtml is set, because setting InnerHtml
            // creates new elements with no handlers.
            HtmlElementCollection cols = recent.GetElementsByTagName("span");
            foreach (HtmlElement c in cols) 
            {
                c.Click += new HtmlElementEventHandler(onRemoveRecentFile);
            }
		}

        /// <summary>
        /// Shared setup for every loaded page: it writes the footer, runs the page's load script,
        /// and redirects the navigation links.
        /// </summary>
        private void updatePage()
        {
            HtmlElement elem = this.wb.Document.GetElementById("FOOTER");
            if (elem != null)
            {
                elem.InnerHtml = "<table width='100%'> " +
                    "<tr> " +
                    "<td>SEPAmacher " + Application.ProductVersion.ToString() + " <span id='RENDERENGINE'>(" + wb.Version + ")</span> by <a href='mailto:support@musterfirma.example'>E. Mustermann</a>, <a href='https://www.musterfirma.example' target='_blank'>Musterfirma.example</a></td>" +
                    "<td align='right'> Letzte Änderung: " + letzteAenderung + "</td>" +
                    "</tr>" +
                    "</table>";
            }
            initPageOnLoad();
            bool opened = this.doc.docPath != null && this.doc.docPath != "";
            bool eula = SEPAmacher.SEPASettings.EULA;
			// Until the terms are accepted, the four work-step links lead to the terms page. With
			// the terms accepted but no document open, the three steps that need a document lead
			// to a hint page instead.
			if (!eula) {
				elem = this.wb.Document.GetElementById("navVerfahren");
				if (elem != null)
				{
					elem.SetAttribute("href", "nutzungsbedingungen.html");
				}
				elem = this.wb.Document.GetElementById("navAuftraggeber");
				if (elem != null)
				{
					elem.SetAttribute("href", "nutzungsbedingungen.html");
				}
				elem = this.wb.Document.GetElementById("navTabelle");
				if (elem != null)
				{
					elem.SetAttribute("href", "nutzungsbedingungen.html");
				}
				elem = this.wb.Document.GetElementById("navSpeichern");
				if (elem != null)
				{
					elem.SetAttribute("href", "nutzungsbedingungen.html");
				}
			} else if (!opened) {
				elem = this.wb.Document.GetElementById("navAuftraggeber");
				if (elem != null)
				{
					elem.SetAttribute("href", "hinweisverfahren.html");
				}
				elem = this.wb.Document.GetElementById("navTabelle");
				if (elem != null)
				{
					elem.SetAttribute("href", "hinweisverfahren.html");
				}
				elem = this.wb.Document.GetElementById("navSpeichern");
				if (elem != null)
				{
					elem.SetAttribute("href", "hinweisverfahren.html");
				}
			}
        }

        /// <summary>
        /// A value for a string between apostrophes in a script: backslashes and apostrophes escaped.
        /// </summary>
        private static String scriptText(String value)
        {
            // For example it's becomes it\'s, so the text cannot end the script's quoted string
            // early.
            return (value ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Puts license, server and user data into the page's info object with one evaluated
        /// script, then calls initInfo.
        /// </summary>
        private void updateInfoPage()
        {
            // Escaped double quotes in the stored login response become &quot; before the response
            // is parsed by JSON.parse in the script. This assignment changes the stored setting
            // itself.
            SEPASettings.ServerLoginResponse = SEPASettings.ServerLoginResponse.Replace("\\\"","&quot;");
            wb.Document.InvokeScript("eval", new object[] {
                    "info.InstalledVersion='" + scriptText(SEPAmacher.SEPASettings.InstalledVersion) + "';info.License='" + scriptText(SEPAmacher.SEPASettings.getLicense().getFamiliarName()) + "';info.LicenseShortName='" + scriptText(SEPAmacher.SEPASettings.getLicense().getShortName()) + "';info.LicensedBIC='" + scriptText(SEPAmacher.SEPASettings.getLicense().LicensedBIC) + "';info.LicenseDescription='" + scriptText(SEPAmacher.SEPASettings.getLicense().getLicenseDescription()) + "';info.Connected=" + (SEPAmacher.SEPASettings.ProcessedServerInfo ? "true" : "false") + ";info.ServerVersion='" + scriptText(SEPAmacher.SEPASettings.serverVersion) + "';" +
                    "info.Title='" + scriptText(SEPAmacher.SEPASettings.Title) + "';info.FirstName='" + scriptText(SEPAmacher.SEPASettings.FirstName) + "';info.LastName='" + scriptText(SEPAmacher.SEPASettings.LastName) + "';info.Institution='" + scriptText(SEPAmacher.SEPASettings.Institution) + "';info.AssociatedBIC='" + scriptText(SEPAmacher.SEPASettings.AssociatedBIC) + "';info.Email='" + scriptText(SEPAmacher.SEPASettings.Email) + "';info.Street='" + scriptText(SEPAmacher.SEPASettings.Street) + "';info.PLZ='" + scriptText(SEPAmacher.SEPASettings.PLZ) + "';info.City='" + scriptText(SEPAmacher.SEPASettings.City) + "';info.LoggedIn=" + (SEPAmacher.SEPASettings.LoggedIn ? "true" : "false") + "; " +
                    (SEPAmacher.SEPASettings.ServerLoginResponse.Length > 0 ? "var __srvresponse = JSON.parse('" + scriptText(SEPAmacher.SEPASettings.ServerLoginResponse) + "');" +
                    "info.Licenses = __srvresponse.Licenses;" +
                    "info.RequestedLicenses = __srvresponse.RequestedLicenses;" : "")+
                    "info.InstitutionValidated=" + (SEPAmacher.SEPASettings.InstitutionValidated ? "true" : "false") + ";" 
                }
                );
			wb.Document.InvokeScript("initInfo");
        }

        /// <summary>
        /// Fills the download page's info object and passes the server news text to initPage.
        /// </summary>
        private void updateDownloadPage()
        {
            wb.Document.InvokeScript("eval", new object[]{
                "info.InstalledVersion='" + scriptText(SEPAmacher.SEPASettings.InstalledVersion) + "';info.License='" + scriptText(SEPAmacher.SEPASettings.getLicense().getFamiliarName()) + "';info.Connected=" + (SEPAmacher.SEPASettings.ProcessedServerInfo ? "true" : "false") + ";info.ServerVersion='" + scriptText(SEPAmacher.SEPASettings.serverVersion) + "';"
                });
            wb.Document.InvokeScript("initPage", new object[] { SEPAmacher.SEPASettings.serverNews });
        }


        /// <summary>
        /// Once the terms are accepted, the help page hides the terms text and shows a note that
        /// they were accepted.
        /// </summary>
        private void updateHilfePage()
        {
            if (SEPAmacher.SEPASettings.EULA)
            {
                HtmlElement elem = this.wb.Document.GetElementById("NUTZUNGSBEDINGUNGEN");
                if (elem != null) {
                    elem.InnerHtml = "";
                }
                elem = this.wb.Document.GetElementById("NUTZUNGSBEDINGUNGEN_VERWEIS");
                if (elem != null) {
                    elem.InnerHtml = "Die Nutzungsbedingungen wurden akzeptiert und die Speicherung von Lizenzdaten wurde eingewilligt!";
                }
            }
        }

		/// <summary>
		/// Fills the client page's name, IBAN, BIC and creditor ID fields from the document and
		/// marks each as valid or not. Each field's onchange handler is detached and then attached
		/// again, because this method runs after every edit as well as on load. It ends by passing
		/// license and document flags to initAuftraggeber.
		/// </summary>
		private void updateAuftraggeberPage() {
            HtmlElement auftrag = this.wb.Document.GetElementById("Name");
            auftrag.DetachEventHandler("onchange", new EventHandler(auftragNameChanged));
            auftrag.AttachEventHandler("onchange", new EventHandler(auftragNameChanged));
            auftrag.SetAttribute("value", this.doc.Name);
            HtmlElement inner = auftrag.Parent.GetElementsByTagName("DIV")[0];
            if (this.doc.isValidName()) {
                auftrag.SetAttribute("className", "valid");
                inner.SetAttribute("className", "inputok");
            } else {
                auftrag.SetAttribute("className", "invalid");
                inner.SetAttribute("className", "inputerror");
                auftrag.Parent.SetAttribute("SEPA_TITLE", "Ungültiger Name");
            }
            // A license limited to one bank overwrites the document's BIC with the licensed BIC on
            // every render.
            if (!SEPAmacher.SEPASettings.getLicense().AllowAnyCreditorBIC)
            {
                doc.BIC = SEPAmacher.SEPASettings.getLicense().LicensedBIC;
            }
			IBAN2007Identifier ib = new IBAN2007Identifier(this.doc.IBAN);
			// With the German-only option, BIC and IBAN must also be found in the German bank
			// table to count as valid.
			bool bicValid = this.doc.isValidBIC() && (!this.doc.useOnlyGermanBankRecords || BLZChecker.ExistsBIC(this.doc.BIC));
			bool ibanValid = this.doc.isValidIBAN() && (!this.doc.useOnlyGermanBankRecords || BLZChecker.ExistsBLZ(ib.BLZ));
			// displayfriendly IBAN
			auftrag = this.wb.Document.GetElementById("IBAN");
			auftrag.SetAttribute("value", IBAN2007Identifier.DisplayFriendlyIBAN(this.doc.IBAN));
			auftrag.DetachEventHandler("onchange", new EventHandler(auftragIBANChanged));
			auftrag.AttachEventHandler("onchange", new EventHandler(auftragIBANChanged));
			inner = auftrag.Parent.GetElementsByTagName("DIV")[0];
			// Valid IBANs get a tooltip naming the bank, or the country for foreign IBANs.
			if (ibanValid) {
				auftrag.SetAttribute("className", "valid");
				if (IBAN2007Identifier.isGerman(this.doc.IBAN)) {
					if (BLZChecker.ExistsBLZ(ib.BLZ)) {
						auftrag.SetAttribute("title", BLZChecker.GetByBLZ(ib.BLZ).KurzBez);
					} else {
						auftrag.SetAttribute("title", "Keine bekannte deutsche Bank");
					}
				} else {
					auftrag.SetAttribute("title", "Bank aus " + CountryInfo.SafeNameByIBAN(IBAN2007Identifier.getLaenderCode(this.doc.IBAN)));
				}
				inner.SetAttribute("className", "inputok");
			} else {
                auftrag.SetAttribute("className", "invalid");
				inner.SetAttribute("className", "inputerror");
				auftrag.SetAttribute("title", "");
                // A well-formed IBAN that is rejected only by the German-only rule shows its
                // country, or "unknown" when no country code can be read.
                if (doc.isValidIBAN())
                {
                    if (IBAN2007Identifier.getLaenderCode(doc.IBAN).Length > 0)
                    {
                        auftrag.Parent.SetAttribute("SEPA_TITLE", "Bank aus " + CountryInfo.SafeNameByIBAN(doc.IBAN));
                    }
                    else
                    {
                        auftrag.Parent.SetAttribute("SEPA_TITLE", "Unbekannte IBAN");
                    }
                }
                else
                {
                    // For a malformed IBAN under a one-bank license, the message depends on
                    // whether its bank code maps to a unique bank and whether that bank's BIC
                    // differs from the document's BIC.
                    BLZChecker.BLZData data = BLZChecker.GetUniqueByBLZ(ib.getBLZ());
                    if (!SEPAmacher.SEPASettings.getLicense().AllowAnyCreditorBIC)
                    {
                        if (data == null)
                        {
                            auftrag.Parent.SetAttribute("SEPA_TITLE", "Unbehandelte Ausnahme: Mehrfach BLZs bei Bankvolumenlizenz");
                        }
                        else if (doc.BIC != data.BIC)
                        {
                            auftrag.Parent.SetAttribute("SEPA_TITLE", "Ihre Lizenz erlaubt nur die Nutzung von Konten der lizenzierten Bank");
                        }
                        else
                        {
                            auftrag.Parent.SetAttribute("SEPA_TITLE", "Unbehandelte Ausnahme: BICs identisch bei Bankvolumenlizenz");
                        }
                    }
                    else
                    {
                        auftrag.Parent.SetAttribute("SEPA_TITLE", "Falsche IBAN Schreibweise");
                    }
                }
            }
			auftrag = this.wb.Document.GetElementById("BIC");
			auftrag.SetAttribute("value", this.doc.BIC);
			auftrag.DetachEventHandler("onchange", new EventHandler(auftragBICChanged));
			auftrag.AttachEventHandler("onchange", new EventHandler(auftragBICChanged));
			inner = auftrag.Parent.GetElementsByTagName("DIV")[0];
			// The BIC status mirrors the IBAN logic: bank name or country as tooltip when valid,
			// otherwise a country, unknown or spelling message.
			if (bicValid) {
				auftrag.SetAttribute("className", "valid");
				if (BICIdentifier.isGerman(this.doc.BIC)) {
					if (BLZChecker.ExistsBIC(this.doc.BIC)) {
						auftrag.SetAttribute("title", BLZChecker.GetByBIC(this.doc.BIC).KurzBez);
					} else {
						auftrag.SetAttribute("title", "Keine bekannte deutsche Bank");
					}
				} else {
					auftrag.SetAttribute("title", "Bank aus " + CountryInfo.SafeNameByBIC(this.doc.BIC));
				}
				inner.SetAttribute("className", "inputok");
			} else {
				auftrag.SetAttribute("className", "invalid");
				inner.SetAttribute("className", "inputerror");
				auftrag.SetAttribute("title", "");
				if (this.doc.isValidBIC()) {
					if (BICIdentifier.getLaenderCode(this.doc.BIC).Length > 0) {
						auftrag.Parent.SetAttribute("SEPA_TITLE", "Bank aus " + CountryInfo.SafeNameByBIC(this.doc.BIC));
					} else {
						auftrag.Parent.SetAttribute("SEPA_TITLE", "Unbekannte BIC");
					}
				} else {
					auftrag.Parent.SetAttribute("SEPA_TITLE", "Falsche BIC Schreibweise");
				}
			}
			auftrag = this.wb.Document.GetElementById("CreditorID");
			auftrag.SetAttribute("value", this.doc.CreditorID);
			auftrag.DetachEventHandler("onchange", new EventHandler(auftragCreditorIDChanged));
			auftrag.AttachEventHandler("onchange", new EventHandler(auftragCreditorIDChanged));
			inner = auftrag.Parent.GetElementsByTagName("DIV")[0];
			if (doc.isValidCreditorID()) {
				auftrag.SetAttribute("className", "valid");
				inner.SetAttribute("className", "inputok");
			} else {
				auftrag.SetAttribute("className", "invalid");
				inner.SetAttribute("className", "inputerror");
				auftrag.Parent.SetAttribute("SEPA_TITLE", "Ungültige Gläubiger ID");
			}
			this.wb.Document.InvokeScript("initAuftraggeber", new object[] { SEPAmacher.SEPASettings.getLicense().AllowUeberweisung, this.doc.TransactionType, this.doc.useOnlyGermanBankRecords, this.doc.checkUniqueMandat });
        }

		/// <summary>
		/// Passes the source name and import mode to the table page, then lets the table editor
		/// draw the document's rows into the container.
		/// </summary>
		private void updateTabelleeinlesenPage() {
			this.wb.Document.InvokeScript("init", new object[] { doc.getImportSourceName(), doc.importAllRecords? "all": "ignorewrong" });
			HtmlElement container = wb.Document.GetElementById("data-edit-table-container");
			dataTableEditor.displayTable(container, doc);
		}

        /// <summary>
        /// The sender is a delete icon span. Its parent paragraph holds the date link, the file
        /// link and the span, in that order, so child 1 is the file link and its text is the path
        /// to remove.
        /// </summary>
        private void onRemoveRecentFile(object sender, EventArgs e)
        {
            HtmlElement a = (HtmlElement)sender;
            string shortFileName = a.Parent.Children[1].InnerText;
            SEPASettings.remove(shortFileName);
            this.updateStartPage();
        }

		/// <summary>
		/// The table editor handles cell edits, fill-down and filtering coming from the page's
		/// script.
		/// </summary>
		public void onFillTableDownwards(int index, String name, String value) {
			this.dataTableEditor.onFillTableDownwards(index, name, value);
		}

		public void onRecordEdited(int index, String name, String value) {
			this.dataTableEditor.onRecordEdited(index, name, value);
		}

		public void onFilterChanged(String filter) {
			this.dataTableEditor.onFilterChanged(filter);
		}


		/// <summary>
		/// Appends one OPTION per entry, with the key as value and the text as label, and marks the
		/// option whose key equals selected.
		/// </summary>
		private void createSelector(HtmlElement parent, Dictionary<String, String> selectors, String selected) {
			foreach (KeyValuePair<String, String> entry in selectors) {
				HtmlElement child = wb.Document.CreateElement("OPTION");
				child.SetAttribute("value", entry.Key);
				if (entry.Key == selected) {
					child.SetAttribute("selected", "selected");
				}
				child.InnerText = entry.Value;
				parent.AppendChild(child);
			}
		}

		/// <summary>
		/// Prepares the save page: the table of files already written, the execution date check,
		/// license flags, and the document settings passed to the page's init.
		/// </summary>
		private void updateSpeichernPage() {
			HtmlElement table = wb.Document.GetElementById("SEPARECORDTABLE");
			if (table != null) {
				SEPAFileListTable impl = new SEPAFileListTable (this);
				impl.create(table);
			}
			HtmlElement sonstiges = wb.Document.GetElementById("AUSFUEHRDATUM");
			if (sonstiges != null) {
				// The stored date is moved up to the earliest allowed day: tomorrow for fast
				// transactions, otherwise three days from today. For example, a stored date of
				// yesterday becomes today plus three in normal mode.
				DateTime soon = DateTime.Today.AddDays((this.doc.isFastTransaction()? 1: 3));
                if (this.doc.ausfuehrDatum < soon) {
					this.doc.ausfuehrDatum = soon;
				}
				sonstiges.AttachEventHandler("onchange", new EventHandler(this.ausfuehrDatumChanged));
				this.updateAusfuehrDatum();
			}
			this.wb.Document.InvokeScript("eval", new object[] {"var info = new Object(); info.allowInstructionPriority=" + (SEPAmacher.SEPASettings.getLicense().AllowInstructionPriority ? "true" : "false")
				+ ";info.allowTransactionMode=" + (SEPAmacher.SEPASettings.getLicense().AllowTransactionSelection ? "true" : "false")
				+ ";info.allowAutomaticLastschrift=" + (SEPAmacher.SEPASettings.getLicense().AllowAutomatikLastschrift ? "true" : "false")
				+ ";"
			});
			String origin = IBAN2007Identifier.getLaenderCode(this.doc.IBAN);
			String transaction_mode = this.doc.TransactionMode.ToString();
			// Reverses the mapping in TransactionModeChanged, so a HIGH priority shows as
			// "instrprty"; direct debits always show their stored mode.
			if (this.doc.TransactionType != "LASTSCHRIFT_EINZUGSERMAECHTIGUNG" && this.doc.InstructionPriority == "HIGH") {
				transaction_mode = "instrprty";
			}

            this.wb.Document.InvokeScript("init", new object[] {
                this.doc.isUeberweisungsMode() ? this.doc.isValidDebitor() : this.doc.isValidCreditor(),
                this.doc.TransactionType == "LASTSCHRIFT_EINZUGSERMAECHTIGUNG"? "Lastschrift" : "Überweisung",
                this.doc.ausfuehrArt.ToString(),
                this.doc.SEPAFileVersion.ToString(),
                this.doc.BatchBooking.ToString(),
                transaction_mode,
                origin,
                this.doc.CategoryPurpose.ToString(),
                null
			});
		}

		private void wb_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
		{
		}

		/// <summary>
		/// Runs after every page load. On the first load only, it installs a starter update waiting
		/// in the kernel folder, then refreshes the page by its title.
		/// </summary>
		private void wb_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
		{
            if (!this.SEPAStarterVersionChecked)
            {
                this.SEPAStarterVersionChecked = true;
                string starterUpdatePath = SEPASettings.KernelInstallFolder + @"\starter.update";
                if (File.Exists(starterUpdatePath))
                {
                    if (File.Exists(SEPASettings.StarterInstallPath)) {
                        FileVersionInfo a = System.Diagnostics.FileVersionInfo.GetVersionInfo(starterUpdatePath);
                        FileVersionInfo i = System.Diagnostics.FileVersionInfo.GetVersionInfo(SEPASettings.StarterInstallPath);
                        if (a.FileMajorPart > i.FileMajorPart ||
                            (a.FileMajorPart == i.FileMajorPart &&
                                (a.FileMinorPart > i.FileMinorPart ||
                                    (a.FileMinorPart == i.FileMinorPart &&
                                        (a.FileBuildPart > i.FileBuildPart ||
                                            a.FileBuildPart == i.FileBuildPart && a.FilePrivatePart > i.FilePrivatePart
                                        )
                                    )
                                )
                            )
                        )
                        {
                            File.Copy(starterUpdatePath, SEPASettings.StarterInstallPath, true);
                        }
                    }
                    else
                    {
                        // With no starter installed yet, the update file is copied without any
                        // version check.
                        File.Copy(starterUpdatePath, SEPASettings.StarterInstallPath, true);
                    }
                }
            }
            // Prepared records are discarded on every page change before the page is refreshed.
            doc.deletePreparedRecords();
			this.updatePage();
			if (wb.DocumentTitle == "Start") {
				this.updateStartPage();
			} else if (wb.DocumentTitle == "Auftraggeber") {
				this.updateAuftraggeberPage();
			} else if (wb.DocumentTitle == "Tabelle") {
                this.updateTabelleeinlesenPage();
			} else if (wb.DocumentTitle == "Speichern") {
				this.updateSpeichernPage();
			} else if (wb.DocumentTitle == "Hilfe") {
				this.updateHilfePage();
			} else if (wb.DocumentTitle == "Info") {
				this.updateInfoPage();
            } else if (wb.DocumentTitle == "Download") {
                this.updateDownloadPage();
            }
			// Screen updates were stopped in wb_Navigating and are turned back on once the page is
			// filled.
			wb.allowScreenUpdate = true;
		}

		/// <summary>
		/// Accepts lastLoadedDoc as the working document unless it has more members than the
		/// license allows, or is a transfer document under a license without transfers. In those
		/// cases the page shows its license failure and false is returned.
		/// </summary>
		private bool setWorkingDocument() {
			if (this.lastLoadedDoc != null) {
				if (this.lastLoadedDoc.getMitgliedsCount() > SEPAmacher.SEPASettings.getLicense().MaxMitgliedCount || (this.lastLoadedDoc.isUeberweisungsMode() && !SEPAmacher.SEPASettings.getLicense().AllowUeberweisung)) {
					this.wb.Document.InvokeScript("fileLoadFailedLicense");
				} else {
					this.doc = this.lastLoadedDoc;
                    updateRecent();
                    return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Saves the current document if needed, then tries to read the file at path. The result is
		/// true only when the file was read and accepted as the working document; in every other
		/// case the current document is kept.
		/// </summary>
		private bool openDocument(String path) {
			this.doc.saveIfDirty(false);
			this.lastLoadedDoc = null;
			if (!File.Exists(path)) {
				this.showMessageBox("Die Datei befindet sich nicht mehr an dem bezeichneten Ort. Sie konnte nicht gefunden werden!");
			} else if (SEPAmacherDocumentFactory.readDocSafe(path, out this.lastLoadedDoc) == 1) {
				this.wb.Document.InvokeScript("showDialog", new object[] {
					"<p>Offensichtlich möchten Sie eine alte DTAUS-Datei laden!</p>" +
					"<p>Um die Daten im SEPAmacher zu nutzen, müssen Sie diese zunächst in einer neuen SEPAmacher Datei speichern</p>" +
					"<p>Wählen Sie dazu <a class='action' href='DTAUSCONVERSION.html'>den neuen Dateinamen</a> der SEPAmacher-Datei!</p>",
					400,
					150
				});
			} else if (this.lastLoadedDoc != null) {
                return setWorkingDocument();
			}
            return false;
		}

		/// <summary>
		/// Writes the payment XML to path and reloads the save page on success. Otherwise it
		/// explains why no file was written; the direct debit text also points to the execution
		/// type and date settings.
		/// </summary>
		private void saveSEPAFile(string path) {
			if (this.doc.createSEPARecord(path)) {
				this.wb.Navigate(new Uri(SEPAmacher.basePath + @"speichern.html"));
			} else {
				if (this.doc.isUeberweisungsMode()) {
					this.showMessageBox("<p>Es wurde keine Datei erzeugt!</p><p>Überprüfen Sie die eingegebenen Kunden-/Mitgliedsdaten.</p>");
				} else {
					this.showMessageBox("<p>Es wurde keine Datei erzeugt!</p><p>Überprüfen Sie die eingegebenen Kunden-/Mitgliedsdaten und die Einstellungen zur Ausführungsart und zum Ausführungsdatum.</p><p>Achten Sie insbesondere auf die korrekte Eingabe des Erstlastschriftsdatums!</p>");
				}
			}
		}

		/// <summary>
		/// Intercepts every navigation. A URL containing '?' opens the file named after it.
		/// Otherwise the last path segment, cut at its first dot, is matched against command names,
		/// and only names matching no command are allowed to load as pages.
		/// </summary>
		private void wb_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
		{
			wb.allowScreenUpdate = false; 
			if (e.Url.Segments.Length > 0) {
				string file = e.Url.Segments[e.Url.Segments.Length-1];
                String url = e.Url.ToString();
				if (file.IndexOf('.') >= 0) {
					file = file.Substring(0,file.IndexOf('.'));
				}
                // check for filename like file:///C:/foo/bar.sepam?222
                if (url.Contains("?"))
                {
                    // The text after the first '?' is taken as a path with slashes turned into
                    // backslashes; for example .../start.html?C:/data/a.sepam gives
                    // C:\data\a.sepam.
                    url = url.Substring(url.IndexOf("?")+1);
                    url = url.Replace('/','\\');
                    e.Cancel = true;
                    if (this.openDocument(url))
                    {
                        wb.Navigate(new Uri(SEPAmacher.basePath + @"auftraggeber.html"));
                    }
                }
                else
                {
                    // The navigation is cancelled by default, so commands never replace the
                    // current page; only the default branch lets normal pages such as
                    // speichern.html load.
                    e.Cancel = true;
                    switch(file)
                    {
                        case "NEW":
                            // Creates an empty document at the chosen path, saves it at once so
                            // the file exists, and adds it to the recent list.
                            if (this.saveFileDialogVerfahren.ShowDialog() == DialogResult.OK)
                            {
                                this.doc.saveIfDirty(false);
                                this.doc = new SEPAmacherMainDocument(true);
                                this.doc.docPath = this.saveFileDialogVerfahren.FileName;
                                this.doc.saveSmart();
                                this.updateRecent();
                                wb.Navigate(new Uri(SEPAmacher.basePath + @"auftraggeber.html"));
                            }
                            break;
                        case "DTAUSCONVERSION":
                            if (this.saveFileDialogSEPAOnly.ShowDialog() == DialogResult.OK) {
                                // neue .sepam Datei wird nun mit dem Konvertierten Wert gefült
                                this.lastLoadedDoc.docPath = this.saveFileDialogSEPAOnly.FileName;
                                this.setWorkingDocument();
                                wb.Navigate(new Uri(SEPAmacher.basePath + @"auftraggeber.html"));
                            }
                            break;
                        case "OPEN":
                            if (this.openFileDialogVerfahren.ShowDialog() == DialogResult.OK) {
                                if (this.openDocument(openFileDialogVerfahren.FileName)) {
                                    wb.Navigate(new Uri(SEPAmacher.basePath + @"auftraggeber.html"));
                                }
                            }
                            break;
                        case "OPENDTAUS":
                            if (this.openFileDialogDTAUSVerfahren.ShowDialog() == DialogResult.OK) {
                                if (this.openDocument(openFileDialogDTAUSVerfahren.FileName)) {
                                    wb.Navigate(new Uri(SEPAmacher.basePath + @"auftraggeber.html"));
                                }
                            }
                            break;
                        case "SELECTTABLEAPPENDFILE":
                            this.browseSourceTable(false);
                            break;
                        case "SELECTTABLEREPLACEFILE":
                            this.browseSourceTable(true);
                            break;
                        case "REPEATIMPORTCSV":
                            // Status-Leiste zeigt busy
                            Application.UseWaitCursor = true;
                            try {
                                this.doc.importSourceAgain(excelImporter);
                            } catch (System.Exception err) {
                                MessageBox.Show(err.Message, "Laden der Quelltabelle fehlgeschlagen");
                            }
                            this.updateTabelleeinlesenPage();
                            Application.UseWaitCursor = false;
                            break;
                        case "SELECTEXPORTCSV":
                            if (this.saveFileDialogCSV.ShowDialog() == DialogResult.OK)
                            {
                                this.doc.exportCSV(this.saveFileDialogCSV.FileName);
                            }
                            break;
                        case "SELECTPRINTTABLE":
                            printEngine.printDocumentData();
                            break;
                        case "AUTOMATICMANDAT":
                            // Fills in mandate data automatically, then redraws the table.
                            this.doc.autoMandat();
                            this.updateTabelleeinlesenPage();
                            break;
                        case "CREATESEPARECORDDESKTOP":
                            // Place On Desktop
                            String outFile = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                            outFile = outFile + "\\SEPA.xml";
                            this.saveSEPAFile(outFile);
                            break;
                        case "CREATESEPARECORD":
                            SaveFileDialog sfd = new SaveFileDialog();
                            sfd.DefaultExt = "xml";
                            // The suggested name starts with today's date as yyMMdd. When the last
                            // output folder no longer exists, the dialog starts in the document's
                            // own folder.
                            sfd.FileName = System.DateTime.Now.ToString("yyMMdd") + "SEPA.xml";
                            sfd.Filter = "xml Dateien|*.xml|Alle Dateien|*.*";
                            if (!Directory.Exists(this.doc.lastXMLDest))
                            {
                                FileInfo u = new FileInfo(this.doc.docPath);
                                this.doc.lastXMLDest = u.DirectoryName;
                            }
                            sfd.InitialDirectory = this.doc.lastXMLDest;
                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                this.saveSEPAFile(sfd.FileName);
                                FileInfo f = new FileInfo(sfd.FileName);
                                // The chosen folder is remembered even if saveSEPAFile wrote no
                                // file.
                                this.doc.lastXMLDest = f.DirectoryName;
                            }
                            break;
                        case "ACCEPTCONDITIONS":
                            // Marks the terms as accepted and reloads the start page, whose
                            // navigation links updatePage then sets normally.
                            SEPAmacher.SEPASettings.EULA = true;
                            this.wb.Navigate(new Uri(SEPAmacher.basePath + @"start.html"));
                            break;
                        default:
                            e.Cancel = false;
                            break;
                    }
                }
			}
			wb.allowScreenUpdate = true; 
		}

		private void SEPAmacher_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Unsaved changes are written when the window closes.
			this.doc.saveIfDirty(false);
		}

		private void wb_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			// F5 reloads the page completely, which runs wb_DocumentCompleted and refreshes the
			// page from the document.
			if (e.KeyCode == Keys.F5)
				wb.Refresh(WebBrowserRefreshOption.Completely);
		}

		/// <summary>
		/// Sets the page's info hint and license hint. A new server version takes precedence over
		/// news, and the license text adds the institution and the login state when known.
		/// </summary>
		public void updateHints()
        {
			if (SEPAmacher.SEPASettings.serverVersion.Length > 0) {
                wb.Document.InvokeScript("updateInfoHint", new object[] { "Neue Version " + SEPAmacher.SEPASettings.serverVersion + " verfügbar" });
			} else if (SEPAmacher.SEPASettings.serverNews.Length > 0) {
                wb.Document.InvokeScript("updateInfoHint", new object[] { "Aktuelle Informationen von Musterfirma verfügbar" });
			}
			String internationalText = "";
			if (SEPAmacher.SEPASettings.Institution.Length != 0) {
				internationalText = SEPAmacher.SEPASettings.getLicense().getFamiliarName() + " lizensiert für " + SEPAmacher.SEPASettings.Institution;
			} else {
				internationalText = SEPAmacher.SEPASettings.getLicense().getFamiliarName();
			}
			if (SEPAmacher.SEPASettings.LoggedIn) {
				internationalText += " - angemeldet";
			}
			wb.Document.InvokeScript("updateLicenseHint", new object[] { internationalText });
		}

        /// <summary>
        /// Called by page script with the update server's answer. It stores version, news and
        /// license string, marks the server info as processed so later page loads skip the request,
        /// and counts a non-empty license string as a validated institution.
        /// </summary>
        public void processServerResponse(Object news, Object downloadversion, Object license)
        {
            SEPAmacher.SEPASettings.ProcessedServerInfo = true;
            SEPAmacher.SEPASettings.serverVersion = (string) downloadversion;
            SEPAmacher.SEPASettings.serverNews = (string) news;
            SEPAmacher.SEPASettings.LicenseString = (string) license;

            if (SEPAmacher.SEPASettings.LicenseString.Length > 0)
            {
                SEPAmacher.SEPASettings.InstitutionValidated = true;
            }
			this.updateHints();
			if (wb.DocumentTitle == "Info") {
				this.updateInfoPage();
			}
        }

		/// <summary>
		/// Stores the user data from the page, marks the institution validated, saves the settings,
		/// and calls initPage so the server is asked again with the new data.
		/// </summary>
		public void updateUserData(Object institution, Object anrede, Object vorname, Object nachname, Object email, Object street, Object plz, Object city) {
			SEPAmacher.SEPASettings.LastName = (string) nachname;
			SEPAmacher.SEPASettings.FirstName = (string) vorname;
			SEPAmacher.SEPASettings.Email = (string) email;
			SEPAmacher.SEPASettings.Institution = (string) institution;
			SEPAmacher.SEPASettings.Title = (string) anrede;
			SEPAmacher.SEPASettings.Street = (string) street;
			SEPAmacher.SEPASettings.PLZ = (string) plz;
			SEPAmacher.SEPASettings.City = (string) city;
			SEPAmacher.SEPASettings.InstitutionValidated = true;
			SEPAmacher.SEPASettings.save();
            initPage();
		}

		public void updateUserPassword(Object password) {
			SEPAmacher.SEPASettings.Password = (string) password;
		}

		/// <summary>
		/// Clears the login state and stored password and re-runs the page load script, without
		/// forcing a new server request.
		/// </summary>
		public void logoffUser() {
			SEPAmacher.SEPASettings.LoggedIn = false;
			SEPAmacher.SEPASettings.Password = String.Empty;
            initPageOnLoad();
		}

		/// <summary>
		/// The stored response is later parsed by updateInfoPage for the license lists.
		/// </summary>
		public void loginUser(Object responseText) {
			SEPAmacher.SEPASettings.LoggedIn = true;
			SEPAmacher.SEPASettings.ServerLoginResponse = (string) responseText;
		}

		/// <summary>
		/// Builds the login form fields and asks the page script to send them, tagged "login". The
		/// password is kept in the settings because chooseLicense and changeUser send it again
		/// later.
		/// </summary>
		public void processUserLogin(Object institution, Object password) {
			String query = "Institution=" + (string)institution + "&Cookie=" + SEPAmacher.SEPASettings.Cookie + "&pw=" + (string)password;
            SEPAmacher.SEPASettings.Password = (string) password;
            wb.Document.InvokeScript("connect2Server", new object[] { "https://www.musterfirma.example/SEPAmacher/loginSEPAMacher.php", query, "login" });
        }

		/// <summary>
		/// Sends a license choice using the stored password; the page script handles the reply
		/// under the tag "chooselicense".
		/// </summary>
		public void chooseLicense(Object institution, Object licenseid) {
			String query = "Institution=" + (string)institution + "&Cookie=" + SEPAmacher.SEPASettings.Cookie + "&pw=" + SEPAmacher.SEPASettings.Password + "&License=" + (string)licenseid;
			wb.Document.InvokeScript("connect2Server", new object[] { "https://www.musterfirma.example/SEPAmacher/chooseLicenseSEPAMacher.php", query, "chooselicense" });
		}

		/// <summary>
		/// Sends a new registration with mode=add. The reply is handled by the page under
		/// "register".
		/// </summary>
		public void registerUser(Object institution, Object anrede, Object vorname, Object nachname, Object email, Object password, Object street, Object plz, Object city) {
			String query = "mode=add&Cookie=" + SEPAmacher.SEPASettings.Cookie + "&Institution=" + (string)institution + "&Title=" + (string)anrede + "&FirstName=" + (string)vorname + "&LastName=" + (string)nachname + "&Email=" + (string)email + "&pw=" + password + "&Street=" + (string)street + "&PLZ=" + (string)plz + "&City=" + (string)city;
			wb.Document.InvokeScript("connect2Server", new object[] { "https://www.musterfirma.example/SEPAmacher/registerSEPAMacher.php", query, "register" });
		}

		/// <summary>
		/// Same request as registerUser but with mode=update and the stored password instead of a
		/// new one.
		/// </summary>
		public void changeUser(Object institution, Object anrede, Object vorname, Object nachname, Object email, Object street, Object plz, Object city) {
			String query = "mode=update&Cookie=" + SEPAmacher.SEPASettings.Cookie + "&Institution=" + (string)institution + "&Title=" + (string)anrede + "&FirstName=" + (string)vorname + "&LastName=" + (string)nachname + "&Email=" + (string)email + "&pw=" + SEPAmacher.SEPASettings.Password + "&Street=" + (string)street + "&PLZ=" + (string)plz + "&City=" + (string)city;
			wb.Document.InvokeScript("connect2Server", new object[] { "https://www.musterfirma.example/SEPAmacher/registerSEPAMacher.php", query, "change" });
		}

		/// <summary>
		/// Asks for a password reset with only institution and email, without the cookie.
		/// </summary>
		public void resetUserPW(Object institution, Object email) {
			String query = "mode=resetpw&Institution=" + (string)institution + "&Email=" + (string)email;
			wb.Document.InvokeScript("connect2Server", new object[] { "https://www.musterfirma.example/SEPAmacher/registerSEPAMacher.php", query, "resetPW" });
		}

		/// <summary>
		/// Changes the password for the institution stored in the settings, sending the old and the
		/// new password.
		/// </summary>
		public void changeUserPW(Object oldPassword, Object newPassword) {
			String query = "mode=updatepw&Institution=" + SEPAmacher.SEPASettings.Institution + "&pw=" + (string)oldPassword + "&newpw=" + (string)newPassword;
			wb.Document.InvokeScript("connect2Server", new object[] { "https://www.musterfirma.example/SEPAmacher/registerSEPAMacher.php", query, "changePW" });
		}

		/// <summary>
		/// Sends a purchase request for the given version together with the bank BIC linked in the
		/// settings.
		/// </summary>
		public void buySEPA(Object version, Object institution, Object password) {
			String query = "Cookie=" + SEPAmacher.SEPASettings.Cookie + "&Institution=" + (string)institution + "&pw=" + (string)password + "&Version=" + (string)version + "&AssocBIC=" + SEPAmacher.SEPASettings.AssociatedBIC;
			wb.Document.InvokeScript("connect2Server", new object[] { "https://www.musterfirma.example/SEPAmacher/buySEPAMacher.php", query, "buy" });
		}

        /// <summary>
        /// Passes the license's custom style sheet text to the page's updateCSS function.
        /// </summary>
        public void updateCSS()
        {
            wb.Document.InvokeScript(
                "updateCSS",
                    new object[] {
                    (SEPAmacher.SEPASettings.getLicense().CustomizedCSS != "" ? SEPAmacher.SEPASettings.getLicense().CustomizedCSS : "")
                }
            );
        }

        /// <summary>
        /// Clears the processed flag first so initPageOnLoad contacts the update server again.
        /// </summary>
        public void initPage()
        {
            SEPAmacher.SEPASettings.ProcessedServerInfo = false;
            this.initPageOnLoad();
        }

        /// <summary>
        /// Runs the page's load script, sets hints and style, and asks the page to contact the
        /// update server until processServerResponse has marked the information as processed.
        /// </summary>
        private void initPageOnLoad()
        {
            wb.Document.InvokeScript("initPageOnLoad");
            this.updateHints();
            this.updateCSS();
            if (!SEPAmacher.SEPASettings.ProcessedServerInfo)
            {
                wb.Document.InvokeScript("connect2UpdateServer", new object[] {
                "https://www.musterfirma.example/SEPAmacher/updateInfo.php",
                "cookie=" + SEPAmacher.SEPASettings.Cookie + "&version=" + SEPAmacher.SEPASettings.InstalledVersion + "&license=" + SEPAmacher.SEPASettings.LicenseString + "&session=" + SEPAmacher.SEPASettings.SessionCookie + "&institution=" + SEPAmacher.SEPASettings.Institution
            });
            }
        }

        /// <summary>
        /// Starts the download of the version the server reported.
        /// </summary>
        public void downloadNewVersion() {
			Downloader d = Downloader.getDownloader(this);
			d.downloadVersion(SEPAmacher.SEPASettings.serverVersion);
	    }

        /// <summary>
        /// Copies the identity and license fields from the settings into an offline installer
        /// configuration, builds the installer on the desktop, and reports its path to the page.
        /// </summary>
        public void createOfflineInstaller() {
            OfflineInstallerSettings config = new OfflineInstallerSettings();
            config.Cookie = SEPASettings.Cookie;
            config.LicenseString = SEPASettings.LicenseString;
            config.Institution = SEPASettings.Institution;
            config.InstitutionValidated = SEPASettings.InstitutionValidated;
            config.AssociatedBIC = SEPASettings.AssociatedBIC;
            OfflineInstaller installer = new OfflineInstaller();
            String installerPath = installer.CreateOnDesktop(config, Application.ProductVersion.ToString());
            wb.Document.InvokeScript(
                "onCreatedOfflineInstaller",
                new object[] { installerPath }
            );
        }
	}
}
