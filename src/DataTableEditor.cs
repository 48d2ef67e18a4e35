/*
 * Renders the member records of a SEPAmacherMainDocument as an editable, paged, filterable and
 * sortable HTML table inside a WinForms WebBrowser, and writes edits from that table back into the
 * document. displayTable stores the document and container and calls update. update rebuilds the
 * filter summary, the view-mode and page buttons, the header, up to 50 data rows and one trailing
 * empty row, then attaches click handlers to the new elements. Changes go through
 * Commands.Manager.doIt with command objects, and the affected cells and row classes are then
 * patched in place without a full rebuild. displayedMitglieder links each rendered row id to its
 * record and is refilled on every update; onRecordEdited uses it to refresh other rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Net;

namespace SEPAmacher
{
    public class DataTableEditor
    {
        /// <summary>
        /// The integer values are written into each view button's viewmode attribute and parsed
        /// back by onTableViewModeChangeHit, so they must match that cast.
        /// </summary>
        private enum VIEWMODE { VIEW_MANDATINFO = 0, VIEW_KTOINFO = 1, VIEW_AUFTRAGINFO = 2 } 

        /// <summary>
        /// Null until displayTable runs; nearly every method dereferences it, so displayTable must
        /// be called first.
        /// </summary>
        private SEPAmacherMainDocument doc = null;
        /// <summary>
        /// The rendered table element, taken from the container after each rebuild; onRecordEdited
        /// uses its Document to find rows by their id.
        /// </summary>
        private HtmlElement table = null;
        private HtmlElement tableContainer = null;
        /// <summary>
        /// One entry per record rendered by the last update, in render order, plus any row added by
        /// editing the trailing empty row.
        /// </summary>
        private List<MitgliedsReferenzen> displayedMitglieder;

        private int displayPage; // Anzeigeseite des Mitgliedsstamms
        private VIEWMODE dataTableViewMode = VIEWMODE.VIEW_AUFTRAGINFO; // Art der Anzeige
        /// <summary>
        /// The name attribute of the last clicked sortable header; while it matches no header, no
        /// header gets the sortasc or sortdesc class.
        /// </summary>
        private String sortKey = "";
        /// <summary>
        /// Set by onFilterChanged from the radio spans, which send "all", "valid" or "invalid".
        /// </summary>
        private String filter = "all";
        private bool sortDesc = false;
        /// <summary>
        /// Number of records that pass the filter. It is recomputed only when getCtrlSumHTML is
        /// called with reset true. It drives the page count in update and decides which filter
        /// radio is rendered as checked.
        /// </summary>
        private int filteredDataCount = 0;
        /// <summary>
        /// True only while onFillTableDownwards is running, so onRecordEdited also copies the new
        /// value into the records that follow.
        /// </summary>
        private bool filldownwards = false;

        /// <summary>
        /// Pairs a row id, which is the record's document index, with the record object shown in
        /// that row.
        /// </summary>
        private class MitgliedsReferenzen
        {
            public Mitgliedsdaten md;
            public int id;
            public MitgliedsReferenzen(int index, Mitgliedsdaten md)
            {
                this.id = index;
                this.md = md;
            }
        }

        public DataTableEditor()
        {
            this.displayPage = 0;
            this.displayedMitglieder = new List<MitgliedsReferenzen>();
        }

        /// <summary>
        /// Matches by object identity, not by value, and replaces only the first match. The row
        /// entry then points at the edited record that is passed to CmdChangeData.
        /// </summary>
        private void replaceMitgliedsDataReference(Mitgliedsdaten org, Mitgliedsdaten replace)
        {
            foreach(MitgliedsReferenzen m in this.displayedMitglieder)
            {
                if (m.md == org)
                {
                    m.md = replace;
                    break;
                }             
            }
        }

        /// <summary>
        /// Called by getTableRow for each rendered record and by onRecordEdited when a record is
        /// added from the empty row.
        /// </summary>
        private void addMitgliedsDataReference(int index, Mitgliedsdaten md)
        {
            this.displayedMitglieder.Add(new MitgliedsReferenzen(index, md));
        }

        /// <summary>
        /// Resets the page to the first page, but keeps the filter, sort key and view mode from
        /// earlier calls.
        /// </summary>
        public void displayTable(HtmlElement tableContainer, SEPAmacherMainDocument doc)
        {
            this.doc = doc;
            this.tableContainer = tableContainer;
            this.displayPage = 0;
            update();
        }

        /// <summary>
        /// The CTRLSUM element is looked up in the container's document; update does not create it.
        /// </summary>
        private void updateCtrlSum(Boolean resetFilteredCount)
        {
            this.tableContainer.Document.GetElementById("CTRLSUM").InnerHtml = this.getCtrlSumHTML(resetFilteredCount);
        }

        /// <summary>
        /// Builds the radio-style filter choices. The invalid count is the total minus the valid
        /// count, so 10 records with 7 valid give 3 invalid. A choice is rendered checked, with its
        /// click suppressed, only when it is the active filter and filteredDataCount still equals
        /// that choice's count. Otherwise it is a clickable span that calls onFilterChanged through
        /// window.external.
        /// </summary>
        private String getCtrlSumHTML(Boolean resetFilteredCount)
        {
            int countValid = 0;
            // ctrlSum is in cents; the text below divides by 100 and formats with two decimals, so
            // 12345 becomes 123.45 using the current culture's decimal separator.
            int ctrlSum = this.doc.calcValidCtrlSumInCent(out countValid);
            int countInvalid = this.doc.getMitgliedsCount() - countValid;

            // calculate displayed data
            if (resetFilteredCount)
            {
                // When reset is false the old count is kept. If an edit then changes the valid or
                // invalid totals, the active choice no longer matches its count and is rendered as
                // clickable.
                if (this.filter == "valid")
                    this.filteredDataCount = countValid;
                else if (this.filter == "invalid")
                    this.filteredDataCount = countInvalid;
                else
                    this.filteredDataCount = this.doc.getMitgliedsCount();
            }

            String html = "<div>Anzeigemodus: ";

            // The "all" choice appears only when at least one record is invalid. When every record
            // is valid, only the valid choice is rendered.
            if (this.doc.getMitgliedsCount() > 0 && countInvalid > 0)
            {
                if (this.filter == "all" && this.filteredDataCount == this.doc.getMitgliedsCount())
                    html += "<span style='vertical-align: middle'><input type='radio' checked onclick='return false' />Alle " + this.doc.getMitgliedsCount().ToString() + " Einträge.</span> ";
                else
                    html += "<span style='cursor:pointer; vertical-align: middle' onclick='window.external.onFilterChanged(\"all\")'><input type='radio' />Alle " + this.doc.getMitgliedsCount().ToString() + " Einträge.</span> ";
            }

            // The invalid choice needs at least one invalid record; the text below uses the
            // singular wording for exactly one record.
            if (countInvalid >= 1)
            {
                if (this.filter == "invalid" && this.filteredDataCount == countInvalid)
                    html += "<span style='vertical-align: middle'><input type='radio' checked onclick='return false' />";
                else
                    html += "<span style='cursor:pointer; vertical-align: middle' onclick='window.external.onFilterChanged(\"invalid\")'><input type='radio' />";

                if (countInvalid == 1)
                    html += "Den ungültigen Eintrag. ";
                else if (countInvalid > 1)
                    html += countInvalid.ToString() + " ungültige Einträge. ";
                html += "</span>";
            }

            // The valid choice also shows the summed amount of the valid records, which comes from
            // calcValidCtrlSumInCent.
            if (countValid >= 1)
            {
                if (this.filter == "valid" && this.filteredDataCount == countValid)
                    html += "<br /><span style='vertical-align: middle'><input type='radio' checked onclick='return false' />";
                else
                    html += "<br /><span style='cursor:pointer; vertical-align: middle' onclick='window.external.onFilterChanged(\"valid\")'><input type='radio' />";

                if (countValid == 1)
                    html += "Den gültigen Eintrag mit einem Betrag von " + ((double)ctrlSum / 100).ToString("0.00") + " €. ";
                else if (countValid > 1)
                    html += countValid.ToString() + " gültige Einträge mit einem Gesamtbetrag von " + ((double)ctrlSum / 100).ToString("0.00") + " €. ";
                html += "</span>";
            }

            html += "</div>";

            return html;
        }

        /// <summary>
        /// Rebuilds the whole table from the document on every page change, view change, filter
        /// change or sort. Replacing the markup discards the old elements and their handlers, which
        /// is why every handler is attached again below.
        /// </summary>
        private void update()
        {
            // Cleared because getTableRow registers each row it renders again.
            this.displayedMitglieder.Clear();
            // Passing true recomputes filteredDataCount before it is used to work out the pages.
            this.updateCtrlSum(true);

            String html;
            int i = 0;

            // correct display page
            int page = this.displayPage;
            int rowsPerPage = 50;
            // Ceiling division: 120 filtered records give (120 + 49) / 50 = 3 pages, 100 give 2,
            // and 0 give 0.
            int maxPage = (this.filteredDataCount + rowsPerPage - 1) / rowsPerPage;

            // A stale page index is clamped to the last page (page 0 when there is no data).
            if (page > maxPage - 1)
                page = Math.Max(maxPage - 1, 0);

            // evaluate number of pages needed
            if (rowsPerPage * (maxPage) < this.filteredDataCount)
                ++maxPage;

            // calculate displayed data
            int firstDataIndex = page * rowsPerPage;
            // Exclusive end of the page: page 2 covers filtered positions 100 to 149.
            int lastDataIndex = firstDataIndex + rowsPerPage;

            // Create buttonrow
            html = "<div id='DATATABLE_BUTTONROW'>";
            // The Mandat view exists only for this transaction type. In any other mode a
            // remembered Mandat view falls back to Auftrag before the buttons are made.
            if (this.doc.TransactionType != "LASTSCHRIFT_EINZUGSERMAECHTIGUNG" && this.dataTableViewMode == VIEWMODE.VIEW_MANDATINFO)
                this.dataTableViewMode = VIEWMODE.VIEW_AUFTRAGINFO;  // make sure to switch away from mandatview if not in direct debit mode
            html += "<div>";
            // Each view button carries its mode as an integer, and the active mode gets the
            // viewmodeact class.
            html += "<button class='viewmode " + (this.dataTableViewMode == VIEWMODE.VIEW_AUFTRAGINFO ? "viewmodeact" : "") + "' name='VIEWMODE' viewmode='" + ((int)VIEWMODE.VIEW_AUFTRAGINFO) + "'>Auftrag</button>";

            html += "<button class='viewmode " + (this.dataTableViewMode == VIEWMODE.VIEW_KTOINFO ? "viewmodeact" : "") + "' name='VIEWMODE' viewmode='" + ((int)VIEWMODE.VIEW_KTOINFO) + "'>Bankverbindung</button>";
            if (this.doc.TransactionType == "LASTSCHRIFT_EINZUGSERMAECHTIGUNG")
                html += "<button class='viewmode " + (this.dataTableViewMode == VIEWMODE.VIEW_MANDATINFO ? "viewmodeact" : "") + "' name='VIEWMODE' viewmode='" + ((int)VIEWMODE.VIEW_MANDATINFO) + "'>Mandat</button>";
            html += "</div>";
            // Page buttons appear only when there is more than one page. The value attribute holds
            // the zero-based page and the label shows it one-based.
            if (maxPage > 1)
            {
                html += "<div>";
                for (i = 0; i < maxPage; ++i)
                {
                    String actpage = i != page ? "" : "pagenract";
                    html += "<button class='pagenr " + actpage + "' name=\"PAGENR\" value=\"" + i.ToString() + "\">" + (i + 1).ToString() + "</button>";
                }
                html += "</div>";
            }
            html += "</div>";
            html += "<table class=\"data-edit-table\">";

            if (this.dataTableViewMode == VIEWMODE.VIEW_AUFTRAGINFO)
                html += "<thead><tr><td style='width:2em' >Nr</td><td class=\"sortable\" style='width:12em' name=\"name\">Name</td><td class=\"sortable\" style='width:6em' name=\"vorname\">Vorname</td><td class=\"sortable\" style='width:8em' name=\"e2e\">Identifikation <img class='btnTableHelp' sepa_help_id='TABLE_E2E'/></td><td class=\"sortable\" style='width:6em' name=\"betrag\">Betrag</td><td class=\"sortable\" name=\"zweck\">Verwendungszweck <img class='btnTableHelp' sepa_help_id='TABLE_ZWECK'/></td><td style='width:6em' >Aktionen</td></tr></thead><tbody>";
            else if (this.dataTableViewMode == VIEWMODE.VIEW_MANDATINFO)
                html += "<thead><tr><td style='width:2em'>Nr</td><td class=\"sortable\" style='width:12em' name=\"name\">Name</td><td class=\"sortable\" style='width:6em' name=\"vorname\">Vorname</td><td class=\"sortable\" name=\"mandat\">Mandat <img class='btnTableHelp' sepa_help_id='TABLE_MANDAT'/></td><td class=\"sortable\" style='width:8em' name=\"mandatsdatum\">Erteilung <img class='btnTableHelp' sepa_help_id='TABLE_MANDATDATUM'/></td><td class=\"sortable\" style='width:8em' name=\"erstlastschrift\">Erstlastschrift <img class='btnTableHelp' sepa_help_id='TABLE_ERSTLASTSCHRIFT'/></td><td class=\"sortable\" style='width:8em' name=\"letztlastschrift\">Letztlastschrift <img class='btnTableHelp' sepa_help_id='TABLE_LETZTLASTSCHRIFT'/></td><td style='width:6em'>Aktionen</td></tr></thead><tbody>";
            else if (this.dataTableViewMode == VIEWMODE.VIEW_KTOINFO)
                html += "<thead><tr><td style='width:2em'>Nr</td><td class=\"sortable\" name=\"name\">Name</td><td class=\"sortable\" style='width:8em' name=\"vorname\">Vorname</td><td class=\"sortable\" style='width:12em' name=\"bic\">BIC</td><td class=\"sortable\" style='width:18em' name=\"iban\">IBAN</td><td style='width:6em'>Aktionen</td></tr></thead><tbody>";

            // evaluate table content
            int j = 0;

            // Walks the document in its current order, with j counting records that pass the
            // filter. The loop stops once j reaches lastDataIndex, so records after the page are
            // not checked.
            for (i = 0; i < this.doc.getMitgliedsCount() && j < lastDataIndex; ++i)
            {
                Mitgliedsdaten current = this.doc.getMitgliedAt(i);

                // filter
                if (this.filter == "all" || (this.filter == "valid" && current.isValidSEPA(this.doc.isUeberweisungsMode(), this.doc)) || (this.filter == "invalid" && !current.isValidSEPA(this.doc.isUeberweisungsMode(), this.doc)))
                {
                    // The row id is the document index i, while the counter, the row's position
                    // on the page, is only used for the even/odd stripe.
                    if (j >= firstDataIndex)
                        html += this.getTableRow(i, j - firstDataIndex);
                    ++j;
                }
            }

            // Appends an empty row whose id equals the record count. onRecordEdited treats an edit
            // in that row as adding a record, and the counter continues the even/odd striping.
            html += this.getTableRow(this.doc.getMitgliedsCount(), (j - firstDataIndex));


            html += "</tbody></table>";

            this.tableContainer.InnerHtml = html;

            HtmlElementCollection tables = this.tableContainer.GetElementsByTagName("table");
            // The first table element's first child points back to that table through Parent, so
            // table holds the table element.
            table = tables[0].FirstChild.Parent;

            HtmlElementCollection datafields;

            // set event handlers
            datafields = table.GetElementsByTagName("button");
            // Only the delete and enable buttons inside data rows get C# handlers here.
            foreach (HtmlElement hr in datafields)
                switch (hr.Name)
                {
                    case "delete": hr.Click += new HtmlElementEventHandler(this.onDeleteButtonHit); break;
                    case "enable": hr.Click += new HtmlElementEventHandler(this.onEnableButtonHit); break;
                    default: break;
                }

            // get buttonrow
            datafields = table.Document.GetElementById("DATATABLE_BUTTONROW").GetElementsByTagName("button");
            foreach (HtmlElement hr in datafields)
                switch (hr.Name)
                {
                    case "PAGENR": hr.Click += new HtmlElementEventHandler(this.onTablePageChangeHit); break;
                    case "VIEWMODE": hr.Click += new HtmlElementEventHandler(this.onTableViewModeChangeHit); break;
                    default: break;
                }

            // get content
            datafields = table.FirstChild.GetElementsByTagName("td");
            // table.FirstChild is the thead in the generated markup, so only header cells are
            // checked. At this point a sortable header's class is exactly "sortable", so the
            // comparison matches.
            foreach (HtmlElement hr in datafields)
                if (hr.GetAttribute("className") == "sortable")
                {
                    hr.Click += new HtmlElementEventHandler(this.onSort);
                    // Marks the column of the current sort with its direction.
                    if (hr.Name == this.sortKey)
                        if (this.sortDesc == true)
                            hr.SetAttribute("className", "sortable sortdesc");
                        else
                            hr.SetAttribute("className", "sortable sortasc");
                }

            // Runs the page script function initTableHelpButtons after the new markup is in place.
            SEPAmacherForm.formSEPAmacher.wb.Document.InvokeScript("initTableHelpButtons");
        }

        /// <summary>
        /// Picks the cell layout for the current view mode; it returns an empty string only for a
        /// mode outside the three enum values.
        /// </summary>
        private String getInnerTableRow(int index, Mitgliedsdaten record)
        {
            if (this.dataTableViewMode == VIEWMODE.VIEW_AUFTRAGINFO)
                return this.getInnerTableRowTextAuftrag(index, record);
            else if (this.dataTableViewMode == VIEWMODE.VIEW_MANDATINFO)
                return this.getInnerTableRowTextMandat(index, record);
            else if (this.dataTableViewMode == VIEWMODE.VIEW_KTOINFO)
                return this.getInnerTableRowTextBankverbindung(index, record);

            return "";
        }


        // genererate empty or filled table row
        private String getTableRow(int index, int counter)
        {
            // An index outside the document, such as the trailing row's index equal to the count,
            // gives a null record and an empty row that is not registered.
            Mitgliedsdaten record = index >= 0 && index < this.doc.getMitgliedsCount() ? this.doc.getMitgliedAt(index) : null;
            if (record != null)
                this.addMitgliedsDataReference(index, record);

            // The row gets the class "valid" or "invalid" from the full SEPA check, plus "even" or
            // "odd" from counter. A missing record is always invalid.
            String validClassName = ((record != null && record.isValidSEPA(this.doc.isUeberweisungsMode(), this.doc)) ? "valid" : "invalid");
            return "<tr class=\"" + validClassName + ((counter % 2) == 0 ? " even" : " odd") + "\" id='" + index.ToString() + "' >" +
                   this.getInnerTableRow(index, record) +
                   "</tr>";
        }

        /// <summary>
        /// The icon shows the current Deleted state, and the title names the action a click would
        /// take.
        /// </summary>
        private String deleteImageHTML(Boolean del)
        {
            if(del)
                return "<span class='icon delete' title='Eintrag beibehalten' />";
            else
                return "<span class='icon nodelete' title='Eintrag löschen' />";
        }
        
        /// <summary>
        /// The icon shows the current Enabled state, and the title names what a click would change.
        /// </summary>
        private String enableImageHTML(Boolean ena)
        {
            if(ena)
                return "<span class='icon save' title='Eintrag nicht in die SEPA-Datei einbeziehen' />";
            else
                return "<span class='icon nosave' title='Eintrag in die SEPA-Datei einbeziehen' />";
        }
        
        /// <summary>
        /// Each value cell gets the record's own check and info text. In the empty row every cell
        /// is passed as invalid with an empty title, so createTD and createTDTA fill in their
        /// default message. The Nr cell shows index + 1.
        /// </summary>
        private String getInnerTableRowTextAuftrag(int index, Mitgliedsdaten record)
        {
            String Row;
            if (record != null)
                Row = 
                    this.createSimpleTD(true, (index + 1).ToString()) +
                    this.createTD(record.isValidName(), "NAME", record.Name, 27, false, record.getNameInfoString()) +
                    this.createTD(record.isValidVorname(), "VORNAME", record.Vorname, 27, false, record.getVornameInfoString()) +
                    this.createTD(record.isValidE2E(), "E2E", record.E2E, 27, false, record.getE2EInfoString()) +
                    this.createTD(record.isValidBetrag(), "BETRAG", record.StringBetragInEuro, 10, true, "") +
                    this.createTDTA(record.isValidZweck(), "ZWECK", record.Zweck, 140, record.getZweckInfoString()) +
                    "<td class='valid' ><button class='actions' name='delete' type='button' >" + deleteImageHTML(record.Deleted) + "</button>" + 
                    "<button class='actions' name='enable' type='button' >" + enableImageHTML(record.Enabled) + "</button></td>";
            else
                Row = this.createSimpleTD(true, (index + 1).ToString()) +
                     this.createTD(false, "NAME", "", 27, false, "") +
                     this.createTD(false, "VORNAME", "", 27, false, "") +
                     this.createTD(false, "E2E", "", 27, false, "") +
                     this.createTD(false, "BETRAG", "", 10, true, "") +
                     this.createTDTA(false, "ZWECK", "", 140, "") +
                     "<td class='valid' ><button class='actions' name='delete' type='button' >" + deleteImageHTML(false) + " </button>" +
                     "<button class='actions' name='enable' type='button' >" + enableImageHTML(false) + "</button></td>";

            return Row;
        }        
        
        /// <summary>
        /// The IBAN is shown in DisplayFriendlyIBAN form, and its maxlength of 40 leaves room for
        /// that longer display form.
        /// </summary>
        private String getInnerTableRowTextBankverbindung(int index, Mitgliedsdaten record)
        {
            String Row;
            if (record != null)
            {
                Row = 
                    this.createSimpleTD(true, (index + 1).ToString()) +
                    this.createTD(record.isValidName(), "NAME", record.Name, 27, false, record.getNameInfoString()) +
                    this.createTD(record.isValidVorname(), "VORNAME", record.Vorname, 27, false, record.getVornameInfoString()) +
                    this.createTD(record.isValidBIC(), "BIC", record.BIC, 11, true, record.getBankInfoStringByBIC()) +
                    this.createTD(record.isValidIBAN(), "IBAN", IBAN2007Identifier.DisplayFriendlyIBAN(record.IBAN), 40, true, record.getBankInfoStringByIBAN()) +
                    "<td class='valid' ><button class='actions' name='delete' type='button' >" + deleteImageHTML(record.Deleted) + "</button>" +
                    "<button class='actions' name='enable' type='button' >" + enableImageHTML(record.Enabled) + "</button></td>";
            }
            else
                Row =
                    this.createSimpleTD(true, (index + 1).ToString()) +
                    this.createTD(false, "NAME", "", 27, false, "") +
                    this.createTD(false, "VORNAME", "", 27, false, "") +
                    this.createTD(false, "BIC", "", 11, true, "") +
                    this.createTD(false, "IBAN", "", 40, true, "") +
                    "<td class='valid' ><button class='actions' name='delete' type='button' >" + deleteImageHTML(false) + " </button>" +
                    "<button class='actions' name='enable' type='button' >" + enableImageHTML(false) + "</button></td>";

            return Row;
        }

        /// <summary>
        /// isValidMandat receives doc.checkUniqueMandat, so a Mandat cell's validity can depend on
        /// other records. This is why onRecordEdited re-checks the Mandat cells of every displayed
        /// row.
        /// </summary>
        private String getInnerTableRowTextMandat(int index, Mitgliedsdaten record)
        {
            String Row;
            if (record != null)
            {
                Row =
                    this.createSimpleTD(true, (index + 1).ToString()) +
                    this.createTD(record.isValidName(), "NAME", record.Name, 27, false, record.getNameInfoString()) +
                    this.createTD(record.isValidVorname(), "VORNAME", record.Vorname, 27, false, record.getVornameInfoString()) +
                    this.createTD(record.isValidMandat(doc.checkUniqueMandat), "MANDAT", record.Mandat, 35, true, record.getMandatInfoString()) +
                    this.createTD(record.isValidMandatsdatum(), "MANDATSDATUM", record.Mandatsdatum, 10, true, record.getMandatsdatumInfoString()) +
                    this.createTD(record.isValidErstLastSchrift(), "ERSTLASTSCHRIFT", record.DatumErstLastschrift, 10, true, record.getErstLastSchriftInfoString()) +
                    this.createTD(record.isValidLetztLastSchrift(), "LETZTLASTSCHRIFT", record.DatumLetztLastschrift, 10, true, record.getLetztLastSchriftInfoString()) +
                    "<td class='valid' ><button class='actions' name='delete' type='button' >" + deleteImageHTML(record.Deleted) + "</button>" +
                    "<button class='actions' name='enable' type='button' >" + enableImageHTML(record.Enabled) + "</button></td>";

            }
             else 
                Row =
                     this.createSimpleTD(true, (index + 1).ToString()) +
                     this.createTD(false, "NAME", "", 27, false, "") +
                     this.createTD(false, "VORNAME", "", 27, false, "") +
                     this.createTD(false, "MANDAT", "", 35, true, "") +
                     this.createTD(false, "MANDATSDATUM", "", 10, true, "") +
                     this.createTD(false, "ERSTLASTSCHRIFT", "", 10, true, "") +
                     this.createTD(false, "LETZTLASTSCHRIFT", "", 10, true, "") +                     
                     "<td class='valid' ><button class='actions' name='delete' type='button' >" + deleteImageHTML(false) + " </button>" +
                     "<button class='actions' name='enable' type='button' >" + enableImageHTML(false) + "</button></td>";

            return Row;
        }

        // create table cell based on given input
        private String createSimpleTD(Boolean valid, String content)
        {
            String tdnClass = valid ? "valid" : "invalid";
            // The width in em equals the content's character count, so "123" gives 3em.
            String tdnStyle = "style ='width:" + content.Length.ToString() + "em'";

            return "<td " + tdnStyle + " class='" + tdnClass + "'>" + content + "</td>";
        }

        /// <summary>
        /// Textarea cell used for ZWECK. The content is HTML-encoded. A valid cell shows its info
        /// in the title attribute, while an invalid cell stores it in SEPA_TITLE and gets the
        /// tderror marker div used by showErrorHelp.
        /// </summary>
        private String createTDTA(Boolean valid, String name, String content, int maxsize, String title)
        {
            String tdnStyle = "";
            content = WebUtility.HtmlEncode(content ?? "");

            if(valid)
                return "<td class='valid'  title='" + WebUtility.HtmlEncode(title ?? "") + "' SEPA_NAME='" + name + "'><textarea class='disabled'  onfocus='(new Item(this)).edit()' onchange='(new Item(this)).save()' onkeydown='editItemKeyDown(this, event)' onblur='(new Item(this)).quit()' style='" + tdnStyle + "' maxlength='" + maxsize.ToString() + "'>" + content + "</textarea><div class='tdok' onmouseover ='showErrorHelp(this)' onmouseout='hideErrorHelp()'></div></td>";
            // An empty or null title on an invalid cell is replaced by the default message.
            if(title == null || title.Length == 0)
                title = "Ungültige Eingabe";

            return "<td class='invalid absolute' SEPA_TITLE='" + WebUtility.HtmlEncode(title) + "' SEPA_NAME='" + name + "'><textarea readonly='readonly' class='disabled'  onfocus='(new Item(this)).edit()' onchange='(new Item(this)).save()' onkeydown='editItemKeyDown(this, event)' onblur='(new Item(this)).quit()' style='" + tdnStyle + "' maxlength='" + maxsize.ToString() + "'>" + content + "</textarea><div class='tderror' onmouseover ='showErrorHelp(this)' onmouseout='hideErrorHelp()'></div></td>";
        }
        
        /// <summary>
        /// Single-line input cell that fills the cell, optionally right-aligned, and starts
        /// readonly. The page script's Item edit, save and quit handlers take over on focus, change
        /// and blur. Valid and invalid cells differ only in class, title attribute and marker div.
        /// </summary>
        private String createTD(Boolean valid, String name, String content, int maxsize, Boolean alignRight, String title)
        {
            String tdnStyle = "width: 100%; " + (alignRight ? "text-align:right" : "");
            content = WebUtility.HtmlEncode(content ?? "");

            if (valid)
                return "<td class='valid' title='" + WebUtility.HtmlEncode(title ?? "") + "' SEPA_NAME='" + name + "'>" + 
                       "<input readonly='readonly' class='disabled'  onfocus='(new Item(this)).edit()' onchange='(new Item(this)).save()' onkeydown='editItemKeyDown(this, event)' onblur='(new Item(this)).quit()' type='text' style='" + tdnStyle + "' maxlength='" + maxsize.ToString() + "' value='" + content + "' />" +
                       "<div class='tdok' onmouseover ='showErrorHelp(this)' onmouseout='hideErrorHelp()'></div>" +
                       "</td>";
            if (title == null || title.Length == 0)
                title = "Ungültige Eingabe";

            return "<td class='invalid absolute' SEPA_TITLE='" + WebUtility.HtmlEncode(title) + "' SEPA_NAME='" + name + "'>" + 
                   "<input readonly='readonly' class='disabled'  onfocus='(new Item(this)).edit()' onchange='(new Item(this)).save()' onkeydown='editItemKeyDown(this, event)' onblur='(new Item(this)).quit()' type='text' style='" + tdnStyle + "' maxlength='" + maxsize.ToString() + "' value='" + content + "' />" + 
                   "<div class='tderror' onmouseover ='showErrorHelp(this)' onmouseout='hideErrorHelp()'></div>" +
                   "</td>";
        }
        #region EventHandling
        // EventHandler

        private void onTablePageChangeHit(object sender, EventArgs e)
        {
            HtmlElement Sender = (HtmlElement)sender;
            // The value attribute holds the zero-based page. An out-of-range page is clamped in
            // update.
            this.displayPage = Int32.Parse(Sender.GetAttribute("value"));
            this.update();
        }
        
        private void onTableViewModeChangeHit(object sender, EventArgs e)
        {
            HtmlElement Sender = (HtmlElement)sender;
            string mode = Sender.GetAttribute("viewmode");
            // If the parsed mode is Mandat outside the direct-debit transaction type, update
            // switches it back to Auftrag.
            this.dataTableViewMode = (VIEWMODE) Int32.Parse(mode);
            this.update();
        }
        
        
        private void onDeleteButtonHit(object sender, EventArgs e)
        {
            HtmlElement Sender = (HtmlElement)sender;
            // The button's parent is the td and the td's parent is the tr, whose id is the
            // document index.
            int index = Int32.Parse(Sender.Parent.Parent.GetAttribute("id"));

            // The trailing empty row's id equals the count, so its buttons do nothing.
            if (index < 0 || index >= this.doc.getMitgliedsCount())
                return;
            Boolean newStatus = !this.doc.getMitgliedAt(index).Deleted;
            // The icon is switched to the negated current state before CmdPrepareDelete runs.
            Sender.InnerHtml = this.deleteImageHTML(newStatus);

            Commands.Manager.doIt(this.doc, new CmdPrepareDelete(index));
        }

        private void onEnableButtonHit(object sender, EventArgs e)
        {
            HtmlElement Sender = (HtmlElement)sender;
            int index = Int32.Parse(Sender.Parent.Parent.GetAttribute("id"));

            if (index < 0 || index >= this.doc.getMitgliedsCount())
                return;

            // The command runs first and the icon then reads the resulting Enabled state, so it
            // shows what the document holds.
            Commands.Manager.doIt(this.doc, new CmdEnable(index));
            Boolean newStatus = this.doc.getMitgliedAt(index).Enabled;
            Sender.InnerHtml = this.enableImageHTML(newStatus);
            this.doc.saveSmart();
        }

        /// <summary>
        /// Returns the first cell whose SEPA_NAME matches, or null when the current view has no
        /// such column, such as MANDAT outside the Mandat view.
        /// </summary>
        private HtmlElement getRowElementBySepaName(HtmlElement tr, String name)
        {
            HtmlElementCollection hec = tr.GetElementsByTagName("TD");

            foreach (HtmlElement h in hec)
                if (h.GetAttribute("SEPA_NAME") == name)
                    return h;
            return null;
        }

        /// <summary>
        /// Called from the filter radio spans via window.external. It returns to the first page
        /// because the old page may not exist under the new filter.
        /// </summary>
        public void onFilterChanged(String filter)
        {
            this.filter = filter;
            this.displayPage = 0;
            this.update();
        }

        /// <summary>
        /// Refreshes one cell's value and validity from the record. ZWECK is a textarea and every
        /// other field an input. A name that matches no case leaves empty content marked invalid.
        /// </summary>
        private void updateTD(HtmlElement td, String SEPAname, Mitgliedsdaten daten)
        {
            Boolean valid = false;
            String content = "";
            String title = "Ungültige Eingabe";
            String type = "INPUT";

            switch (SEPAname)
            {
                case "NAME":
                    valid = daten.isValidName();
                    content = daten.Name;
                    title = daten.getNameInfoString();
                    break;
                case "IBAN":
                    valid = daten.isValidIBAN();
                    content = IBAN2007Identifier.DisplayFriendlyIBAN(daten.IBAN);
                    title = daten.getBankInfoStringByIBAN();
                    break;
                case "BIC":
                    valid = daten.isValidBIC();
                    content = daten.BIC;
                    title = daten.getBankInfoStringByBIC();
                    break;
                case "MANDAT":
                    valid = daten.isValidMandat(this.doc.checkUniqueMandat);
                    content = daten.Mandat;
                    title = daten.getMandatInfoString();
                    break;
                case "MANDATSDATUM":
                    valid = daten.isValidMandatsdatum();
                    content = daten.Mandatsdatum;
                    title = daten.getMandatsdatumInfoString();
                    break;
                case "ERSTLASTSCHRIFT":
                    valid = daten.isValidErstLastSchrift();
                    content = daten.DatumErstLastschrift;
                    title = daten.getErstLastSchriftInfoString();
                    break;
                case "LETZTLASTSCHRIFT":
                    valid = daten.isValidLetztLastSchrift();
                    content = daten.DatumLetztLastschrift;
                    title = daten.getLetztLastSchriftInfoString();
                    break;
                case "VORNAME":
                    valid = daten.isValidVorname();
                    content = daten.Vorname;
                    title = daten.getVornameInfoString();
                    break;
                case "E2E":
                    valid = daten.isValidE2E();
                    content = daten.E2E;
                    title = daten.getE2EInfoString();
                    break;
                case "ZWECK":
                    valid = daten.isValidZweck();
                    type = "TEXTAREA";
                    content = daten.Zweck;
                    title = daten.getZweckInfoString();
                    break;
                case "BETRAG":
                    valid = daten.isValidBetrag();
                    content = daten.StringBetragInEuro;
                    // A valid amount has no info text, so its title is cleared.
                    if (valid)
                        title = "";
                    break;
            }

            // The value is set as a DOM attribute, so unlike the rendered markup it is not
            // HTML-encoded.
            td.GetElementsByTagName(type)[0].SetAttribute("value", content);
            this.updateTDClass(td, valid, title);
        }


        public void onFillTableDownwards(int index, String name, String value)
        {
            // The flag makes onRecordEdited copy the value into the records that follow the edited
            // one, and is cleared again right after.
            this.filldownwards = true;
            this.onRecordEdited(index, name, value);
            this.filldownwards = false;
        }

        // edited one table cell of table row
        public void onRecordEdited(int index, String name, String value)
        {
            // An index outside the document means the edit came from the trailing empty row and
            // creates a new record.
            Boolean adding = (index < 0 || (index >= this.doc.getMitgliedsCount()));

            // A null value for a new row has nothing to add, so it is ignored.
            if (adding && value == null)
                return;

            // search for row
            HtmlElement tr = this.table.Document.GetElementById(index.ToString());
            HtmlElement vtd = this.getRowElementBySepaName(tr, name);

            if (value == null)
                value = "";

            // Each whitespace character becomes one space, so "a\r\nb" from the textarea becomes
            // "a  b" with two spaces.
            value = Regex.Replace(value, @"[\s]", " ");

            // The edit is made on a new Mitgliedsdaten built from the existing record, or on an
            // empty one, and is then passed to a command.
            Mitgliedsdaten md = (adding ? new Mitgliedsdaten() : new Mitgliedsdaten(this.doc.getMitgliedAt(index)));

            switch (name)
            {
                case "NAME": md.Name = value; break;
                case "IBAN":
                    // If the normalised input is not a valid IBAN, it is treated as an account
                    // number. An IBAN is then built from the BLZ matching the record's BIC, but
                    // only when exactly one BLZ matches; an empty result keeps the input.
                    md.IBAN = IBAN2007Identifier.Validate(value);

                    if (!(new IBAN2007Identifier(md.IBAN).isValid()))
                    {
                        BLZChecker.BLZDataContainer bd = BLZChecker.GetByBICSafe(md.BIC);

                        if (bd != null)
                        {
                            if (bd.count == 1)
                            {
                                String tmp = Mitgliedsdaten.ConvertBLZKTO2IBAN(bd.first().BLZ, md.IBAN);
                                if (tmp.Length > 0)
                                    md.IBAN = tmp;
                            }
                            else
                                SEPAmacherForm.formSEPAmacher.showMessageBox("Zur BIC existiert keine eindeutige BLZ. Es konnte keine IBAN erzeugt werden!", "");
                        }
                    }

                    // When no BIC is set, the BIC is filled in only when md.BLZ maps to exactly
                    // one bank entry.
                    if (md.BIC.Length == 0)
                    {
                        BLZChecker.BLZDataContainer bd = BLZChecker.GetByBLZSafe(md.BLZ);

                        if (bd != null)
                        {
                            if (bd.count == 1)
                                md.BIC = bd.first().BIC;
                        }
                    }
                    break;
                case "BIC":
                    // An unknown BIC with 8 characters is tried with the "XXX" suffix added.
                    // Otherwise the input is looked up as a BLZ: a unique match gives its BIC, and
                    // several matches prefer GetFirstFuehrend, fall back to the first, and show a
                    // warning.
                    md.BIC = BICIdentifier.Validate(value.Trim());

                    if (!BLZChecker.ExistsBIC(md.BIC))
                    {
                        if (md.BIC.Length == 8 && BLZChecker.ExistsBIC(md.BIC + "XXX"))
                            md.BIC += "XXX";
                        else
                        {
                            BLZChecker.BLZDataContainer bd = BLZChecker.GetByBLZSafe(md.BIC);

                            if (bd != null)
                            {
                                if (bd.count == 1)
                                    md.BIC = bd.first().BIC;
                                else
                                {
                                    BLZChecker.BLZData blzd = bd.GetFirstFuehrend();
                                    if (blzd == null)
                                        blzd = bd.first();

                                    md.BIC = blzd.BIC;
                                    SEPAmacherForm.formSEPAmacher.showMessageBox("Zur angegebenen BLZ existiert keine eindeutige BIC. Bitte überprüfen Sie die Umwandlung!", "");
                                }
                            }
                        }
                    }
                    break;
                case "MANDAT": md.Mandat = value; break;
                case "MANDATSDATUM": md.setMandatsDatum(value); break;
                case "ERSTLASTSCHRIFT": md.setErstLastSchriftDatum(value); break;
                case "LETZTLASTSCHRIFT": md.setLetztLastSchriftDatum(value); break;
                case "VORNAME": md.Vorname = value; break;
                case "E2E": md.E2E = value; break;
                case "ZWECK": md.Zweck = value; break;
                case "BETRAG": md.setVerifiedBetrag(value); break;
            }


            // The reference is registered under the row's id before CmdAddData runs, so the new
            // row is included in the refresh loops below.
            if (adding)
            {
                this.addMitgliedsDataReference(index, md);
                Commands.Manager.doIt(this.doc, new CmdAddData(index, md));
            }
            else
            {
                // The reference is swapped before CmdChangeData, so displayedMitglieder already
                // points at the edited record.
                this.replaceMitgliedsDataReference(this.doc.getMitgliedAt(index), md);
                Commands.Manager.doIt(this.doc, new CmdChangeData(index, md));
            }

            // After the command, the record is read back from the document so the cells show what
            // it holds. If the index is not inside the document, md stays the local copy.
            if (index < this.doc.getMitgliedsCount())
            {
                md = this.doc.getMitgliedAt(index);
                this.updateTD(vtd, name, md);

            }


            // Update others with same value
            HtmlElementCollection hec = tr.GetElementsByTagName("TD");
            foreach (HtmlElement ctd in hec)
            {
                String SEPAname = ctd.GetAttribute("SEPA_NAME");
                // The Nr and action cells have no SEPA_NAME and are skipped.
                if (SEPAname.Length > 0)
                    this.updateTD(ctd, SEPAname, md);
            }

            this.updateTRClass(tr, md);

            // After a successful add, a new empty row is appended as long as the license limit on
            // records is not reached. Its id is the new count.
            if (adding && this.doc.getMitgliedsCount() < SEPAmacherForm.SEPASettings.getLicense().MaxMitgliedCount)
            {
                String html = this.getTableRow(this.doc.getMitgliedsCount(), this.doc.getMitgliedsCount()).Replace("'", "\"");  

                HtmlElement div = this.table.Document.CreateElement("div");
                // The row is parsed inside a temporary table, where the browser inserts a tbody,
                // so table, tbody and tr is three levels of FirstChild.
                div.InnerHtml = "<table>" + html + "</table>";
                HtmlElement newtr = div.FirstChild.FirstChild.FirstChild;
                tr.Parent.AppendChild(newtr);
                // The new row is not wired by the C# handler code in update, so the page script's
                // updateLastRowEventHandler is run for it.
                SEPAmacherForm.formSEPAmacher.wb.Document.InvokeScript("updateLastRowEventHandler");
            }

            // Update MandatsReferenzen
            foreach (MitgliedsReferenzen mfs in this.displayedMitglieder)
            {
                tr = this.table.Document.GetElementById(mfs.id.ToString());
                this.updateTRClass(tr, mfs.md);
                HtmlElement td = this.getRowElementBySepaName(tr, "MANDAT");
                if (td != null)
                    this.updateTDClass(td, mfs.md.isValidMandat(this.doc.checkUniqueMandat), mfs.md.getMandatInfoString());
            }


            if (this.filldownwards)
            {
                Boolean found = false;
                // Walks the document in order. Once it reaches md by reference, each later record
                // receives the value for the five supported fields directly through its setters,
                // not through a command. Other field names are ignored.
                foreach(Mitgliedsdaten mdin in this.doc.Mitglieder)
                {
                    if (found)
                        switch (name)
                        {
                            case "MANDATSDATUM": mdin.setMandatsDatum(value); break;
                            case "ERSTLASTSCHRIFT": mdin.setErstLastSchriftDatum(value); break;
                            case "LETZTLASTSCHRIFT": mdin.setLetztLastSchriftDatum(value); break;
                            case "ZWECK": mdin.Zweck = value; break;
                            case "BETRAG": mdin.setVerifiedBetrag(value); break;
                            default: break;
                        }
                    else
                        if (mdin == md)
                            found = true;
                }

                
                found = false;
                // displayedMitglieder follows render order, which is document order, so this
                // refreshes the displayed rows after the edited row's id.
                foreach (MitgliedsReferenzen mfs in this.displayedMitglieder)
                {
                    if (found)
                    {
                        tr = this.table.Document.GetElementById(mfs.id.ToString());
                        this.updateTRClass(tr, mfs.md);
                        HtmlElement td = this.getRowElementBySepaName(tr, name);
                        if (td != null)
                        {
                            // The updateTD call that follows sets the cell's final class from that
                            // field's own check.
                            this.updateTDClass(td, mfs.md.isValidMandat(this.doc.checkUniqueMandat), mfs.md.getMandatInfoString());
                            this.updateTD(td, name, mfs.md);
                        }
                    }
                    else
                        if (mfs.id == index)
                            found = true;
                }
                
            }

            // Passing false keeps filteredDataCount, so the filter choices are compared against
            // the count from the last full rebuild.
            this.updateCtrlSum(false);
            this.doc.saveSmart();
        }


        /// <summary>
        /// The first div in a cell is the tdok or tderror marker. A valid cell gets its info in
        /// title. An invalid cell gets it in SEPA_TITLE, and its title attribute is left unchanged.
        /// </summary>
        private void updateTDClass(HtmlElement td, Boolean valid, String title)
        {
            HtmlElement tmp = td.GetElementsByTagName("DIV")[0];
            if (valid)
            {
                td.SetAttribute("className", "valid");
                td.SetAttribute("title", title);
                tmp.SetAttribute("className", "tdok");
            }
            else
            {
                td.SetAttribute("className", "invalid absolute");
                td.SetAttribute("SEPA_TITLE", title);
                tmp.SetAttribute("className", "tderror");
            }
        }

        /// <summary>
        /// String replacement keeps the even/odd stripe: "invalid even" becomes "valid even", and
        /// "valid odd" becomes "invalid odd". The IndexOf check keeps "invalid" from turning into
        /// "ininvalid".
        /// </summary>
        private void updateTRClass(HtmlElement tr, Mitgliedsdaten md)
        {
            String val = tr.GetAttribute("className");
            if (md.isValidSEPA(this.doc.isUeberweisungsMode(), this.doc))
                tr.SetAttribute("className", val.Replace("invalid", "valid"));
            else if (val.IndexOf("invalid") < 0)
                tr.SetAttribute("className", val.Replace("valid", "invalid"));
        }

        // sort table on given column
        private void onSort(object sender, EventArgs e)
        {
            // Clicking the active header again reverses the direction; clicking a new header
            // starts ascending.
            String sortKey = ((HtmlElement)sender).GetAttribute("name");

            if (this.sortKey == sortKey) // we are just negating the sort direction here
                this.sortDesc = !this.sortDesc;
            else // first time sorting on different key
            {
                this.sortDesc = false; // default to asc
                this.sortKey = sortKey;
            }

            // The document's own record order is changed and update then re-renders on the current
            // page. An unknown key only toggles or resets the direction state.
            switch (sortKey)
            {
                case "name": this.doc.sortByName(this.sortDesc); break;
                case "vorname": this.doc.sortByVorname(this.sortDesc); break;
                case "e2e": this.doc.sortByE2E(this.sortDesc); break;
                case "bic": this.doc.sortByBIC(this.sortDesc); break;
                case "iban": this.doc.sortByIBAN(this.sortDesc); break;
                case "mandat": this.doc.sortByMandat(this.sortDesc); break;
                case "mandatsdatum": this.doc.sortByMandatsDatum(this.sortDesc); break;
                case "erstlastschrift": this.doc.sortByErstLastSchriftDatum(this.sortDesc); break;
                case "letztlastschrift": this.doc.sortByLetztLastSchriftDatum(this.sortDesc); break;
                case "zweck": this.doc.sortByZweck(this.sortDesc); break;
                case "betrag": this.doc.sortByBetrag(this.sortDesc); break;
                default: break;
            }

            this.update();
        }
        #endregion EventHandling
    }
}
