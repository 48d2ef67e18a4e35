/*
 * Hosts an embedded web browser that shows local HTML pages from a GUI folder, and acts as the
 * scripting bridge for them: page scripts call the public methods here through window.external,
 * and the form pushes state back with InvokeScript. Clicks on pseudo-pages such as NEW or OPEN are
 * caught in wb_Navigating and turned into commands. Each finished page load is routed by its title
 * in wb_DocumentCompleted to a method that fills it from the working document. That document, held
 * in doc, is the shared state, and most edits end in doc.saveSmart. Main requires a starter marker
 * argument. The constructor registers the file type, loads settings, and may run a batch that
 * writes a SEPA XML file and an HTML log, then exits without showing the form.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using Microsoft.Win32;
using System.Threading;
using System.Linq;
using System.Diagnostics;

namespace SEPAmacher
{
	public class SEPAmacherForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Text shown in the page footer after the label "Letzte Änderung".
		/// </summary>
		private const string letzteAenderung = "12.03.2024";
		private const string VersionAddOn = "";

		private System.ComponentModel.Container components;
		private System.Windows.Forms.OpenFileDialog openFileDialogBrowseTable;
		/// <summary>
		/// Browser that hosts every page; because its ObjectForScripting is this form, page scripts
		/// reach the public methods below.
		/// </summary>
		public SEPAWebBrowser wb;

		private System.Windows.Forms.OpenFileDialog openFileDialogVerfahren;
		private System.Windows.Forms.OpenFileDialog openFileDialogDTAUSVerfahren;
		private System.Windows.Forms.SaveFileDialog saveFileDialogVerfahren;
		/// <summary>
		/// Result of the most recent read in openDocument; it is kept until setWorkingDocument
		/// accepts it, or until the DTAUSCONVERSION command gives it a new path.
		/// </summary>
		private SEPAmacherMainDocument lastLoadedDoc = null;
		/// <summary>
		/// Settings shared by the whole program; replaced in the constructor by
		/// SEPASettings.read(). Because the field has the same name as its type, code that needs
		/// the type's statics before the read qualifies it as SEPAmacher.SEPASettings.
		/// </summary>
		public static SEPASettings SEPASettings = null;
		/// <summary>
		/// Static reference to the form, set at the start of the constructor.
		/// </summary>
		public static SEPAmacherForm formSEPAmacher = null;
		/// <summary>
		/// The working document; replaced by openDocument via setWorkingDocument, by the NEW
		/// command and by loadBackup.
		/// </summary>
		public SEPAmacherMainDocument doc = new SEPAmacherMainDocument(true);
		/// <summary>
		/// Folder of the HTML pages, ending in a backslash; page URIs and the window icon are built
		/// from it.
		/// </summary>
		public static string basePath;

		/// <summary>
		/// Cleared by the batch run so that Main exits instead of starting the message loop.
		/// </summary>
		public bool run = true;
		private System.Windows.Forms.StatusStrip statusStrip1;



		/// <summary>
		/// Created after the first page has loaded, with the settings' temp path; its available
		/// flag decides whether the table dialog offers Excel files.
		/// </summary>
		private ExcelImporter excelImporter;
		private ODSImporter ooImporter;
		private DataTableEditor dataTableEditor = null;

		private System.Windows.Forms.SaveFileDialog saveFileDialogCSV;

		public PrintEngine printEngine = null;

		/// <summary>
		/// Makes the starter update check in wb_DocumentCompleted run only on the first completed
		/// page load.
		/// </summary>
		private bool SEPAStarterVersionChecked = false;

        /// <summary>
        /// Save dialog restricted to .sepam; used by DTAUSCONVERSION to choose the path of the
        /// converted document.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog saveFileDialogSEPAOnly;


		/// <summary>
		/// Order matters: basePath must be set before InitializeComponent loads the icon from it,
		/// the settings must be read before the start page is chosen, and the browser must have a
		/// document before any batch work calls into it.
		/// </summary>
		public SEPAmacherForm(string[] args)
		{
			formSEPAmacher = this;
			// First guess for the pages folder; InitializeComponent already needs it for
			// images/app.ico.
			basePath = System.Windows.Forms.Application.StartupPath + "\\GUI\\";

			try
			{
			// Registers the .sepam extension under HKCU\Software\Classes: the extension maps to
			// the SEPAmacher class, whose open command runs the starter. If access is denied, the
			// exception is swallowed and startup goes on without the file association.
			RegistryKey regExt = Registry.CurrentUser
				.CreateSubKey(@"Software\Classes\.sepam");
			regExt.SetValue("",@"SEPAmacher");
			regExt.Close();

			RegistryKey reg = Registry.CurrentUser
				.CreateSubKey(@"Software\Classes\SEPAmacher");
			reg.SetValue("",@"SEPAmacher-Verfahren");

			RegistryKey regopen = reg.CreateSubKey(@"shell\open\command");
			// The command is the quoted starter path followed by a quoted argument that holds a
			// space and then %1, so the file path can arrive with a leading space; the argument
			// loop below trims each argument.
			regopen.SetValue("",@"""" + SEPAmacher.SEPASettings.StarterInstallPath + @""" "" %1""",RegistryValueKind.String);
			regopen.Close();
			reg.Close();
			} catch( System.UnauthorizedAccessException )
			{
			}

			// Creates wb and the dialogs; nothing that touches wb may run before this.
			InitializeComponent();
			printEngine = new PrintEngine(this);
			dataTableEditor = new DataTableEditor();

			// Replaces the static settings with the stored ones; whether the terms of use (EULA)
			// were accepted decides between the start page and the terms page.
			SEPASettings = SEPAmacher.SEPASettings.read();

			string startpage = "start.html";
			if( !SEPASettings.EULA )
				startpage = "nutzungsbedingungen.html";

			// When the page is not under StartupPath\GUI\, the folder one level up is tried; if it
			// is in neither place, startup fails with an exception.
			if (!System.IO.File.Exists(basePath+startpage))
				basePath = System.Windows.Forms.Application.StartupPath + "\\..\\GUI\\";
 
			if (!System.IO.File.Exists(basePath+startpage))
				throw new Exception("Could not find application resources");

			// From here on, window.external in the pages refers to this form.
			wb.ObjectForScripting = this;
			wb.Navigate(new Uri(basePath+startpage));
			// Busy-waits in 100 ms steps, with no timeout, until the browser has a document;
			// showMessageBox and InvokeScript, which openDocument may use below, need wb.Document.
			while(wb.Document==null)
				Thread.Sleep(100);

			excelImporter = new ExcelImporter(SEPASettings.TempPath);

			Commands.Manager = new Commands();

			// No argument is acted on until the terms have been accepted.
			if (SEPASettings.EULA) // wenn die EULA nicht akzeptiert wurde darf gar nichts gemacht werden !!!!
				if (args.Length > 0 && args[0].Length > 0)
				{
					// The first argument is the default .sepam path. When there are more
					// arguments, every argument, the first included, is classified again, and a
					// later match overwrites an earlier one.
					string sepampath = args[0];
					string csvpath = "";

					DateTime ausfuehrDatum = System.DateTime.Now;

					if (args.Length > 1)
					{

						foreach (string arg in args)
						{
							string thisArg = arg.Trim();
							bool isDateArgument = false;
							// The Length check guards Substring(0, 4). The prefix is compared
							// case-insensitively, and the rest is read by DateTime.Parse with the
							// current culture; text that does not parse throws FormatException out
							// of the constructor.
							if ((thisArg.Length > 3) && (thisArg.Substring(0,4).ToLower() == "-pd:"))
							{
								ausfuehrDatum = System.DateTime.Parse(thisArg.Substring(4));
								isDateArgument = true;
							}

							if (!isDateArgument)
							{
								// Any argument that is not a date must be an existing file, or the
								// constructor throws. Existing files with other extensions are
								// accepted but ignored.
								FileInfo finfo = new FileInfo(thisArg); 
								if (finfo.Exists)
								{
									string extension = finfo.Extension.ToLower();
									if (extension == ".sepam")
									{
										sepampath = thisArg;
									}
									else if ((extension == ".csv") || (extension == ".xlsx") || (extension == ".xls"))
									{
										csvpath = thisArg;
									}
								}
								else
								{
									throw new Exception("CLI: Ungültige Pfadangabe: " + thisArg);
								}

							}
						}
					}

					// Batch mode needs both a table path and a license that allows it; otherwise
					// the .sepam file is only opened for interactive work.
					if ((csvpath != "") && SEPASettings.getLicense().AllowBatchMode)
					{
						// Keeps Main from showing the form after the batch has finished.
						run = false; 

						// The log sits next to the table and has the same base name, so
						// C:\data\list.csv writes C:\data\list.html; FileMode.Create overwrites an
						// older log.
						TextWriter log = new StreamWriter(new FileStream(Path.ChangeExtension(csvpath, "html"), FileMode.Create));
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

						try
						{
							log.WriteLine("<p>Lade Verfahren: " + sepampath + "</p>");
							// A failed open is written to the log and rethrown, so the outer catch
							// reports it and the finally block still closes the HTML.
							if (!openDocument(sepampath))
							{
								log.WriteLine("<p>ABBRUCH - Verfahren konnte nicht geladen werden!</p>");
								throw new Exception("CLI: Verfahren konnte nicht geöffnet werden " + sepampath);
							}

							log.WriteLine("<p>Importiere CSV-Datei: " + csvpath + "</p>");
							
							try
							{
								// The third argument is passed as true, the same value
								// browseSourceTable passes as replaceContent for the replacing
								// import.
								doc.importSource(excelImporter,csvpath, true);
							} catch( Exception ex )
							{
								log.WriteLine("<p>ABBRUCH - CSV konnte nicht importiert werden! (" + ex.Message + ")</p>");
								throw new Exception("CLI: CSV konnte nicht importiert werden " + csvpath);
							}
							// The XML file also takes the table's base name, list.xml in the
							// example above, and the document remembers the table's folder as its
							// last XML destination.
							string xmlpath = Path.ChangeExtension(csvpath, "xml");
							doc.ausfuehrDatum = ausfuehrDatum;
							doc.lastXMLDest = Path.GetDirectoryName(csvpath);

							log.WriteLine("<p>Schreibe SEPA-Datei " + xmlpath + " mit Ausführungsdatum " + doc.ausfuehrDatum.ToShortDateString() + "</p>");
							// False means that no records were written; the log records that and
							// closes the log block.
							if (!doc.createSEPARecord(xmlpath))
							{
								log.WriteLine("<p>ABBRUCH - SEPA Datei konnte nicht gespeichert werden - keine Datensätze zu speichern!</p>");
								log.WriteLine("</div>");
							}
							else
							{
								log.WriteLine("<p>SEPA Datei wurde erfolgreich gespeichert</p>");
								log.WriteLine("</div>");
								// The closing div comes first, so the record tables written from
								// the last entry of SEPAFileList appear outside the monospaced log
								// block.
								doc.SEPAFileList.Last().sammelAuftrag.writeLogFile(log, doc.SEPAFileList.Last());
							}

						} catch (Exception ex)
						{
							// Every failure, including the rethrown ones above, ends in a message
							// box; the finally block always closes the HTML and the log file.
							MessageBox.Show(ex.Message, "Batchbearbeitung fehlgeschlagen");
						} finally
						{
							log.WriteLine("</body></html>");
							log.Close();
						}

					} 
					else
					{
						// Without batch mode, the document named on the command line is opened and
						// the form starts on the Auftraggeber page.
						if (openDocument(sepampath))
							wb.Navigate(new Uri(basePath + "auftraggeber.html"));
					}
				}

		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Vom Windows Form Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf mit dem Code-Editor nicht geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SEPAmacherForm));
            this.openFileDialogBrowseTable = new System.Windows.Forms.OpenFileDialog();
            this.wb = new SEPAmacher.SEPAWebBrowser();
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
            this.wb.Size = new System.Drawing.Size(1629, 730);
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
            this.statusStrip1.Location = new System.Drawing.Point(0, 641);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1623, 22);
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
            // SEPAmacherForm
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(8, 19);
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(1623, 763);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.wb);
            this.DoubleBuffered = true;
            this.Icon = new System.Drawing.Icon(basePath + "images/app.ico");
            this.MinimumSize = new System.Drawing.Size(1639, 802);
            this.Name = "SEPAmacher";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "SEPAmacher";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SEPAmacher_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

		#endregion

		/// <summary>
		/// STAThread is required because the WebBrowser control and the common file dialogs are COM
		/// objects that need a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Aufrufverhalten:
			//   SEPAmacher ::SEPAmacherStarter:: <Programmargumente>
			//   	args[0] == ::SEPAmacherStarter::: Programm wurde über den Starter aufgerufen
			//   	args[1...N] = Programmargumente der Applikation
			if ((args.Length == 0) || (args[0].Length == 0) || (args[0] != "::SEPAmacherStarter::"))
			{
				// Without the marker as first argument, Main returns without creating the form; no
				// message loop is running yet.
				Application.Exit();
				return;
			}

			// The marker is dropped, and the form sees only the arguments that follow it.
			SEPAmacherForm form = new SEPAmacherForm(args.Skip(1).ToArray<string>());
			if (form.run)
			{ 
				Application.Run(form);
			} else
			{
				Application.Exit();
			}
		}

		/// <summary>
		/// Writes doc.ausfuehrDatum as dd.MM.yyyy into the AUSFUEHRDATUM field and rates it through
		/// the first DIV beside the field. The first test that matches wins: more than 14 days
		/// ahead, then earlier than today+3 unless the document counts as a fast transaction, then
		/// earlier than tomorrow. Otherwise the field is rated OK.
		/// </summary>
		private void updateAusfuehrDatum()
		{
			HtmlElement elem = wb.Document.GetElementById("AUSFUEHRDATUM");

			if (elem != null)
				elem.SetAttribute("value", doc.ausfuehrDatum.Day.ToString("00")+"."+doc.ausfuehrDatum.Month.ToString("00")+"."+doc.ausfuehrDatum.Year.ToString());

			HtmlElement elem2 = elem.Parent.GetElementsByTagName("DIV")[0];

			// With today as day T: T+15 warns about "more than 2 weeks". T+2 warns about "less
			// than 3 days" for a normal transaction but passes for a fast one. T itself warns
			// about "less than one day".
			DateTime earliestFastTransaction = DateTime.Today.AddDays(14);
			DateTime earliestSEPARegular = DateTime.Today.AddDays(3);
			DateTime nextDayAdvance = DateTime.Today.AddDays(1);

			if (doc.ausfuehrDatum.CompareTo(earliestFastTransaction) > 0)
			{
				elem2.SetAttribute("className","inputwarning");
				elem.Parent.SetAttribute("SEPA_TITLE", "Ausführungsdatum liegt mehr als 2 Wochen in der Zukunft");
			}
			else if ((!doc.isEffectiveFastTransaction()) && (doc.ausfuehrDatum.CompareTo(earliestSEPARegular) < 0))
			{
				elem2.SetAttribute("className","inputwarning");
				elem.Parent.SetAttribute("SEPA_TITLE", "Ausführungsdatum ist bereits in weniger als 3 Tagen");
			}
			else if (doc.ausfuehrDatum.CompareTo(nextDayAdvance) < 0)
			{
				elem2.SetAttribute("className", "inputwarning");
				elem.Parent.SetAttribute("SEPA_TITLE", "Ausführungsdatum ist bereits in weniger als einem Tag");
			}
			else 
			{
				elem2.SetAttribute("className", "inputok");
			}
		}


		/// <summary>
		/// Called from script when the date field changes. Text that does not parse leaves the
		/// stored date unchanged. updateAusfuehrDatum then writes the stored date back, so invalid
		/// input is replaced on screen.
		/// </summary>
		public void onAusfuehrDatumChanged()
		{
			HtmlElement elem = wb.Document.GetElementById("AUSFUEHRDATUM");
			string datum = elem.GetAttribute("value");

			try
			{
				DateTime ausfuehrDatum = DateTime.Parse(datum);
				doc.ausfuehrDatum = ausfuehrDatum;
			} 
			catch(Exception)
			{
			}
			updateAusfuehrDatum();
			doc.saveSmart();
		}

		/// <summary>
		/// Swaps the scripting object; after this, window.external calls from the loaded page go to
		/// the assistant bridge and no longer reach this form.
		/// </summary>
		public void activateSEPAssistent()
		{
			wb.ObjectForScripting = new SEPAssistent.SEPAssistentBridge();
			wb.Navigate(new Uri(basePath + "../SEPAssistent/SEPAssistent.html"));
		} 

		private void ausfuehrDatumChanged(System.Object sender, System.EventArgs e)
		{
			onAusfuehrDatumChanged();
		}

		/// <summary>
		/// Values from script arrive as object and are cast to string; a non-string value throws
		/// InvalidCastException. The date rating is computed again after the change.
		/// </summary>
		public void SEPAFileVersionChanged(object value)
		{
			doc.SEPAFileVersion = (string)value;
			updateAusfuehrDatum();
			doc.saveSmart();
		}

		public void BatchBookingChanged(object value)
		{
			doc.BatchBooking = (string)value;
			doc.saveSmart();
		}

		/// <summary>
		/// "instrprty" is not a stored mode: it becomes mode normal with priority HIGH. Every other
		/// value is stored as the mode, with priority NORM. updateSpeichernPage turns HIGH back
		/// into "instrprty" for display.
		/// </summary>
		public void TransactionModeChanged(object value)
		{
			string selectedvalue = (string)value;
			if (selectedvalue == "instrprty")
			{
				doc.TransactionMode = "normal";
				doc.InstructionPriority = "HIGH";
				updateAusfuehrDatum();
			}
			else { 
				doc.TransactionMode = (string)value;
				doc.InstructionPriority = "NORM";
				updateAusfuehrDatum();
			}
			doc.saveSmart();
		}
		
		public void CtgyPurpChanged(object value)
		{
			doc.CategoryPurpose = (string)value;
			doc.saveSmart();
		}

		/// <summary>
		/// The match is exact and case-sensitive; any other text is stored as
		/// ELastSchriftType.Unbekannt.
		/// </summary>
		public void ausfuehrArtChanged(object value)
		{
			switch ((string)value)
			{
				case "Erstlastschrift":
					doc.ausfuehrArt = ELastSchriftType.Erstlastschrift;
					break;
				case "Folgelastschrift":
					doc.ausfuehrArt = ELastSchriftType.Folgelastschrift;
					break;
				case "Einmallastschrift":
					doc.ausfuehrArt = ELastSchriftType.Einmallastschrift;
					break;
				case "Letztlastschrift":
					doc.ausfuehrArt = ELastSchriftType.Letztlastschrift;
					break;
				case "Automatik":
					doc.ausfuehrArt = ELastSchriftType.Automatik;
					break;
				default:
					doc.ausfuehrArt = ELastSchriftType.Unbekannt;
					break;
			}
			doc.saveSmart();
		}

		/// <summary>
		/// Reads all four client fields at once and saves and redraws only if something changed.
		/// The name and the creditor ID are compared untrimmed but stored trimmed; the redraw
		/// writes the trimmed value back, so the next comparison finds them equal.
		/// </summary>
		public void auftraggeberChanged()
		{
			bool dirty = false;

			HtmlElement ct = wb.Document.GetElementById("Name");
			if (doc.Name != ct.GetAttribute("value"))
			{
				doc.Name = ct.GetAttribute("value").Trim();
				dirty = true;
			}

			ct = wb.Document.GetElementById("CreditorID");
			if (doc.CreditorID != ct.GetAttribute("value"))
			{
				doc.CreditorID = ct.GetAttribute("value").Trim();
				dirty = true;
			}

			ct = wb.Document.GetElementById("IBAN");
			string iban = IBAN2007Identifier.Validate(ct.GetAttribute("value"));
			if (doc.IBAN != iban)
			{
				doc.IBAN = iban;
				dirty = true;
			}


			ct = wb.Document.GetElementById("BIC");
			string oldbic = ct.GetAttribute("value");
			// The BIC also counts as changed when the field text differs from its normalized form,
			// so the redraw shows the normalized text even if the document already held it.
			string bic = BICIdentifier.Validate(oldbic.Trim());
			if ((doc.BIC != bic) || (oldbic != bic))
			{
				doc.BIC = bic;
				dirty = true;
			}

			if (dirty)
			{
				doc.saveSmart();
				updateAuftraggeberPage();
			}
		}

		private void auftragNameChanged(System.Object sender, System.EventArgs e)
		{
			HtmlElement ct = wb.Document.GetElementById("Name");
			if (doc.Name != ct.GetAttribute("value"))
			{
				doc.Name = ct.GetAttribute("value").Trim();
				doc.saveSmart();
				updateAuftraggeberPage();
			}
		}

		
		private void auftragCreditorIDChanged(System.Object sender, System.EventArgs e)
		{
			HtmlElement ct = wb.Document.GetElementById("CreditorID");
			if (doc.CreditorID != ct.GetAttribute("value"))
			{
				doc.CreditorID = ct.GetAttribute("value").Trim();
				doc.saveSmart();
				updateAuftraggeberPage();
			}
		}


		/// <summary>
		/// Event handler for the IBAN field, attached in updateAuftraggeberPage. The page is
		/// redrawn even when nothing changed, so the field always shows the display form of the
		/// stored IBAN.
		/// </summary>
		private void auftragIBANChanged(System.Object sender, System.EventArgs e)
		{
			HtmlElement ct = wb.Document.GetElementById("IBAN");
			string iban = IBAN2007Identifier.Validate(ct.GetAttribute("value"));

			// Wenn die IBAN nicht valide ist, aber alle anderen Informationen zur BLZ vorhanden sind
			// wird eine IBAN errechnet.

			if (!new IBAN2007Identifier(iban).isValid() && doc.isValidBIC())
			{
				// The bank code comes from a single BLZ entry matching the BIC, or else from the
				// bank code remembered when a bank code was typed into the BIC field. The typed
				// text is then passed to ConvertBLZKTO2IBAN as the account number.
				BLZChecker.BLZData blzd = BLZChecker.GetUniqueByBIC(doc.BIC);
				string blz = "";
				if (blzd != null)
					blz = blzd.BLZ;
				else
					blz = doc.BICConversionBLZ;

				if (blz.Length > 0)
				{
					iban = Mitgliedsdaten.ConvertBLZKTO2IBAN(blz, iban);

					// An empty result from the conversion falls back to the validated input.
					if (iban.Length == 0)
						iban = IBAN2007Identifier.Validate(ct.GetAttribute("value"));
				}
			}

			if (doc.IBAN != iban)
			{
				doc.IBAN = iban;
				doc.saveSmart();
			}

			updateAuftraggeberPage();
		}

		/// <summary>
		/// Normalizes the typed BIC. If it is unknown, an 8-character form is tried with the suffix
		/// XXX; if that fails too, the input is treated as a bank code. A single match gives its
		/// BIC; with several, the leading entry (or else the first) is used, and the user is asked
		/// to check.
		/// </summary>
		private void auftragBICChanged(System.Object sender, System.EventArgs e)
		{
			HtmlElement ct = wb.Document.GetElementById("BIC");
			string inputstr = ct.GetAttribute("value");

			// Auf gültigkeit überprüfen:

			string bic = BICIdentifier.Validate(inputstr.Trim());
			// Stays empty unless the BIC was derived from a bank code; whenever the BIC changes,
			// the document's BICConversionBLZ is overwritten with it, so a directly entered BIC
			// clears an older bank code.
			string blzstr = "";

			// ist die eingegebene BIC nicht existent?

			if (!BLZChecker.ExistsBIC(bic))
			{
				// könnte es aber eine foldende XXX-BIC sein ?

				if ((bic.Length==8) && (BLZChecker.ExistsBIC(bic + "XXX")))
				{
					// For example, input ABCDEFGH that is unknown while ABCDEFGHXXX exists is
					// stored as ABCDEFGHXXX.
					bic = bic + "XXX"; 
				}
				else
				{
					BLZChecker.BLZDataContainer container = BLZChecker.GetByBLZSafe(bic);

					if (container != null)
					{
						blzstr = bic;
						if (container.count == 1)
							bic = container.first().BIC;
						else
						{
							BLZChecker.BLZData fuehrendeBLZ = container.GetFirstFuehrend();
							if (fuehrendeBLZ==null)
								fuehrendeBLZ = container.first();

							bic = fuehrendeBLZ.BIC;

							showMessageBox("Zur angegebenen BLZ existiert keine eindeutige BIC. Bitte überprüfen Sie die Umwandlung!", "");
						}
					}
				}
			}

			if (doc.BIC != bic)
			{
				doc.BICConversionBLZ = blzstr;
				doc.BIC = bic;
				doc.saveSmart();
				updateAuftraggeberPage();
			}
			else
				if (inputstr!=bic) 
					updateAuftraggeberPage();
		}

		/// <summary>
		/// Calls the page script function showDialog with the HTML, the position and an empty third
		/// value; every page that calls this needs that function.
		/// </summary>
		public void showMessageBox(string innerHtml, string position = "")
		{
			object[] messageBoxParameters = {innerHtml,position,""};
			wb.Document.InvokeScript("showDialog", messageBoxParameters);
		}

		/// <summary>
		/// In transfer mode, a business transaction forces mode normal, and file version "RB 6.0"
		/// is reset to the document's default version.
		/// </summary>
		public void onTransactionTypeChanged(object name)
		{
			doc.TransactionType = (string)name;
			if (doc.isUeberweisungsMode() && doc.isBusinessTransaction())
				doc.TransactionMode = "normal";
			if (doc.isUeberweisungsMode() && doc.SEPAFileVersion == "RB 6.0")
				doc.setDefaultFileVersion();

			doc.saveSmart();
		}

		public void onUseGermanBankAccounts(object useOnlyGerman)
		{
			doc.useOnlyGermanBankRecords = (bool)useOnlyGerman;
			doc.saveSmart();
			updateAuftraggeberPage();
		}

		public void onCheckUniqueMandat(object checkUniqueMandat)
		{
			doc.checkUniqueMandat = (bool)checkUniqueMandat;
			doc.saveSmart();
			updateAuftraggeberPage();
		}

		public void onIgnoreWrongRecordChanged(object ignorewrong)
		{
			// The checkbox means "ignore wrong records", so its value is stored inverted.
			doc.importAllRecords = !(bool)ignorewrong;
			doc.saveSmart();
		}

		/// <summary>
		/// Opens the table dialog in the folder of the last source. GetDirectoryName can throw on a
		/// malformed path and returns null for a root, and both cases leave the initial folder
		/// unset. Import errors are shown, and the table page is refreshed and the wait cursor
		/// cleared in either case.
		/// </summary>
		private void browseSourceTable(bool replaceContent)
		{
			string dir = "";
			try
			{
				dir = Path.GetDirectoryName(doc.lastCSVSource) ?? "";
			} catch( Exception /*ex */)
			{
				dir = "";
			}
			if (dir.Length > 0)
				openFileDialogBrowseTable.InitialDirectory = dir;

			if (excelImporter.available)
			{ 
				openFileDialogBrowseTable.Filter = "Daten Dateien (Excel oder csv)|*.xls;*.xlsx;*.csv|Alle Dateien|*.*";
			} else
			{
				openFileDialogBrowseTable.Filter = "csv Dateien|*.csv|Alle Dateien|*.*";
			}

			if (openFileDialogBrowseTable.ShowDialog() == DialogResult.OK)
			{
				Application.UseWaitCursor = true;
				try
				{
					doc.importSource(excelImporter, openFileDialogBrowseTable.FileName, replaceContent );
				} catch( Exception exp)
				{
					MessageBox.Show(exp.Message, "Laden der Quelltabelle fehlgeschlagen");
				}
				updateTabelleeinlesenPage();
				Application.UseWaitCursor = false;
			}
		}

		public void removeDefaultApplicant(object index)
		{
			// The index arrives from script as a string; a non-numeric value throws
			// FormatException.
			SEPASettings.removeDefaultValue(int.Parse((string)index));
			}
	
		/// <summary>
		/// A value for a string in JSON: backslashes and double quotes escaped.
		/// </summary>
		internal static string jsonText(string value)
		{
			return (value ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		/// <summary>
		/// Returns a JSON array for the page script, with one object per matching default entry and
		/// the index written as a string. No matches gives "[]"; two matches give two objects
		/// separated by ", ". Text fields go through jsonText.
		/// </summary>
		public string getDefaultApplicantList(object hint)
		{
			List<DefaultValue> fundList = SEPASettings.getDefaultValueByApplicantHint((string)hint);

			string result = "[";
			string sep = "";
			foreach(DefaultValue entry  in fundList)
			{
				result += sep+"{ \"index\": \""+entry.index.ToString()+"\", \"applicant\": \"" + jsonText(entry.Applicant) + "\", \"bic\": \"" + jsonText(entry.BIC) + "\", \"iban\": \"" + jsonText(entry.IBAN) + "\", \"creditorID\": \""+ jsonText(entry.CreditorID) + "\"}";
				sep = ", ";
			}
			result += "]";

			return result;
		}

		/// <summary>
		/// Records the working document in the recent-files list and redraws the start page if it
		/// is the one shown.
		/// </summary>
		private void updateRecent()
		{
			SEPASettings.update(doc);
			updateStartPage();
		}

		/// <summary>
		/// Lists the backups for a recent-file id as links that call loadBackup through
		/// window.external with the id and the backup file name. Each link is put in front of the
		/// previous ones, so the list shows the backups in reverse order. Without backups, an
		/// explanation is shown instead.
		/// </summary>
		public void showBackups(object id)
		{
			string idStr = (string) id;
			string options = "";
			BackupManager backupManager = new BackupManager(idStr);

			foreach (DateTime date in backupManager.backups )
			{
				// In the format, the backslash keeps the h in "Uhr" from being read as the hour
				// specifier, so the text Uhr is printed literally after the time.
				options = "<p style='text-align:center'><a class='action' onclick='window.external.loadBackup(\"" + idStr + "\",\"" + backupManager.DT2FileName(date) + "\");'>"+ date.ToString("dddd - dd.MM.yyyy - HH:mm:ss U\\hr") + "</a></p>" + options;
			}
			if (options.Length > 0)

				showMessageBox(
"<div class='backup-filelist'><div>Sie wollen eine alte Dateiversion wiederherstellen?</div>" +
"<div style='border-bottom:1px solid grey; padding-bottom:5px; margin-bottom:10px;'>Bitte klicken Sie dazu auf die gewünschte Version:</div>" +
"<div style='overflow:auto;'>" +
options +
"</div></div>", "right");
			else
				showMessageBox(
"<div class='backup-filelist'><div>SEPAmacher fertigt automatische Sicherheitskopien eines Verfahrens an</div>" +
"<div>Sobald Sicherheitskopien zur Verfügung stehen, können Sie sie hier abrufen</div>", "");
		}

		/// <summary>
		/// Saves the current document if it has changes, copies the backup over the file that the
		/// recent-file id refers to, installs a fresh empty document, and opens the restored file.
		/// If the open fails, the empty document stays the working one.
		/// </summary>
		public void loadBackup(object id, object filename)
		{
			string idStr = (string) id;
			string filenameStr = (string) filename;

			BackupManager backupManager = new BackupManager(idStr);
			string destPath = SEPASettings.getRecentFileDocPathByID(idStr);

			doc.saveIfDirty(false);

			backupManager.restoreBackup(destPath, filenameStr);

			doc = new SEPAmacherMainDocument(true);
			if (openDocument(destPath))
				wb.Navigate(new Uri(basePath + "auftraggeber.html"));
		}

		/// <summary>
		/// Acts only while the Start page is shown. Each recent file becomes a paragraph with three
		/// parts: a date link that opens its backups, a link whose href '?path' is caught by
		/// wb_Navigating, and a delete icon. onRemoveRecentFile relies on this child order.
		/// </summary>
		private void updateStartPage()
		{
			if ((wb.Document == null) || (wb.Document.Title != "Start")) return;

			// insert most recent Filepaths, Date, openRecent
			HtmlElement elem = wb.Document.GetElementById("OPENRECENT");
			// A Start page without this element counts as broken resources and throws.
			if (elem == null)
				throw new Exception("Could not find application link OPENRECENT");

			string cat = "";
			foreach (RecentFileData rfdt in SEPASettings.recFiles)
			{
				string path = rfdt.path;
				cat += "<p><a class='backupdate' style='cursor:pointer;' onclick='window.external.showBackups(\""+rfdt.id+"\");'>" + rfdt.lastUsed.ToString() + "</a>: <a class='recentfile' href='?" + path + "'>" + path + "</a> <span class='icon delete' style='display:inline-block; cursor:pointer;' title='Aus Liste entfernen und Sicherheitskopien löschen'></span></p>";
			}

			try
			{
				elem.InnerHtml = cat;
			} catch( Exception )
			{
			}

			// Every span in the list gets the remove handler; spans are written only as delete
			// icons here.
			foreach (object kid in elem.GetElementsByTagName("span"))
			{
				((HtmlElement)kid).Click += new HtmlElementEventHandler(this.onRemoveRecentFile);
			}
		}

		/// <summary>
		/// Common setup for every page: footer with the product and browser versions, the scripted
		/// page init, and navigation targets. Until the terms are accepted, the four navigation
		/// links lead to the terms page. After that, with no document path, three of them lead to a
		/// hint page instead.
		/// </summary>
		private void updatePage()
		{
			HtmlElement elem = wb.Document.GetElementById("FOOTER");

			if (elem != null)
				elem.InnerHtml = "<table width='100%'> " +
				"<tr> <td>SEPAmacher " +Application.ProductVersion.ToString() + 
				" <span id='RENDERENGINE'>(" + wb.Version +")</span>" +
				" by <a href='mailto:support@musterfirma.example'>M. Mustermann</a>, <a href='https://www.musterfirma.example' target='_blank'>Musterfirma.example</a>" + 
				"</td><td align='right'>" + 
				" Letzte Änderung: " + letzteAenderung + 
				"</td></tr></table>";

			initPageOnLoad();
			bool isDocumentFilePathAvailable = ((doc.docPath != null) && (doc.docPath != ""));

			if (!SEPASettings.EULA)
			{

				// es muss eine Nutzungsbedingung angezeigt werden

				elem = wb.Document.GetElementById("navVerfahren");
				if (elem != null)
					elem.SetAttribute("href", "nutzungsbedingungen.html");

				elem = wb.Document.GetElementById("navAuftraggeber");
				if (elem != null)
					elem.SetAttribute("href", "nutzungsbedingungen.html");

				elem = wb.Document.GetElementById("navTabelle");
				if (elem != null)
					elem.SetAttribute("href", "nutzungsbedingungen.html");

				elem = wb.Document.GetElementById("navSpeichern");
				if (elem != null)
					elem.SetAttribute("href", "nutzungsbedingungen.html");

			}
			else
			{
				// kein Verfahren gewählt ?
				if (!isDocumentFilePathAvailable)
				{
					//kein Verfahren -> hinweisseite anzeigen

					elem = wb.Document.GetElementById("navAuftraggeber");
					if (elem != null)  elem.SetAttribute("href", "hinweisverfahren.html");

					elem = wb.Document.GetElementById("navTabelle");
					if (elem != null)  elem.SetAttribute("href", "hinweisverfahren.html");

					elem = wb.Document.GetElementById("navSpeichern");
					if (elem != null)  elem.SetAttribute("href", "hinweisverfahren.html");

				}
			}
		}

		/// <summary>
		/// A value for a string between apostrophes in a script: backslashes and apostrophes escaped.
		/// </summary>
		private static string scriptText(string value)
		{
			return (value ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
		}

		private void updateInfoPage()
		{
			// The result is written back into the settings, so the replacement is applied once and
			// stays. The script then fills the page's global info object and calls initInfo. The
			// license lists are added only when a login response exists.
			SEPASettings.ServerLoginResponse = SEPASettings.ServerLoginResponse.Replace("\\\"", "&quot;");
			// workaround: the LoginResponse will contain a JSONObject, but does contain quotes as \" which needs replacement
			// before eval

			string evalString =
				"info.InstalledVersion='" + scriptText(SEPASettings.InstalledVersion) + "';" +
				"info.License='" + scriptText(SEPASettings.getLicense().getFamiliarName()) + "';" + 
				"info.LicenseShortName='" + scriptText(SEPASettings.getLicense().getShortName()) + "';" + 
				"info.LicensedBIC='" + scriptText(SEPASettings.getLicense().LicensedBIC) + "';" +
				"info.LicenseDescription='" + scriptText(SEPASettings.getLicense().getLicenseDescription()) + "';" + 
				"info.Connected=" + (SEPASettings.ProcessedServerInfo ? "true" : "false" ) + ";" +
				"info.ServerVersion='" + scriptText(SEPASettings.serverVersion) + "';" +
				"info.Title='" + scriptText(SEPASettings.Title) + "';" +
				"info.FirstName='" + scriptText(SEPASettings.FirstName) + "';" +
				"info.LastName='" + scriptText(SEPASettings.LastName) + "';" +
				"info.Institution='" + scriptText(SEPASettings.Institution) + "';" +
				"info.AssociatedBIC='" + scriptText(SEPASettings.AssociatedBIC) + "';" +
				"info.Email='" + scriptText(SEPASettings.Email) + "';" +
				"info.Street='" + scriptText(SEPASettings.Street) + "';" +
				"info.PLZ='" + scriptText(SEPASettings.PLZ) + "';" +
				"info.City='" + scriptText(SEPASettings.City) + "';" +
				"info.LoggedIn=" + (SEPASettings.LoggedIn ? "true" : "false") + "; " +
				( (SEPASettings.ServerLoginResponse.Length > 0) ? "var __srvresponse = JSON.parse('" + scriptText(SEPASettings.ServerLoginResponse) + "');" +
					"info.Licenses = __srvresponse.Licenses;" +
					"info.RequestedLicenses = __srvresponse.RequestedLicenses;" : "") +
				"info.InstitutionValidated=" + (SEPASettings.InstitutionValidated ? "true" : "false") + ";";

			object[] eval = { evalString };
			wb.Document.InvokeScript("eval", eval);
			wb.Document.InvokeScript("initInfo");
		}

		/// <summary>
		/// Sets a subset of the info fields on the Download page and then calls its initPage with
		/// the server news text.
		/// </summary>
		private void updateDownloadPage()
		{
			object[] news = { SEPASettings.serverNews };
			object[] data = {
								"info.InstalledVersion='" + scriptText(SEPASettings.InstalledVersion) + "';" +
								"info.License='" + scriptText(SEPASettings.getLicense().getFamiliarName()) + "';" +
				"info.Connected=" + (SEPASettings.ProcessedServerInfo ? "true" : "false") + ";" +
				"info.ServerVersion='" + scriptText(SEPASettings.serverVersion) + "';"
			};
			wb.Document.InvokeScript("eval", data);
			wb.Document.InvokeScript("initPage", news);
		}


		/// <summary>
		/// Once the terms are accepted, the Help page loses the terms text and shows a confirmation
		/// line in its place.
		/// </summary>
		private void updateHilfePage()
		{
			if (SEPASettings.EULA)
			{
				HtmlElement elem = wb.Document.GetElementById("NUTZUNGSBEDINGUNGEN");
				if (elem != null)
					elem.InnerHtml = "";

				elem = wb.Document.GetElementById("NUTZUNGSBEDINGUNGEN_VERWEIS");
				if (elem != null)
					elem.InnerHtml = "Die Nutzungsbedingungen wurden akzeptiert und die Speicherung von Lizenzdaten wurde eingewilligt!";
			}
		}


		/// <summary>
		/// Redraws the Auftraggeber fields. For each field, the change handler is detached before
		/// it is attached; the new delegates are equal, because they share target and method, so
		/// repeated redraws leave one handler per field. The first DIV beside a field shows its
		/// state, and SEPA_TITLE on the parent holds the message.
		/// </summary>
		private void updateAuftraggeberPage()
		{
			HtmlElement elem;
			HtmlElement elem2;

			elem = wb.Document.GetElementById("Name");
			elem.DetachEventHandler("onchange", new System.EventHandler(this.auftragNameChanged));
			elem.AttachEventHandler("onchange", new System.EventHandler(this.auftragNameChanged));
			elem.SetAttribute("value", doc.Name);
			elem2 = elem.Parent.GetElementsByTagName("DIV")[0];
			if (doc.isValidName())
			{
				elem.SetAttribute("className", "valid");
				elem2.SetAttribute("className", "inputok");
			}
			else {
				elem.SetAttribute("className","invalid");
				elem2.SetAttribute("className","inputerror");
				elem.Parent.SetAttribute("SEPA_TITLE", "Ungültiger Name");
			}

			// Bankvolumenlizenz -> LicensedBIC
			if (!SEPASettings.getLicense().AllowAnyCreditorBIC)
				doc.BIC = SEPASettings.getLicense().LicensedBIC;

			IBAN2007Identifier iban = new IBAN2007Identifier(doc.IBAN);
			bool bicValid = doc.isValidBIC();
			// With useOnlyGermanBankRecords set, a valid BIC must also be in the bank-code table,
			// and a valid IBAN must carry a known bank code; otherwise validity alone is enough.
			bool isValidBICGerman = (bicValid) && (!doc.useOnlyGermanBankRecords || (BLZChecker.ExistsBIC(doc.BIC)));

			bool ibanValid = (doc.isValidIBAN());
			bool isValidIBANGerman = ((ibanValid) && (!doc.useOnlyGermanBankRecords || (BLZChecker.ExistsBLZ(iban.BLZ))));

			elem = wb.Document.GetElementById("IBAN");
			elem.SetAttribute("value",IBAN2007Identifier.DisplayFriendlyIBAN(doc.IBAN));
			elem.DetachEventHandler("onchange", new System.EventHandler(this.auftragIBANChanged));
			elem.AttachEventHandler("onchange", new System.EventHandler(this.auftragIBANChanged));
			elem2 = elem.Parent.GetElementsByTagName("DIV")[0];
			if (isValidIBANGerman)
			{
				elem.SetAttribute("className", "valid");
				if (IBAN2007Identifier.isGerman(doc.IBAN))
				{
					if (BLZChecker.ExistsBLZ(iban.BLZ))	
						elem.SetAttribute("title", BLZChecker.GetByBLZ(iban.BLZ).KurzBez);
					else
						elem.SetAttribute("title", "Keine bekannte deutsche Bank");
				}
				else { 
					elem.SetAttribute("title", "Bank aus " + CountryInfo.SafeNameByIBAN(IBAN2007Identifier.getLaenderCode(doc.IBAN)));
				}
				elem2.SetAttribute("className", "inputok");
			}
			else {
				elem.SetAttribute("className","invalid");
				elem2.SetAttribute("className","inputerror");
				elem.SetAttribute("title", "");
				// A syntactically valid IBAN reaching this branch failed only the German-only
				// test, so the message names the country; the messages below cover IBANs that are
				// not valid.
				if (doc.isValidIBAN()) {
					if (IBAN2007Identifier.getLaenderCode(doc.IBAN).Length > 0)
					{
						elem.Parent.SetAttribute("SEPA_TITLE", "Bank aus " + CountryInfo.SafeNameByIBAN(doc.IBAN));
					} else
					{
						elem.Parent.SetAttribute("SEPA_TITLE", "Unbekannte IBAN");
					}
				} else { 
					BLZChecker.BLZData blzd = BLZChecker.GetUniqueByBLZ(iban.getBLZ());
					// Bankvolumenlizenz --> BIC !== LicensedBIC
					if (!SEPASettings.getLicense().AllowAnyCreditorBIC)
					{
						if (blzd == null)	
							elem.Parent.SetAttribute("SEPA_TITLE", "Unbehandelte Ausnahme: Mehrfach BLZs bei Bankvolumenlizenz");
						else if (doc.BIC != blzd.BIC)
							elem.Parent.SetAttribute("SEPA_TITLE", "Ihre Lizenz erlaubt nur die Nutzung von Konten der lizenzierten Bank");
						else
							elem.Parent.SetAttribute("SEPA_TITLE", "Unbehandelte Ausnahme: BICs identisch bei Bankvolumenlizenz");
					}
					else
					{
						elem.Parent.SetAttribute("SEPA_TITLE", "Falsche IBAN Schreibweise");
					}
				}
			}

			elem = wb.Document.GetElementById("BIC");
			elem.SetAttribute("value",doc.BIC);
			elem.DetachEventHandler("onchange", new System.EventHandler(this.auftragBICChanged));
			elem.AttachEventHandler("onchange", new System.EventHandler(this.auftragBICChanged));
			elem2 = elem.Parent.GetElementsByTagName("DIV")[0];
			// Same scheme as the IBAN: a known German BIC shows the bank's short name, and a
			// foreign one shows its country.
			if (isValidBICGerman)
			{
				elem.SetAttribute("className", "valid");
				if (BICIdentifier.isGerman(doc.BIC))
				{
					if (BLZChecker.ExistsBIC(doc.BIC))	
						elem.SetAttribute("title", BLZChecker.GetByBIC(doc.BIC).KurzBez);
					else
						elem.SetAttribute("title", "Keine bekannte deutsche Bank");
				}
				else 
				{ 
					elem.SetAttribute("title", "Bank aus " + CountryInfo.SafeNameByBIC(doc.BIC));
				}				
				elem2.SetAttribute("className", "inputok");
			}
			else {
				elem.SetAttribute("className","invalid");
				elem2.SetAttribute("className","inputerror");
				elem.SetAttribute("title", "");
				if (doc.isValidBIC()) {
					if (BICIdentifier.getLaenderCode(doc.BIC).Length > 0)
					{
						elem.Parent.SetAttribute("SEPA_TITLE", "Bank aus " + CountryInfo.SafeNameByBIC(doc.BIC));
					}
					else
					{
						elem.Parent.SetAttribute("SEPA_TITLE", "Unbekannte BIC");
					}
				} else {
					elem.Parent.SetAttribute("SEPA_TITLE", "Falsche BIC Schreibweise");
				}
			}

			elem = wb.Document.GetElementById("CreditorID");
			elem.SetAttribute("value",doc.CreditorID);
			elem.DetachEventHandler("onchange", new System.EventHandler(this.auftragCreditorIDChanged));
			elem.AttachEventHandler("onchange", new System.EventHandler(this.auftragCreditorIDChanged));
			elem2 = elem.Parent.GetElementsByTagName("DIV")[0];
			if (doc.isValidCreditorID())
			{
				elem.SetAttribute("className", "valid");
				elem2.SetAttribute("className", "inputok");
			}
			else {
				elem.SetAttribute("className","invalid");
				elem2.SetAttribute("className","inputerror");
				elem.Parent.SetAttribute("SEPA_TITLE", "Ungültige Gläubiger ID");
			}

			// The page's initAuftraggeber expects, in this order: transfers allowed by the
			// license, transaction type, German-only flag and unique-mandate check.
			object[] eval = {
								SEPASettings.getLicense().AllowUeberweisung,
								doc.TransactionType,
								doc.useOnlyGermanBankRecords,
								doc.checkUniqueMandat,
			};
			wb.Document.InvokeScript("initAuftraggeber",eval);
		}

		/// <summary>
		/// Passes the source name and the import mode to the page, where "all" or "ignorewrong"
		/// mirrors importAllRecords, and lets the table editor render into the container.
		/// </summary>
		private void updateTabelleeinlesenPage()
		{
			object[] eval = { doc.getImportSourceName(), doc.importAllRecords ? "all" : "ignorewrong" };
			wb.Document.InvokeScript("init", eval);

			HtmlElement elem = wb.Document.GetElementById("data-edit-table-container");

			dataTableEditor.displayTable(elem, doc);
		}

		private void onRemoveRecentFile(object sender, EventArgs e)
		{
			HtmlElement pe = ((HtmlElement)sender);
			// The second child of the paragraph built in updateStartPage is the file link, whose
			// text is the path.
			string path = pe.Parent.Children[1].InnerText;
			SEPASettings.remove(path);
			updateStartPage();
		}

		/// <summary>
		/// Page script entry point, forwarded unchanged to the table editor, as are the two that
		/// follow.
		/// </summary>
		public void onFillTableDownwards(int index, string name, string value)
		{
			dataTableEditor.onFillTableDownwards(index, name, value);
		}

		public void onRecordEdited(int index, string name, string value)
		{
			dataTableEditor.onRecordEdited(index, name, value);
		}

		public void onFilterChanged(string filter)
		{
			dataTableEditor.onFilterChanged(filter);
		}

		/// <summary>
		/// Appends one OPTION per pair, with the key as value and the value as text, and marks the
		/// option whose key equals selected.
		/// </summary>
		private void createSelector(HtmlElement parent, Dictionary<string, string> selectors, string selected)
		{
			foreach (KeyValuePair<string, string> pair in selectors)
			{
				HtmlElement elem = this.wb.Document.CreateElement("OPTION");
				elem.SetAttribute("value", pair.Key);
				if (pair.Key == selected)
					elem.SetAttribute("selected", "selected");
				elem.InnerText = pair.Value;

				parent.AppendChild(elem);
			}
		}

		/// <summary>
		/// Builds the SEPA file table, clamps the execution date, sends the license flags and the
		/// document state to the page, and calls its init.
		/// </summary>
		private void updateSpeichernPage()
		{
			HtmlElement elem = wb.Document.GetElementById("SEPARECORDTABLE");

			if (elem != null)
			{
				SEPAFileListTable table = new SEPAFileListTable(this);
				table.create(elem);
			}


			// Set Values

			elem = wb.Document.GetElementById("AUSFUEHRDATUM");
			if (elem != null)
			{
				// Earliest date: tomorrow for a fast transaction, otherwise today+3. On day T, a
				// normal transaction set to T+1 is moved to T+3. The clamped date is not saved
				// here.
				DateTime earliestFastTransaction = DateTime.Today.AddDays(
					doc.isFastTransaction() ? 1 : 3
				);
				// Mindestdatum: bei Eiltransaktion morgen, sonst in 3 Tagen
				if (doc.ausfuehrDatum < earliestFastTransaction)
					doc.ausfuehrDatum = earliestFastTransaction;

				elem.AttachEventHandler("onchange", new System.EventHandler(this.ausfuehrDatumChanged));
				updateAusfuehrDatum();
			}

			object[] eval = {"var info = new Object(); " +
					"info.allowInstructionPriority="+(SEPASettings.getLicense().AllowInstructionPriority?"true":"false")+";" +
					"info.allowTransactionMode="+(SEPASettings.getLicense().AllowTransactionSelection?"true":"false")+";" +
					"info.allowAutomaticLastschrift="+(SEPASettings.getLicense().AllowAutomatikLastschrift?"true":"false")+";"};
			wb.Document.InvokeScript("eval", eval);
			string ibanLaender = IBAN2007Identifier.getLaenderCode(doc.IBAN);
			string tMode = doc.TransactionMode.ToString();
			// Outside direct debit, priority HIGH is shown as "instrprty", reversing the mapping
			// in TransactionModeChanged.
			if ((doc.TransactionType != "LASTSCHRIFT_EINZUGSERMAECHTIGUNG") && (doc.InstructionPriority == "HIGH"))
				tMode = "instrprty";

			// Argument order expected by the page's init: validity (debtor in transfer mode,
			// creditor otherwise), type label, debit type, file version, batch booking, mode, IBAN
			// country code, category purpose, and an empty value.
			object[] eval2 = {
								doc.isUeberweisungsMode() ? doc.isValidDebitor() : doc.isValidCreditor(),
								doc.TransactionType == "LASTSCHRIFT_EINZUGSERMAECHTIGUNG" ? "Lastschrift" : "Überweisung",
								doc.ausfuehrArt.ToString(),
								doc.SEPAFileVersion.ToString(),
								doc.BatchBooking.ToString(),
								tMode,
								ibanLaender,
								doc.CategoryPurpose.ToString(),
								""
			};
			wb.Document.InvokeScript("init",eval2);
		}

		private void wb_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
		{
		}

		/// <summary>
		/// Runs after every page load. On the first one, the starter update is installed. Then the
		/// common page setup runs, and the method matching the page title fills the page; titles
		/// must match the HTML title texts exactly.
		/// </summary>
		private void wb_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
		{

			if (!SEPAStarterVersionChecked)
			{
				SEPAStarterVersionChecked = true; // don't check (for update) again
				string updateStarterPath = SEPAmacher.SEPASettings.KernelInstallFolder + "\\starter.update";
				if (System.IO.File.Exists(updateStarterPath))
				{
					if (System.IO.File.Exists(SEPAmacher.SEPASettings.StarterInstallPath))
					{
						var newStarter = FileVersionInfo.GetVersionInfo(updateStarterPath);
						var curStarter = FileVersionInfo.GetVersionInfo(SEPAmacher.SEPASettings.StarterInstallPath);

						if ((newStarter.FileMajorPart > curStarter.FileMajorPart)
						|| ((newStarter.FileMajorPart == curStarter.FileMajorPart) && (newStarter.FileMinorPart > curStarter.FileMinorPart))
						|| ((newStarter.FileMajorPart == curStarter.FileMajorPart) && (newStarter.FileMinorPart == curStarter.FileMinorPart) && (newStarter.FileBuildPart > curStarter.FileBuildPart))
						|| ((newStarter.FileMajorPart == curStarter.FileMajorPart) && (newStarter.FileMinorPart == curStarter.FileMinorPart) && (newStarter.FileBuildPart == curStarter.FileBuildPart) && (newStarter.FilePrivatePart > curStarter.FilePrivatePart))) {
							System.IO.File.Copy(updateStarterPath, SEPAmacher.SEPASettings.StarterInstallPath, true);
						}
					}
					else
					{
						System.IO.File.Copy(updateStarterPath, SEPAmacher.SEPASettings.StarterInstallPath, true);
					}
				}
			} 

			if (wb.DocumentTitle != "Tabelle") doc.deletePreparedRecords(); // Noch eingelesene Datensätze prüfen und beobachten bzw. verwerfen

			updatePage();

			if (wb.DocumentTitle == "Start")
				updateStartPage();
			else if (wb.DocumentTitle == "Auftraggeber")
				updateAuftraggeberPage();
			else if (wb.DocumentTitle == "Tabelle")
				updateTabelleeinlesenPage();
			else if (wb.DocumentTitle == "Speichern")
				updateSpeichernPage();
			else if (wb.DocumentTitle == "Hilfe")
				updateHilfePage();
			else if (wb.DocumentTitle == "Info")
				updateInfoPage();
			else if (wb.DocumentTitle == "Download")
				updateDownloadPage();

			// Turns screen updates back on; wb_Navigating turned them off.
			wb.allowScreenUpdate = true;
		}

		/// <summary>
		/// Accepts lastLoadedDoc only if its member count fits the license maximum and, in transfer
		/// mode, the license allows transfers. Otherwise the page reports the license failure and
		/// doc stays unchanged. Returns false when nothing was loaded.
		/// </summary>
		private bool setWorkingDocument()
		{
			// Update MaxMitglied Fehlermeldung
			if (lastLoadedDoc != null)
			{
				if ((lastLoadedDoc.getMitgliedsCount() > SEPASettings.getLicense().MaxMitgliedCount) 
					|| ((lastLoadedDoc.isUeberweisungsMode()) && (!SEPASettings.getLicense().AllowUeberweisung)))
				{
					wb.Document.InvokeScript("fileLoadFailedLicense");
				} else
				{
					doc = lastLoadedDoc;
					updateRecent();
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Saves the current document if it has changes, then reads the file. A missing file shows
		/// a message. Result 1 marks an old DTAUS file: the dialog's link leads to DTAUSCONVERSION,
		/// which relies on lastLoadedDoc from this read. Only an accepted document gives true.
		/// </summary>
		private bool openDocument(string path)
		{
			doc.saveIfDirty(false);

			lastLoadedDoc = null;

			if (!File.Exists(path))
			{
				showMessageBox("Die Datei befindet sich nicht mehr an dem bezeichneten Ort. Sie konnte nicht gefunden werden!", "");
			} else
			{

				int result = SEPAmacherDocumentFactory.readDocSafe(path, out lastLoadedDoc);
				if (result == 1)
				{
					object[] messageBoxParameters = {
						"<p>Offensichtlich möchten Sie eine alte DTAUS-Datei laden!</p>"+
						"<p>Um die Daten im SEPAmacher zu nutzen, müssen Sie diese zunächst in einer neuen SEPAmacher Datei speichern</p>"+
						"<p>Wählen Sie dazu <a class='action' href='DTAUSCONVERSION.html'>den neuen Dateinamen</a> der SEPAmacher-Datei!</p>",
						400,150
					};
					wb.Document.InvokeScript("showDialog", messageBoxParameters);
				} 
				else if (lastLoadedDoc != null)
				{
					return setWorkingDocument();
				}
			}

			return false;
		}

		/// <summary>
		/// On success the Speichern page is reloaded, so the new file appears in its list. On
		/// failure, the hint depends on the mode; the direct-debit hint also names the debit type
		/// and the date.
		/// </summary>
		private void saveSEPAFile(string path)
		{
			if (doc.createSEPARecord(path))
			{
				wb.Navigate(new Uri(basePath + "speichern.html"));
			} else if (doc.isUeberweisungsMode())
			{
				showMessageBox("<p>Es wurde keine Datei erzeugt!</p>"+
				"<p>Überprüfen Sie die eingegebenen Kunden-/Mitgliedsdaten.</p>"
				);
			} else
			{
				showMessageBox("<p>Es wurde keine Datei erzeugt!</p>"+
					"<p>Überprüfen Sie die eingegebenen Kunden-/Mitgliedsdaten und "+
					"die Einstellungen zur Ausführungsart und zum Ausführungsdatum.</p>"+
					"<p>Achten Sie insbesondere auf die korrekte Eingabe des Erstlastschriftsdatums!</p>"
				);
			}
		}

		/// <summary>
		/// Turns page clicks into commands. The action is the last URL segment without its
		/// extension: .../GUI/NEW.html gives NEW, and .../GUI/start.html gives start, which reaches
		/// the default case and loads normally. Screen updates stay off while the handler runs.
		/// </summary>
		private void wb_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
		{
			wb.allowScreenUpdate = false;

			String action = "#";
			String filename = "#";

			if (e.Url.Segments.Length > 0)
			{
				action = e.Url.Segments[e.Url.Segments.Length - 1];
				filename = e.Url.ToString();

				if (action.IndexOf('.') >= 0)
					action = action.Substring(0, action.IndexOf('.'));


				if (filename.Contains("?"))
				{
					// Recent-file links use href='?path': the text after '?' is the file path,
					// with slashes turned back into backslashes.
					filename = filename.Substring(filename.IndexOf("?") + 1);
					filename = filename.Replace('/', '\\');
					e.Cancel = true; //cancel the current event
					if (openDocument(filename))
						wb.Navigate(new Uri(basePath + "auftraggeber.html"));
				}
				else
				{
					// Every navigation is cancelled first; only the default case lets real pages
					// load.
					e.Cancel = true; //cancel the current event
					switch (action)
					{
						case "NEW":
							if (saveFileDialogVerfahren.ShowDialog() == DialogResult.OK)
							{
								// The old document is saved first. The fresh document gets the
								// chosen path and is saved right away, so the file exists before
								// it is added to the recent list.
								doc.saveIfDirty(false);
								doc = new SEPAmacherMainDocument(true);
								doc.docPath = saveFileDialogVerfahren.FileName;
								doc.saveSmart();
								updateRecent();
								wb.Navigate(new Uri(basePath + "auftraggeber.html"));
							}
							break;

						case "DTAUSCONVERSION":
							if (saveFileDialogSEPAOnly.ShowDialog() == DialogResult.OK)
							{
								// Gives the DTAUS document from the last openDocument its new
								// .sepam path and submits it to the license check; the page
								// changes whatever the check returns.
								lastLoadedDoc.docPath = saveFileDialogSEPAOnly.FileName;
								setWorkingDocument();
								wb.Navigate(new Uri(basePath + "auftraggeber.html"));
							}
							break;

						case "OPEN":
							if ((openFileDialogVerfahren.ShowDialog() == DialogResult.OK) && openDocument(openFileDialogVerfahren.FileName))
								wb.Navigate(new Uri(basePath + "auftraggeber.html"));
							break;

						case "OPENDTAUS":
							if ((openFileDialogDTAUSVerfahren.ShowDialog() == DialogResult.OK) && openDocument(openFileDialogDTAUSVerfahren.FileName))
								wb.Navigate(new Uri(basePath + "auftraggeber.html"));
							break;

						case "SELECTTABLEAPPENDFILE":
							browseSourceTable(false);
							break;

						case "SELECTTABLEREPLACEFILE":
							browseSourceTable(true);
							break;

						case "SELECTEXPORTCSV":
							if (saveFileDialogCSV.ShowDialog() == DialogResult.OK)
								doc.exportCSV(saveFileDialogCSV.FileName);
							break;

						case "SELECTPRINTTABLE":
							printEngine.printDocumentData();
							break;

						case "AUTOMATICMANDAT":
						{
							doc.autoMandat();
							updateTabelleeinlesenPage();
						} break;

						case "CREATESEPARECORDDESKTOP":
							{
								// Always writes SEPA.xml on the desktop, without a dialog.
								string destPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\" + "SEPA.xml";
								saveSEPAFile(destPath);
							}
							break;

						case "CREATESEPARECORD":
							{
								SaveFileDialog saveSEPAFileDialog = new SaveFileDialog();
								saveSEPAFileDialog.DefaultExt = "xml";
								// The default name is the current date as six digits (year, month,
								// day) followed by SEPA.xml. The dialog starts in the last XML
								// folder or, if that folder no longer exists, in the document's
								// folder.
								saveSEPAFileDialog.FileName = DateTime.Now.ToString("yyMMdd") + "SEPA.xml";
								saveSEPAFileDialog.Filter = "xml Dateien|*.xml|Alle Dateien|*.*";
								if (!Directory.Exists(doc.lastXMLDest))
								{
									FileInfo fi = new FileInfo(doc.docPath);
									doc.lastXMLDest = fi.DirectoryName;
								}
								saveSEPAFileDialog.InitialDirectory = doc.lastXMLDest;

								if (saveSEPAFileDialog.ShowDialog() == DialogResult.OK)
								{
									saveSEPAFile(saveSEPAFileDialog.FileName);
									FileInfo fn = new FileInfo(saveSEPAFileDialog.FileName);
									// The chosen folder is remembered even when saveSEPAFile
									// reported that no file was created.
									doc.lastXMLDest = fn.DirectoryName;
								}
							}
							break;

						case "REPEATIMPORTCSV":
							Application.UseWaitCursor = true;
							try
							{
								doc.importSourceAgain(excelImporter);
							}
							catch (Exception exp)
							{
								MessageBox.Show(exp.Message, "Laden der Quelltabelle fehlgeschlagen");
							}
							updateTabelleeinlesenPage();
							Application.UseWaitCursor = false;
							break;

						case "ACCEPTCONDITIONS":
							// Accepting the terms sets the flag in the settings and returns to the
							// start page, which updatePage then fills with real navigation
							// targets.
							SEPASettings.EULA = true;
							wb.Navigate(new Uri(basePath + "start.html"));
							break;

						case "DELETEALL":
							doc.saveSmart();
							// The bulk commands set one flag on every member and reload the table
							// page, which redraws from the document.
							for (int i = 0; i < doc.getMitgliedsCount(); i++)
								doc.Mitglieder[i].Deleted = true;
							wb.Navigate(new Uri(basePath + "tabelle.html"));
							break;

						case "NODELETEALL":
							for (int i = 0; i < doc.getMitgliedsCount(); i++)
								doc.Mitglieder[i].Deleted = false;
							wb.Navigate(new Uri(basePath + "tabelle.html"));
							doc.saveSmart();
							break;

						case "USEALL":
							for (int i = 0; i < doc.getMitgliedsCount(); i++)
								doc.Mitglieder[i].Enabled = true;
							wb.Navigate(new Uri(basePath + "tabelle.html"));
							doc.saveSmart();
							break;

						case "NOUSEALL":
							for (int i = 0; i < doc.getMitgliedsCount(); i++)
								doc.Mitglieder[i].Enabled = false;
							wb.Navigate(new Uri(basePath + "tabelle.html"));
							doc.saveSmart();
							break;

						default:
							// Not a command: the cancel is undone, so the page loads.
							e.Cancel = false;
							break;
					}
				}
			}

			wb.allowScreenUpdate = true;
		}

		/// <summary>
		/// Unsaved changes are written when the window closes.
		/// </summary>
		private void SEPAmacher_FormClosing(object sender, FormClosingEventArgs e)
		{
			doc.saveIfDirty(false);
		}

		private void wb_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			// F5 does a full refresh and then always goes back to the start page instead of
			// staying on the current one.
			if (e.KeyCode == Keys.F5)
			{ 
				wb.Refresh( System.Windows.Forms.WebBrowserRefreshOption.Completely );
				wb.Navigate(new Uri(basePath+"start.html"));
			}
		}

		/// <summary>
		/// Shows the new-version hint if the server reported a version, otherwise the news hint if
		/// news exist. The license line is the license name, plus " lizensiert für" and the
		/// institution when one is set, plus " - angemeldet" while logged in.
		/// </summary>
		public void updateHints()
		{
			object[] ui = new object[1];
			if (SEPASettings.serverVersion.Length > 0)
			{
				ui[0] = "Neue Version " + SEPASettings.serverVersion + " verfügbar";
				wb.Document.InvokeScript("updateInfoHint", ui);
			}
			else if (SEPASettings.serverNews.Length > 0)
			{
				ui[0] = "Aktuelle Informationen von Musterfirma verfügbar";
				wb.Document.InvokeScript("updateInfoHint", ui);
			}

			string txt = "";
			if (SEPASettings.Institution.Length != 0) 
				txt = SEPASettings.getLicense().getFamiliarName() + " lizensiert für " + SEPASettings.Institution;
			else
				txt = SEPASettings.getLicense().getFamiliarName();
			
			if (SEPASettings.LoggedIn)
				txt += " - angemeldet";

			ui[0] = txt;
			wb.Document.InvokeScript("updateLicenseHint", ui);
		}

		/// <summary>
		/// Called from script with the server reply. Setting ProcessedServerInfo stops
		/// initPageOnLoad from asking again on later pages, and a non-empty license string marks
		/// the institution as validated.
		/// </summary>
		public void processServerResponse(object news, object downloadversion, object license)
		{
			SEPASettings.ProcessedServerInfo = true;
			SEPASettings.serverVersion = (string)downloadversion;
			SEPASettings.serverNews = (string)news;
			SEPASettings.LicenseString = (string)license;

			if (SEPASettings.LicenseString.Length > 0)
				SEPASettings.InstitutionValidated = true;

			updateHints();
			// updates automaticall InfoPage if openend.
			if (wb.DocumentTitle == "Info")
				updateInfoPage();
		}

		/// <summary>
		/// Stores the user data, saves the settings and calls initPage, which clears
		/// ProcessedServerInfo so the server is queried again.
		/// </summary>
		public void updateUserData(object institution, object anrede, object vorname, object nachname, object email, object street, object plz, object city)
		{
			SEPASettings.LastName = (string)nachname;
			SEPASettings.FirstName = (string)vorname;
			SEPASettings.Email = (string)email;
			SEPASettings.Institution = (string)institution;
			SEPASettings.Title = (string)anrede;
			SEPASettings.Street = (string)street;
			SEPASettings.PLZ = (string)plz;
			SEPASettings.City = (string)city;
			SEPASettings.InstitutionValidated = true;
			SEPASettings.save();
			initPage();
		}

		public void updateUserPassword(object password)
		{
			// Kept in the settings object; chooseLicense and changeUser send it later.
			SEPASettings.Password = (string)password;
		}

		public void logoffUser()
		{
			SEPASettings.LoggedIn = false;
			SEPASettings.Password = String.Empty;
			initPageOnLoad();
		}

		public void loginUser(object responseText)
		{
			SEPASettings.LoggedIn = true;
			// Kept for updateInfoPage, which reads the license lists from it.
			SEPASettings.ServerLoginResponse = (string) responseText;
		}


		/// <summary>
		/// Each server request is a body of name=value pairs joined by &amp; and handed, with the
		/// target address and a mode tag, to the page function connect2Server, which performs the
		/// request. The same pattern is used by the methods that follow.
		/// </summary>
		public void processUserLogin(object institution, object password)
		{
			string request = "Institution=" + (string)institution +
					"&Cookie=" + SEPASettings.Cookie +
					"&pw=" + (string)password;
			object[] webrequest = {
									"https://www.musterfirma.example/SEPAmacher/loginSEPAMacher.php",
									request,
									"login"
								  };
			// The password is stored before the request is sent, so chooseLicense can use it
			// afterwards.
			SEPASettings.Password = (string)password;
			wb.Document.InvokeScript("connect2Server", webrequest);

		}

		public void chooseLicense(object institution, object licenseid)
		{
			string request = "Institution=" + (string)institution +
				"&Cookie=" + SEPASettings.Cookie +
				"&pw=" + SEPASettings.Password +
				"&License=" + (string)licenseid;
			object[] webrequest = {
				"https://www.musterfirma.example/SEPAmacher/chooseLicenseSEPAMacher.php",
				request,
				"chooselicense"
			};
			wb.Document.InvokeScript("connect2Server", webrequest);
		}

		public void registerUser(object institution, object anrede, object vorname, object nachname, object email, object password, object street, object plz, object city)
		{
			string request = "mode=add" +
				"&Cookie=" + SEPASettings.Cookie +
				"&Institution=" + (string)institution +
				"&Title=" + (string)anrede +
				"&FirstName=" + (string)vorname +
				"&LastName=" + (string)nachname +
				"&Email=" + (string)email +
				"&pw=" + password +
				"&Street=" + (string)street +
				"&PLZ=" + (string)plz +
				"&City=" + (string)city;
			object[] webrequest = {
				"https://www.musterfirma.example/SEPAmacher/registerSEPAMacher.php",
				request,
				"register"
			};
			wb.Document.InvokeScript("connect2Server", webrequest);
		}

		public void changeUser(object institution, object anrede, object vorname, object nachname, object email, object street, object plz, object city)
		{
			string request = "mode=update" +
				"&Cookie=" + SEPASettings.Cookie +
				"&Institution=" + (string)institution +
				"&Title=" + (string)anrede +
				"&FirstName=" + (string)vorname +
				"&LastName=" + (string)nachname +
				"&Email=" + (string)email +
				"&pw=" + SEPASettings.Password +
				"&Street=" + (string)street +
				"&PLZ=" + (string)plz +
				"&City=" + (string)city;
			object[] webrequest = {
				"https://www.musterfirma.example/SEPAmacher/registerSEPAMacher.php",
				request,
				"change"
			};
			wb.Document.InvokeScript("connect2Server", webrequest);

		}

		public void resetUserPW(object institution, object email)
		{
			string request = "mode=resetpw" +
				"&Institution=" + (string)institution +
				"&Email=" + (string)email;
			object[] webrequest = {
				"https://www.musterfirma.example/SEPAmacher/registerSEPAMacher.php",
				request,
				"resetPW"
			};
			wb.Document.InvokeScript("connect2Server", webrequest);
		}

		public void changeUserPW(object oldPassword, object newPassword)
		{
			string request = "mode=updatepw" +
				"&Institution=" + SEPASettings.Institution +
				"&pw=" + (string)oldPassword +
				"&newpw=" + (string)newPassword;
			object[] webrequest = {
				"https://www.musterfirma.example/SEPAmacher/registerSEPAMacher.php",
				request,
				"changePW"
			};
			wb.Document.InvokeScript("connect2Server", webrequest);

		}


		public void buySEPA(object version, object institution, object password)
		{
			string request = "Cookie=" + SEPASettings.Cookie +
				"&Institution=" + (string)institution +
				"&pw=" + (string)password +
				"&Version=" + (string)version +
				"&AssocBIC=" + SEPASettings.AssociatedBIC;
			object[] webrequest = {
									"https://www.musterfirma.example/SEPAmacher/buySEPAMacher.php",
									request,
									"buy"
								  };
			wb.Document.InvokeScript("connect2Server", webrequest);

		}

		public void updateCSS()
		{
			// Hands the license's custom stylesheet text to the page's updateCSS.
			object[] eval = { (SEPASettings.getLicense().CustomizedCSS != "") ? SEPASettings.getLicense().CustomizedCSS : "" };
			wb.Document.InvokeScript("updateCSS", eval);
		}

		/// <summary>
		/// Clearing the flag makes initPageOnLoad contact the update server again.
		/// </summary>
		public void initPage()
		{
			SEPASettings.ProcessedServerInfo = false;
			initPageOnLoad();
		}

		/// <summary>
		/// Runs the page's own init, refreshes the hints and the stylesheet, and, unless a server
		/// reply has already been processed, asks the page to contact the update server with
		/// cookie, version, license, session and institution.
		/// </summary>
		private void initPageOnLoad()
		{
			wb.Document.InvokeScript("initPageOnLoad");
			updateHints();
			updateCSS();

			if (!SEPASettings.ProcessedServerInfo)
			{
				object[] info = { "https://www.musterfirma.example/SEPAmacher/updateInfo.php", "cookie=" + SEPASettings.Cookie + "&version=" + SEPASettings.InstalledVersion + "&license=" + SEPASettings.LicenseString + "&session=" + SEPASettings.SessionCookie + "&institution=" + SEPASettings.Institution };
				wb.Document.InvokeScript("connect2UpdateServer", info);
			}
		}
		
		/// <summary>
		/// Downloads the version the server last reported.
		/// </summary>
		public void downloadNewVersion()
		{
			Downloader dl = Downloader.getDownloader(this);
            dl.downloadVersion(SEPASettings.serverVersion);
		}

		/// <summary>
		/// Copies five settings values into the installer settings, creates the installer on the
		/// desktop and passes the file name to the page's onCreatedOfflineInstaller.
		/// </summary>
		public void createOfflineInstaller()
		{
			OfflineInstallerSettings config = new OfflineInstallerSettings();

			config.Cookie = SEPASettings.Cookie;
			config.LicenseString = SEPASettings.LicenseString;
			config.Institution = SEPASettings.Institution;
			config.InstitutionValidated = SEPASettings.InstitutionValidated;			
			config.AssociatedBIC = SEPASettings.AssociatedBIC;

			OfflineInstaller installer = new OfflineInstaller();
			string fileName = installer.CreateOnDesktop(config, Application.ProductVersion.ToString());

			object[] eval = { fileName };
			wb.Document.InvokeScript("onCreatedOfflineInstaller", eval);
		}

	}
}
