/*
 * Builds HTML printouts of SEPA data and shows each one in a print preview of a hidden WebBrowser.
 * There are three kinds of printout: the member list being edited, a signed cover sheet for a
 * generated collective order, and the full listing of such an order. Each method that builds a
 * page joins one complete HTML string, passing user values through htmlText, and hands it to
 * printHTML. printHTML loads the string into a new browser attached to the form. When loading
 * finishes, _print writes page setup values into the current user's Internet Explorer page setup
 * key, opens the preview and disposes that browser.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Net;
using Microsoft.Win32;

namespace SEPAmacher
{
    /// <summary>
    /// Holds no data of its own beyond the form reference and the last printing browser.
    /// printSEPAFile and printSEPAFileBegleiter choose an overload by the exact runtime type of the
    /// order; getSammelAuftragHTML also returns a page fragment that can be used outside printing.
    /// </summary>
    public class PrintEngine
    {
        /// <summary>
        /// The owning form. printHTML makes it the parent of each printing browser, and
        /// printDocumentData reads its doc (records and creditor data) and wb (the browser whose
        /// page script is invoked).
        /// </summary>
        private SEPAmacherForm form;
        /// <summary>
        /// Holds only the browser most recently created by printHTML, since each call overwrites
        /// it. _print works on the event sender instead, so an earlier browser still gets its own
        /// preview and disposal.
        /// </summary>
        private WebBrowser webBrowserForPrinting;

        /// <summary>
        /// Only the form is stored here; webBrowserForPrinting stays null until the first printHTML
        /// call.
        /// </summary>
        public PrintEngine(SEPAmacherForm form) 
        {
           this.form = form;
        }

        /// <summary>
        /// Printing is asynchronous. The method returns as soon as the HTML is handed to a new
        /// browser, and the preview appears later from _print once the document has finished
        /// loading. Callers get no result and no printing error back from here.
        /// </summary>
        private void printHTML(string html)
        {
            // A fresh control on each call keeps separate print requests from sharing one document
            // or one completion handler.
            webBrowserForPrinting = new WebBrowser();

            // Attaching the control to the form puts it in the form's control tree so it is
            // created and can load content. No size or position is set for it.
            webBrowserForPrinting.Parent = form;

            // The handler is subscribed before DocumentText is assigned, so the completion event
            // of this load cannot fire before anyone is listening.
            webBrowserForPrinting.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(_print);

            // Assigning DocumentText starts loading the string. The stylesheets linked in the
            // generated pages are files under SEPAmacherForm.basePath, so the layout depends on
            // those files being present.
            webBrowserForPrinting.DocumentText = html;

        }

        /// <summary>
        /// DocumentCompleted handler for browsers made by printHTML. It first writes the configured
        /// page setup to the registry, then opens the preview for the sending browser and disposes
        /// it. The registry step comes first because the WebBrowser control reads margins, header
        /// and footer from Internet Explorer's per-user page setup when printing.
        /// </summary>
        private void _print(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // The per-user Internet Explorer page setup key whose values the WebBrowser control
            // uses for margins, header, footer and shrink-to-fit.
            string RegPath = "Software\\Microsoft\\Internet Explorer\\PageSetup";
            // OpenSubKey opens a key read-only unless this flag is true, and SetValue below needs
            // write access.
            bool regKey_canwrite = true;
            // OpenSubKey returns null if the key does not exist, and it is not created here.
            RegistryKey pageSetupKey = Registry.CurrentUser.OpenSubKey(RegPath, regKey_canwrite);

            // set SEPAmacher standard page setup
            Dictionary<string, string> defaults = new Dictionary<string, string> {
                {"margin_top",SEPAmacherForm.SEPASettings.print_margin_top},
                {"margin_bottom",SEPAmacherForm.SEPASettings.print_margin_bottom},
                {"margin_left",SEPAmacherForm.SEPASettings.print_margin_left},
                {"margin_right",SEPAmacherForm.SEPASettings.print_margin_right},
                {"Shrink_To_Fit",SEPAmacherForm.SEPASettings.print_Shrink_To_Fit},
                {"footer",SEPAmacherForm.SEPASettings.print_footer},
                {"header",SEPAmacherForm.SEPASettings.print_header},
                {"Print_Background", "yes"}
            };

            // Any failure while writing is swallowed. This includes a null key when the subkey is
            // missing, which makes the first SetValue throw. In that case the preview still opens
            // with whatever page setup is already stored, and values written before a failure stay
            // written.
            try
            {
                // The values are written in dictionary order as strings. The margin, shrink,
                // header and footer texts come from SEPASettings unchanged, and Print_Background
                // is always set to "yes".
                foreach (KeyValuePair<string, string> setting in defaults)
                {
                    // This overwrites any existing value of the same name, so the user's own
                    // Internet Explorer page setup is replaced by these settings for all later
                    // printing from that browser engine.
                    pageSetupKey.SetValue(setting.Key, setting.Value);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // This guard lets Close run only when OpenSubKey returned a key. The handle is
                // released whether or not the writes succeeded.
                if (pageSetupKey != null)
                    pageSetupKey.Close();
            }

            ((WebBrowser)sender).ShowPrintPreviewDialog();
            ((WebBrowser)sender).Dispose();
        }


        /// <summary>
        /// Builds a right-aligned table cell. The valid flag selects the CSS class "valid" or
        /// "invalid", so the stylesheet can mark fields that failed their check. The row builders
        /// use it for the amount, mandate and mandate date columns.
        /// </summary>
        String getTDR(string name, bool valid)
        {
            // Only name carries record data, and it is HTML-encoded through htmlText. The class
            // attribute is always one of two fixed words.
            return "<td style='text-align:right' class='" + (valid ? "valid" : "invalid") + "'>" + htmlText(name) + "</td>";
        }

        /// <summary>
        /// Same as getTDR but without the alignment style. Used for left-aligned text such as
        /// names, IBAN and purpose.
        /// </summary>
        String getTD(string name, bool valid)
        {
            return "<td class='" + (valid ? "valid" : "invalid") + "'>" + htmlText(name) + "</td>";
        }

        /// <summary>
        /// Turns any value into text that can sit between HTML tags. Null becomes an empty string;
        /// anything else goes through ToString and then WebUtility.HtmlEncode. For example, "A
        /// &amp; B &lt;x&gt;" becomes "A &amp;amp; B &amp;lt;x&amp;gt;". Record and creditor fields
        /// in the generated pages are passed through here before being inserted.
        /// </summary>
        private static string htmlText(object value)
        {
            return value == null ? "" : WebUtility.HtmlEncode(value.ToString());
        }


        /// <summary>
        /// Builds one transfer-mode row for printDocumentData with seven cells: number, name, E2E,
        /// BIC, IBAN, amount and purpose. The row class reflects the whole record's SEPA check,
        /// while each cell's class reflects its own field check. A single bad IBAN therefore marks
        /// both that cell and the whole row.
        /// </summary>
        string getTableRowTextUeberweisung(int index, Mitgliedsdaten record)
        {
            // The amount stays 0 if Betrag cannot be parsed as an int (for example null,
            // non-digits or overflow), so such a record prints "0.00 €" instead of stopping the
            // printout.
            int betrag = 0;
            try
            {
                // Betrag is treated as a count of cents: "1250" becomes 1250 here and 12.5 after
                // the division below.
                betrag = int.Parse(record.Betrag);
            }
            catch (Exception) { }

            // Joins surname and first name as "Name, Vorname", so "Muster" and "Max" give "Muster,
            // Max". An empty first name leaves the surname alone with no trailing comma.
            string name = record.Name + (record.Vorname.Length > 0 ? ", " + record.Vorname : "");
            // Dividing by 100.0 gives a double, and the "0.00" format always shows two decimals
            // using the current culture's separator. For example, 1250 prints as "12,50 €" under a
            // German culture and "12.50 €" under an English one. 5 cents prints as "0,05 €".
            string betragStr = (betrag / 100.0).ToString("0.00") + " €";
            // The document's current mode and the document itself are passed in, so the row-level
            // check applies the rules of whichever mode the document is in.
            string _valid = record.isValidSEPA(form.doc.isUeberweisungsMode(),form.doc) ? "valid" : "invalid";
            // index is zero-based. The first cell shows index + 1 and is always marked valid, so
            // record 0 appears as "1".
            return "<tr class='" + _valid + "'>" +
                getTD((index + 1).ToString(), true) +
                getTD(name, record.isValidName() && record.isValidVorname()) +
                getTD(record.E2E, record.isValidE2E()) +
                getTD(record.BIC, record.isValidBIC()) +
                getTD(record.IBAN, record.isValidIBAN()) +
                getTDR(betragStr, record.isValidBetrag()) +
                getTD(record.Zweck, record.isValidZweck()) +
                "</tr>";
        }

        /// <summary>
        /// Direct-debit variant of the row builder for printDocumentData, with nine cells. Mandate
        /// and mandate date are inserted after the E2E cell, both right-aligned. Validity marking
        /// works as in the transfer variant, and the per-cell classes let the stylesheet flag each
        /// failing field separately.
        /// </summary>
        string getTableRowTextLastSchrift(int index, Mitgliedsdaten record)
        {
            // Same fallback as the transfer row: a Betrag that cannot be parsed prints as zero.
            int betrag = 0;
            try
            {
                betrag = int.Parse(record.Betrag);
            }
            catch (Exception) { }

            string name = record.Name + (record.Vorname.Length > 0 ? ", " + record.Vorname : "");
            // Same cents-to-currency conversion as the transfer row, using the current culture's
            // decimal separator.
            string betragStr = (betrag / 100.0).ToString("0.00") + " €";
            // The mode is read from the document here too rather than assumed, so the row-level
            // check follows the document's actual setting.
            string _valid = record.isValidSEPA(form.doc.isUeberweisungsMode(),form.doc) ? "valid" : "invalid";
            return "<tr class='" + _valid + "'>" +
                getTD((index + 1).ToString(), true) +
                getTD(name, record.isValidName() && record.isValidVorname()) +
                getTD(record.E2E, record.isValidE2E()) +
                getTDR(record.Mandat, record.isValidMandat(form.doc.checkUniqueMandat)) +
                getTDR(record.Mandatsdatum, record.isValidMandatsdatum()) +
                getTD(record.BIC, record.isValidBIC()) +
                getTD(record.IBAN, record.isValidIBAN()) +
                getTDR(betragStr, record.isValidBetrag()) +
                getTD(record.Zweck, record.isValidZweck()) +
                "</tr>";
        }

        /// <summary>
        /// Prints the records currently being edited, not a generated file.
        /// form.doc.isUeberweisungsMode() selects the layout: seven columns for transfers, or nine
        /// columns plus a creditor ID row for direct debits. Rows come from getMitgliedAt for
        /// indexes 0 to getMitgliedsCount() - 1. An empty list prints the header block, a record
        /// count of 0 and a table with only its heading row.
        /// </summary>
        public void printDocumentData()
        {
            // Calls the script function showPrintPreview in the page shown by form.wb before the
            // print page is built. This acts on the main browser's document, not on the printing
            // browser that printHTML creates later.
            form.wb.Document.InvokeScript("showPrintPreview");
            /*Document hat einzelne Textfelder:
            * Vollstaendiger Name
            * BIC
            * IBAN
            * CreditorID
            */
            string html = "<html><head><meta http-equiv='content-type' content='text/html; charset=utf-8' /><title>SEPAmacher-Ausgabe vom " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "</title>  <link rel='stylesheet' type='text/css' href='" + SEPAmacherForm.basePath + "basics\\printSEPAmacher.css' /></head>";
            // docPath is encoded, so a path containing & or < prints literally. The title above
            // uses the current time, not a time stored in the document.
            html += "<body><h1>SEPAmacher-Ausgabe</h1><p>Inhalt der Datei: " + htmlText(form.doc.docPath) + "</p>";
            // Both branches build the same creditor table layout. Only the direct-debit branch
            // adds the creditor ID row and the mandate columns.
            if (form.doc.isUeberweisungsMode())
            {
                // The count row and the loop below both use getMitgliedsCount(), so the printed
                // count matches the number of data rows.
                html += "<table id='creditor'><tr><td>Auftraggeber</td><td>" + htmlText(form.doc.Name) + "</td></tr><tr><td>BIC:</td><td>" + htmlText(form.doc.BIC) + "</td></tr><tr><td>IBAN:</td><td>" + htmlText(form.doc.IBAN) + "</td></tr><tr><td>Anzahl der Datensätze:</td><td>" + form.doc.getMitgliedsCount().ToString() + "</td></tr></table>";
                
                // The data-edit-table class is what the printSEPAmacher stylesheet can target for
                // the row and cell validity classes.
                html += "<table class='data-edit-table'>";
                // The header cells must stay in the same order as the cells produced by
                // getTableRowTextUeberweisung, or the columns will be mislabelled.
                html += "<thead><tr><td>Nr</td><td>Name</td><td>ID</td><td>BIC</td><td>IBAN</td><td>Betrag</td><td>Verwendungszweck</td></tr></thead>";
                // The count is read again on every pass, and records are fetched by index from the
                // document rather than copied into a list first.
                for (int i = 0; i < form.doc.getMitgliedsCount(); i++)
                {
                    // The index is passed so the row can print a one-based number.
                    html += getTableRowTextUeberweisung(i, form.doc.getMitgliedAt(i));
                }
                html += "</table>";
                html += "</body></html>";
            }
            else
            {
                // Same creditor block as the transfer branch, with the creditor ID inserted after
                // the name.
                html += "<table id='creditor'><tr><td>Auftraggeber</td><td>" + htmlText(form.doc.Name) + "</td></tr><tr><td>Gläubiger ID:</td><td>" + htmlText(form.doc.CreditorID) + "</td></tr><tr><td>BIC:</td><td>" + htmlText(form.doc.BIC) + "</td></tr><tr><td>IBAN:</td><td>" + htmlText(form.doc.IBAN) + "</td></tr><tr><td>Anzahl der Datensätze:</td><td>" + form.doc.getMitgliedsCount().ToString() + "</td></tr></table>";

                html += "<table class='data-edit-table'>";
                // The header columns must stay in step with the nine cells of
                // getTableRowTextLastSchrift, including the mandate and mandate date positions.
                html += "<thead><tr><td>Nr</td><td>Name</td><td>ID</td><td>Mandat</td><td>Mandatsdatum</td><td>BIC</td><td>IBAN</td><td>Betrag</td><td>Verwendungszweck</td></tr></thead>";
                for (int i = 0; i < form.doc.getMitgliedsCount(); i++)
                {
                    // Each record is rendered with the direct-debit row builder, which adds the
                    // mandate and mandate date cells.
                    html += getTableRowTextLastSchrift(i, form.doc.getMitgliedAt(i));
                }
                html += "</table>";
                html += "</body></html>";
            }
            // Hands the finished page to printHTML. The preview appears later, once the printing
            // browser has loaded it.
            printHTML(html);
        }

        #region begleiter
        /// <summary>
        /// Prints a cover sheet for a generated collective order. The overload is chosen by
        /// comparing exact runtime types, so an order whose type is a subclass of a listed type, or
        /// not listed at all, prints nothing. A null sammelAuftrag throws NullReferenceException at
        /// the first GetType call. The German comment lists the fields the sheet contains.
        /// </summary>
        public void printSEPAFileBegleiter(SEPAFile file)
        {
            /*Dokumentaufbau:
             * SEPA-Begleitzettel
             * Belegloser Datentraegeraustausch - Sammellastschrift
             * 
             * Erstellungsdatum
             * Ausfuehrungsdatum
             * Anzahl der Datensaetze
             * Name des Auftraggebers
             * Glaeubiger-ID des Auftraggebers
             * Kontonummer des Auftraggebers
             * Bankleitzahl des Auftraggebers
             * 
             * Ort, datum, unterschrift:
             */

            if (file.sammelAuftrag.GetType() == typeof(SammelLastschrift))
            {
                // The cast makes overload resolution pick the matching printSammelAuftragBegleiter
                // at compile time, because only the cast expression carries the specific type.
                printSammelAuftragBegleiter((SammelLastschrift)file.sammelAuftrag);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelUeberweisung))
            {
                printSammelAuftragBegleiter((SammelUeberweisung)file.sammelAuftrag);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelUeberweisung3))
            {
                printSammelAuftragBegleiter((SammelUeberweisung3)file.sammelAuftrag);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelUeberweisung2016))
            {
                printSammelAuftragBegleiter((SammelUeberweisung2016)file.sammelAuftrag);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelLastschrift3))
            {
                printSammelAuftragBegleiter((SammelLastschrift3)file.sammelAuftrag);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelLastschrift2016))
            {
                printSammelAuftragBegleiter((SammelLastschrift2016)file.sammelAuftrag);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelLastschriftRB6))
            {
                printSammelAuftragBegleiter((SammelLastschriftRB6)file.sammelAuftrag);
            }
        }

        /// <summary>
        /// Cover sheet for SammelLastschrift3. The execution date, creditor ID, BIC, IBAN,
        /// transaction type and booking mode come from the first payment-information block only.
        /// Count, control sum and initiator name come from the order as a whole, so a file with
        /// several blocks shows block 0's creditor data next to the totals of all blocks.
        /// </summary>
        public void printSammelAuftragBegleiter(SammelLastschrift3 sls)
        {
            // Block 0 is read unconditionally below, so an order without blocks is rejected with
            // an exception. It is thrown before printHTML runs and reaches the caller.
            if(sls.GetPmntInstructionInfoCount()==0)
            {
                throw new Exception("Erstellung eines Begleiters für eine leere Sammellastschrift ist nicht möglich!");
            }
            PaymentInstructionInformationLastschrift3 pmntInfo;
            pmntInfo = sls.GetPmntInstructionInfo(0);
            // XHTML strict document in German. The head is finished by the next statement.
            string html = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Strict//EN\"  \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"de\" dir=\"ltr\"><head>\n";

            // The empty row followed by the row with bottom borders draws a signature line above
            // the "Ort, Datum, Unterschrift" caption. Debit cover sheets pass an empty string as
            // the second argument of GetTransactionModeString, while the transfer variants pass
            // getInstructionPriority().
            html += "<title>SEPA-Begleitzettel</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><title>SEPAmacher-Sammellastschrift</title>  <link rel='stylesheet' type='text/css' href='" + SEPAmacherForm.basePath + "basics\\printSammelLastschriftBegleiter.css' /></head><body><h1>SEPA-Begleitzettel</h1><h2>Belegloser Datenträgeraustausch - Sammellastschrift</h2><table><tr><td>Erstellungsdatum:</td><td class=\"right\">" + sls.creationTime.ToString() + "</td></tr><tr><td>Ausführungsdatum:</td><td class=\"right\">" + pmntInfo.requestedCollectionDate.ToShortDateString() + "</td></tr><tr><td>Anzahl der Datensätze:</td><td class=\"right\">" + sls.transactionCount.ToString() + "</td></tr><tr><td>Summe der Beträge in EUR:</td><td class=\"right\">" + sls.controlSum.ToString() + "</td></tr><tr><td>Name des Auftraggebers</td><td class=\"right\">" + htmlText(sls.InitiatorName) + "</td></tr><tr><td>Gläubiger-ID des Auftraggebers</td><td class=\"right\">" + htmlText(pmntInfo.privatIdentification) + "</td></tr><tr><td>BIC:</td><td class=\"right\">" + htmlText(pmntInfo.creditorBIC) + "</td></tr><tr><td>IBAN:</td><td class=\"right\">" + htmlText(pmntInfo.creditorIBAN) + "</td></tr><tr><td>Dateityp:</td><td class=\"right\">" + sls.getTypeName() + "</td></tr><tr><td>Transaktionstyp:</td><td class=\"right\">" + SEPAmacherMainDocument.GetTransactionModeString(pmntInfo.getTransactionType(),"") + "</td></tr><tr><td>Buchungsdarstellung:</td><td class=\"right\">" + SEPAmacherMainDocument.GetBatchBookingString(pmntInfo.batchBooking) + "</td></tr><tr><td><br /><br /></td><td class=\"right\"></td></tr><tr><td style=\"border-bottom: 1px solid black\"></td><td style=\"border-bottom: 1px solid black; padding-right:20px\"></td></tr><tr><td class=\"mini\">Ort, Datum, Unterschrift</td><td class=\"mini\"></td></tr></table></body></html>";
            // No check is made that the control sum fits any format; it is printed through its own
            // ToString.
            printHTML(html);
        }
                
        /// <summary>
        /// Cover sheet for SammelLastschrift2016, with the same layout and the same rule that
        /// block-specific fields come from block 0. It reads from
        /// PaymentInstructionInformationLastschrift2016 blocks.
        /// </summary>
        public void printSammelAuftragBegleiter(SammelLastschrift2016 sls)
        {
            // The same empty-order guard applies, because block 0 is read directly afterwards.
            if(sls.GetPmntInstructionInfoCount()==0)
            {
                throw new Exception("Erstellung eines Begleiters für eine leere Sammellastschrift ist nicht möglich!");
            }
            PaymentInstructionInformationLastschrift2016 pmntInfo;
            pmntInfo = sls.GetPmntInstructionInfo(0);
            string html = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Strict//EN\"  \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"de\" dir=\"ltr\"><head>\n";

            html += "<title>SEPA-Begleitzettel</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><title>SEPAmacher-Sammellastschrift</title>  <link rel='stylesheet' type='text/css' href='" + SEPAmacherForm.basePath + "basics\\printSammelLastschriftBegleiter.css' /></head><body><h1>SEPA-Begleitzettel</h1><h2>Belegloser Datenträgeraustausch - Sammellastschrift</h2><table><tr><td>Erstellungsdatum:</td><td class=\"right\">" + sls.creationTime.ToString() + "</td></tr><tr><td>Ausführungsdatum:</td><td class=\"right\">" + pmntInfo.requestedCollectionDate.ToShortDateString() + "</td></tr><tr><td>Anzahl der Datensätze:</td><td class=\"right\">" + sls.transactionCount.ToString() + "</td></tr><tr><td>Summe der Beträge in EUR:</td><td class=\"right\">" + sls.controlSum.ToString() + "</td></tr><tr><td>Name des Auftraggebers</td><td class=\"right\">" + htmlText(sls.InitiatorName) + "</td></tr><tr><td>Gläubiger-ID des Auftraggebers</td><td class=\"right\">" + htmlText(pmntInfo.privatIdentification) + "</td></tr><tr><td>BIC:</td><td class=\"right\">" + htmlText(pmntInfo.creditorBIC) + "</td></tr><tr><td>IBAN:</td><td class=\"right\">" + htmlText(pmntInfo.creditorIBAN) + "</td></tr><tr><td>Dateityp:</td><td class=\"right\">" + sls.getTypeName() + "</td></tr><tr><td>Transaktionstyp:</td><td class=\"right\">" + SEPAmacherMainDocument.GetTransactionModeString(pmntInfo.getTransactionType(),"") + "</td></tr><tr><td>Buchungsdarstellung:</td><td class=\"right\">" + SEPAmacherMainDocument.GetBatchBookingString(pmntInfo.batchBooking) + "</td></tr><tr><td><br /><br /></td><td class=\"right\"></td></tr><tr><td style=\"border-bottom: 1px solid black\"></td><td style=\"border-bottom: 1px solid black; padding-right:20px\"></td></tr><tr><td class=\"mini\">Ort, Datum, Unterschrift</td><td class=\"mini\"></td></tr></table></body></html>";
            printHTML(html);
        }

        /// <summary>
        /// Cover sheet for SammelLastschriftRB6. This type uses the same block type as
        /// SammelLastschrift3 (PaymentInstructionInformationLastschrift3) and produces a sheet
        /// identical in layout and content rules.
        /// </summary>
        public void printSammelAuftragBegleiter(SammelLastschriftRB6 sls)
        {
            // RB6 orders without blocks are rejected here for the same reason as the other
            // block-based debit types.
            if(sls.GetPmntInstructionInfoCount()==0)
            {
                throw new Exception("Erstellung eines Begleiters für eine leere Sammellastschrift ist nicht möglich!");
            }
            PaymentInstructionInformationLastschrift3 pmntInfo;
            pmntInfo = sls.GetPmntInstructionInfo(0);
            string html = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Strict//EN\"  \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"de\" dir=\"ltr\"><head>\n";

            html += "<title>SEPA-Begleitzettel</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><title>SEPAmacher-Sammellastschrift</title>  <link rel='stylesheet' type='text/css' href='" + SEPAmacherForm.basePath + "basics\\printSammelLastschriftBegleiter.css' /></head><body><h1>SEPA-Begleitzettel</h1><h2>Belegloser Datenträgeraustausch - Sammellastschrift</h2><table><tr><td>Erstellungsdatum:</td><td class=\"right\">" + sls.creationTime.ToString() + "</td></tr><tr><td>Ausführungsdatum:</td><td class=\"right\">" + pmntInfo.requestedCollectionDate.ToShortDateString() + "</td></tr><tr><td>Anzahl der Datensätze:</td><td class=\"right\">" + sls.transactionCount.ToString() + "</td></tr><tr><td>Summe der Beträge in EUR:</td><td class=\"right\">" + sls.controlSum.ToString() + "</td></tr><tr><td>Name des Auftraggebers</td><td class=\"right\">" + htmlText(sls.InitiatorName) + "</td></tr><tr><td>Gläubiger-ID des Auftraggebers</td><td class=\"right\">" + htmlText(pmntInfo.privatIdentification) + "</td></tr><tr><td>BIC:</td><td class=\"right\">" + htmlText(pmntInfo.creditorBIC) + "</td></tr><tr><td>IBAN:</td><td class=\"right\">" + htmlText(pmntInfo.creditorIBAN) + "</td></tr><tr><td>Dateityp:</td><td class=\"right\">" + sls.getTypeName() + "</td></tr><tr><td>Transaktionstyp:</td><td class=\"right\">" + SEPAmacherMainDocument.GetTransactionModeString(pmntInfo.getTransactionType(),"") + "</td></tr><tr><td>Buchungsdarstellung:</td><td class=\"right\">" + SEPAmacherMainDocument.GetBatchBookingString(pmntInfo.batchBooking) + "</td></tr><tr><td><br /><br /></td><td class=\"right\"></td></tr><tr><td style=\"border-bottom: 1px solid black\"></td><td style=\"border-bottom: 1px solid black; padding-right:20px\"></td></tr><tr><td class=\"mini\">Ort, Datum, Unterschrift</td><td class=\"mini\"></td></tr></table></body></html>";
            printHTML(html);
        }

        /// <summary>
        /// Cover sheet for SammelLastschrift, which holds date, creditor name, identification, BIC
        /// and IBAN directly on the order rather than in payment blocks. For that reason there is
        /// no empty-order guard. The transaction type is the fixed text "Normal (CORE)" instead of
        /// a lookup.
        /// </summary>
        public void printSammelAuftragBegleiter(SammelLastschrift sls)
        {

            string html = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Strict//EN\"  \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"de\" dir=\"ltr\"><head>\n";

            html += "<title>SEPA-Begleitzettel</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><title>SEPAmacher-Sammellastschrift</title>  <link rel='stylesheet' type='text/css' href='" + SEPAmacherForm.basePath + "basics\\printSammelLastschriftBegleiter.css' /></head><body><h1>SEPA-Begleitzettel</h1><h2>Belegloser Datenträgeraustausch - Sammellastschrift</h2><table><tr><td>Erstellungsdatum:</td><td class=\"right\">" + sls.creationTime.ToString() + "</td></tr><tr><td>Ausführungsdatum:</td><td class=\"right\">" + sls.requestedCollectionDate.ToShortDateString() + "</td></tr><tr><td>Anzahl der Datensätze:</td><td class=\"right\">" + sls.transactionCount.ToString() + "</td></tr><tr><td>Summe der Beträge in EUR:</td><td class=\"right\">" + sls.controlSum.ToString() + "</td></tr><tr><td>Name des Auftraggebers</td><td class=\"right\">" + htmlText(sls.creditorName) + "</td></tr><tr><td>Gläubiger-ID des Auftraggebers</td><td class=\"right\">" + htmlText(sls.privatIdentification) + "</td></tr><tr><td>BIC:</td><td class=\"right\">" + htmlText(sls.creditorBIC) + "</td></tr><tr><td>IBAN:</td><td class=\"right\">" + htmlText(sls.creditorIBAN) + "</td></tr><tr><td>Dateityp:</td><td class=\"right\">" + sls.getTypeName() + "</td></tr><tr><td>Transaktionstyp:</td><td class=\"right\">Normal (CORE)</td></tr><tr><td>Buchungsdarstellung:</td><td class=\"right\">" + SEPAmacherMainDocument.GetBatchBookingString(sls.batchBooking) + "</td></tr><tr><td><br /><br /></td><td class=\"right\"></td></tr><tr><td style=\"border-bottom: 1px solid black\"></td><td style=\"border-bottom: 1px solid black; padding-right:20px\"></td></tr><tr><td class=\"mini\">Ort, Datum, Unterschrift</td><td class=\"mini\"></td></tr></table></body></html>";
            printHTML(html);
        }
        /// <summary>
        /// Transfer cover sheet. It has no creditor ID row, the account shown is the paying side
        /// (debitorName, debitorBIC, debitorIBAN), the date is requestedExecutionDate, and the
        /// transaction type is the fixed text "Normal".
        /// </summary>
        public void printSammelAuftragBegleiter(SammelUeberweisung slue)
        {
            string html = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Strict//EN\"  \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"de\" dir=\"ltr\"><head>\n";

            html += "<title>SEPA-Begleitzettel</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><title>SEPAmacher-Sammelüberweisung</title>  <link rel='stylesheet' type='text/css' href='" + SEPAmacherForm.basePath + "basics\\printSammelLastschriftBegleiter.css' /></head><body><h1>SEPA-Begleitzettel</h1><h2>Belegloser Datenträgeraustausch - Sammelüberweisung</h2><table><tr><td>Erstellungsdatum:</td><td class=\"right\">" + slue.creationTime.ToString() + "</td></tr><tr><td>Ausführungsdatum:</td><td class=\"right\">" + slue.requestedExecutionDate.ToShortDateString() + "</td></tr><tr><td>Anzahl der Datensätze:</td><td class=\"right\">" + slue.transactionCount.ToString() + "</td></tr><tr><td>Summe der Beträge in EUR:</td><td class=\"right\">" + slue.controlSum.ToString() + "</td></tr><tr><td>Name des Auftraggebers</td><td class=\"right\">" + htmlText(slue.debitorName) + "</td></tr><tr><td>BIC:</td><td class=\"right\">" + htmlText(slue.debitorBIC) + "</td></tr><tr><td>IBAN:</td><td class=\"right\">" + htmlText(slue.debitorIBAN) + "</td></tr><tr><td>Dateityp:</td><td class=\"right\">" + slue.getTypeName() + "</td></tr><tr><td>Transaktionstyp:</td><td class=\"right\">Normal</td></tr><tr><td>Buchungsdarstellung:</td><td class=\"right\">" + SEPAmacherMainDocument.GetBatchBookingString(slue.batchBooking) + "</td></tr><tr><td><br /><br /></td><td class=\"right\"></td></tr><tr><td style=\"border-bottom: 1px solid black\"></td><td style=\"border-bottom: 1px solid black; padding-right:20px\"></td></tr><tr><td class=\"mini\">Ort, Datum, Unterschrift</td><td class=\"mini\"></td></tr></table></body></html>";
            printHTML(html);
        }

		 /// <summary>
		 /// Cover sheet for SammelUeberweisung3, built like the SammelUeberweisung sheet. Here the
		 /// transaction type comes from GetTransactionModeString, using the order's transaction
		 /// type and instruction priority.
		 /// </summary>
		 public void printSammelAuftragBegleiter(SammelUeberweisung3 slue)
        {

            string html = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Strict//EN\"  \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"de\" dir=\"ltr\"><head>\n";

            html += "<title>SEPA-Begleitzettel</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><title>SEPAmacher-Sammelüberweisung</title>  <link rel='stylesheet' type='text/css' href='" + SEPAmacherForm.basePath + "basics\\printSammelLastschriftBegleiter.css' /></head><body><h1>SEPA-Begleitzettel</h1><h2>Belegloser Datenträgeraustausch - Sammelüberweisung</h2><table><tr><td>Erstellungsdatum:</td><td class=\"right\">" + slue.creationTime.ToString() + "</td></tr><tr><td>Ausführungsdatum:</td><td class=\"right\">" + slue.requestedExecutionDate.ToShortDateString() + "</td></tr><tr><td>Anzahl der Datensätze:</td><td class=\"right\">" + slue.transactionCount.ToString() + "</td></tr><tr><td>Summe der Beträge in EUR:</td><td class=\"right\">" + slue.controlSum.ToString() + "</td></tr><tr><td>Name des Auftraggebers</td><td class=\"right\">" + htmlText(slue.debitorName) + "</td></tr><tr><td>BIC:</td><td class=\"right\">" + htmlText(slue.debitorBIC) + "</td></tr><tr><td>IBAN:</td><td class=\"right\">" + htmlText(slue.debitorIBAN) + "</td></tr><tr><td>Dateityp:</td><td class=\"right\">" + slue.getTypeName() + "</td></tr><tr><td>Transaktionstyp:</td><td class=\"right\">" + SEPAmacherMainDocument.GetTransactionModeString(slue.getTransactionType(), slue.getInstructionPriority()) + "</td></tr><tr><td>Buchungsdarstellung:</td><td class=\"right\">" + SEPAmacherMainDocument.GetBatchBookingString(slue.batchBooking) + "</td></tr><tr><td><br /><br /></td><td class=\"right\"></td></tr><tr><td style=\"border-bottom: 1px solid black\"></td><td style=\"border-bottom: 1px solid black; padding-right:20px\"></td></tr><tr><td class=\"mini\">Ort, Datum, Unterschrift</td><td class=\"mini\"></td></tr></table></body></html>";
            printHTML(html);
        }


        /// <summary>
        /// Cover sheet for SammelUeberweisung2016, identical in layout and lookups to the
        /// SammelUeberweisung3 overload.
        /// </summary>
        public void printSammelAuftragBegleiter(SammelUeberweisung2016 slue)
        {
            string html = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Strict//EN\"  \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"de\" dir=\"ltr\"><head>\n";

            html += "<title>SEPA-Begleitzettel</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><title>SEPAmacher-Sammelüberweisung</title>  <link rel='stylesheet' type='text/css' href='" + SEPAmacherForm.basePath + "basics\\printSammelLastschriftBegleiter.css' /></head><body><h1>SEPA-Begleitzettel</h1><h2>Belegloser Datenträgeraustausch - Sammelüberweisung</h2><table><tr><td>Erstellungsdatum:</td><td class=\"right\">" + slue.creationTime.ToString() + "</td></tr><tr><td>Ausführungsdatum:</td><td class=\"right\">" + slue.requestedExecutionDate.ToShortDateString() + "</td></tr><tr><td>Anzahl der Datensätze:</td><td class=\"right\">" + slue.transactionCount.ToString() + "</td></tr><tr><td>Summe der Beträge in EUR:</td><td class=\"right\">" + slue.controlSum.ToString() + "</td></tr><tr><td>Name des Auftraggebers</td><td class=\"right\">" + htmlText(slue.debitorName) + "</td></tr><tr><td>BIC:</td><td class=\"right\">" + htmlText(slue.debitorBIC) + "</td></tr><tr><td>IBAN:</td><td class=\"right\">" + htmlText(slue.debitorIBAN) + "</td></tr><tr><td>Dateityp:</td><td class=\"right\">" + slue.getTypeName() + "</td></tr><tr><td>Transaktionstyp:</td><td class=\"right\">" + SEPAmacherMainDocument.GetTransactionModeString(slue.getTransactionType(), slue.getInstructionPriority()) + "</td></tr><tr><td>Buchungsdarstellung:</td><td class=\"right\">" + SEPAmacherMainDocument.GetBatchBookingString(slue.batchBooking) + "</td></tr><tr><td><br /><br /></td><td class=\"right\"></td></tr><tr><td style=\"border-bottom: 1px solid black\"></td><td style=\"border-bottom: 1px solid black; padding-right:20px\"></td></tr><tr><td class=\"mini\">Ort, Datum, Unterschrift</td><td class=\"mini\"></td></tr></table></body></html>";
            printHTML(html);
        }
        #endregion

        #region auftrag
        /// <summary>
        /// Prints the full listing of an order, dispatching on exact runtime type like
        /// printSEPAFileBegleiter, so unlisted or derived types print nothing. The three
        /// block-based debit types build their body through getSammelAuftragHTML. The other four
        /// build the whole page inline.
        /// </summary>
        public void printSEPAFile(SEPAFile file)
        {
            if (file.sammelAuftrag.GetType() == typeof(SammelLastschrift))
            {
                // As in the cover-sheet dispatch, the cast selects the specific overload at
                // compile time.
                printSammelAuftrag((SammelLastschrift)file.sammelAuftrag);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelLastschrift3))
            {
                printSammelAuftrag((SammelLastschrift3)file.sammelAuftrag);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelLastschrift2016))
            {
                printSammelAuftrag((SammelLastschrift2016)file.sammelAuftrag);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelLastschriftRB6))
            {
                printSammelAuftrag((SammelLastschriftRB6)file.sammelAuftrag);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelUeberweisung))
            {
                printSammelAuftrag((SammelUeberweisung)file.sammelAuftrag);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelUeberweisung3))
            {
                printSammelAuftrag((SammelUeberweisung3)file.sammelAuftrag);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelUeberweisung2016))
            {
                printSammelAuftrag((SammelUeberweisung2016)file.sammelAuftrag);
            }
        }

        /// <summary>
        /// Full listing for a SammelLastschrift. It prints a creditor summary table and then one
        /// row per single debit, fetched by index from 0 to getEinzelLastschriftCount() - 1.
        /// </summary>
        public void printSammelAuftrag(SammelLastschrift last)
        {
            // The title carries the order's creation date and time, not the time of printing, so
            // reprints of one order share a title.
            string html = "<head><meta http-equiv='content-type' content='text/html; charset=utf-8' /><title>SEPAmacher-Sammellastschrift" + last.creationTime.ToShortDateString() + " " + last.creationTime.ToShortTimeString() + "</title>  <link rel='stylesheet' type='text/css' href='" + SEPAmacherForm.basePath + "basics\\printSammelLastschrift.css' /></head><html><body><h1>SEPAmacher-Sammellastschrift</h1>";
            html += "<p>Details zur SEPA-Sammellastschrift vom " + last.creationTime.ToShortDateString() + ", " + last.creationTime.ToShortTimeString() + " Uhr</p>";
            // For this order type the transaction type is the fixed text "Normal (CORE)".
            // controlSum is printed through its own ToString with "€" appended, so its decimal
            // separator follows the current culture.
            html += "<table id='creditor'><tr><td>Auftraggeber:</td><td>"+htmlText(last.getInitiatorName())+"</td></tr><tr><td>Gläubiger ID:</td><td>"+htmlText(last.privatIdentification)+"</td></tr><tr><td>BIC:</td><td>"+htmlText(last.getInitiatorBIC())+"</td></tr><tr><td>IBAN:</td><td>"+htmlText(last.getInitiatorIBAN())+"</td></tr>" +
                "<tr><td>Dateityp:</td><td>"+last.getTypeName()+"</td></tr>"+
            "<tr><td>Transaktionstyp:</td><td>Normal (CORE)</td></tr><tr><td>Buchungsdarstellung:</td><td>" + SEPAmacherMainDocument.GetBatchBookingString(last.batchBooking) + "</td></tr>"+
            "<tr><td>Ausführungsdatum:</td><td>"+last.getInitiationDate()+"</td></tr><tr><td>Anzahl der Einträge:</td><td>"+last.getTransactionCount()+"</td></tr><tr><td>Summe der Einträge:</td><td>"+last.controlSum.ToString()+"€</td></tr></table>";


            // Eight header columns. The mandate column sits between ID and IBAN, and BIC follows
            // IBAN, unlike the member-list printout.
            html += "<table id='datarecords'><tr><th>Nr</th><th>Name</th><th>ID</th><th>Mandat</th><th>IBAN</th><th>BIC</th><th>Betrag in €</th><th>Zweck</th></tr>";
            for (int i = 0; i < last.getEinzelLastschriftCount(); i++)
            {
                DirectDebitTransactionInformation einzelLast;
                einzelLast=last.getEinzelLastschrift(i);

                // The stored amount text is shown with its dot swapped for a comma, so "12.50"
                // becomes "12,50". The text is not parsed, so its digits are printed unchanged.
                string _Amt = einzelLast.InstdAmt.value.Replace(".",",");

                // Striping starts from the zero-based index: the first printed row (Nr 1) gets
                // "even" and the second gets "odd".
                string _ClassOdd = (i % 2 == 0) ? "even" : "odd";

                // The name attribute holds the zero-based index, while the first cell shows index
                // + 1.
                html += "<tr class='"+ _ClassOdd + "' name='" + i.ToString() + "'><td>" + (i + 1).ToString() + "</td><td>" + htmlText(einzelLast.Dbtr.Name) + "</td><td>" + htmlText(einzelLast.PmtId.EndToEndIdentification) + "</td><td>" + htmlText(einzelLast.DrctDbtTx.MndtRltdInf.MandateIdentification) + "</td><td>" + htmlText(einzelLast.DbtrAcct.Identification.IBAN) + "</td><td>" + htmlText(einzelLast.DbtrAgt.FinInstnId.BIC) + "</td><td style='text-align:right'>" + htmlText(_Amt) + "</td><td>" + htmlText(einzelLast.RmtInf.Unstructured) + "</td></tr>";
            }

            html += "</table>";

            html += "</body></html>";
            
            printHTML(html);
        }
        /// <summary>
        /// Returns an HTML fragment (a div without html or body) describing a SammelLastschrift3
        /// and all its payment-information blocks. printSammelAuftrag wraps it in a full page. The
        /// summary uses block 0's creditor data together with the order's totals. With more than
        /// one block, the data table gets a header row before each block's entries.
        /// </summary>
        public string getSammelAuftragHTML(SammelLastschrift3 last)
        {
            string html = "<div class='sammelauftrag-container'><h2>Details zur SEPA-Sammellastschrift vom " + last.creationTime.ToShortDateString() + ", " + last.creationTime.ToShortTimeString() + " Uhr</h2>";
            // With no blocks, only the heading and a note are returned, and neither table is
            // built.
            if (last.GetPmntInstructionInfoCount() == 0)
            {
                return html + "<p>Datei enthält keine Einträge</p>";
            }
            // Block 0 supplies the creditor ID, BIC, IBAN, transaction type and booking mode shown
            // in the summary, even when later blocks differ.
            PaymentInstructionInformationLastschrift3 pmntInfo = last.GetPmntInstructionInfo(0);
            // With exactly one block, the file type comes from getTypeName(). With several blocks,
            // a fixed label is printed instead.
            html += "<table id='creditor'><tr><td>Auftraggeber:</td><td>" + htmlText(last.getInitiatorName()) + "</td></tr><tr><td>Gläubiger ID:</td><td>" + htmlText(pmntInfo.privatIdentification) + "</td></tr><tr><td>BIC:</td><td>" + htmlText(pmntInfo.creditorBIC) + "</td></tr><tr><td>IBAN:</td><td>" + htmlText(pmntInfo.creditorIBAN) + "</td></tr>"
                    + (last.GetPmntInstructionInfoCount() == 1 ? "<tr><td>Dateityp:</td><td>" + last.getTypeName() + "</td></tr>" : "<tr><td>Dateityp:</td><td>Lastschriftsammler 2.7</td></tr>")
                    + "<tr><td>Transaktionstyp:</td><td>" + SEPAmacherMainDocument.GetTransactionModeString(pmntInfo.getTransactionType(),"") + "</td></tr><tr><td>Buchungsdarstellung:</td><td>" + SEPAmacherMainDocument.GetBatchBookingString(pmntInfo.batchBooking) + "</td></tr>"
                    + "<tr><td>Ausführungsdatum:</td><td>" + last.getInitiationDate() + "</td></tr><tr><td>Anzahl der Einträge:</td><td>" + last.getTransactionCount() + "</td></tr><tr><td>Summe der Einträge:</td><td>" + last.getControlSum() + "€</td></tr></table>";

            // Eight columns, which matches colspan='8' in the block header rows below so those
            // rows span the full width.
            html += "<table id='datarecords'><tr><th>Nr</th><th>Name</th><th>ID</th><th>Mandat</th><th>IBAN</th><th>BIC</th><th>Betrag in €</th><th>Zweck</th></tr>";
            // j walks the blocks in stored order, and pmntInfo is reassigned for each one.
            for (int j = 0; j < last.GetPmntInstructionInfoCount(); j++)
            {
                pmntInfo = last.GetPmntInstructionInfo(j);
                // Block headers appear only when there are at least two blocks. With a single
                // block, the entries follow the column header directly.
                if (last.GetPmntInstructionInfoCount() > 1)
                {
                    // A count above 1 gets the plural wording, for example 3 gives "3 Buchungen im
                    // Gesamtwert von". Counts of 1 and also 0 fall into the "Eine Buchung" branch.
                    // The amount is the block's getControlSum() text.
                    if (pmntInfo.transactionCount > 1)
                    {
                        // "en" is appended to the text of lastSchriftTyp to form the group label.
                        html += "<tr><td class='header' colspan='8'>" + pmntInfo.lastSchriftTyp.ToString() + "en: " + pmntInfo.transactionCount.ToString() + " Buchungen im Gesamtwert von " + pmntInfo.getControlSum() + " €</td></tr>";
                    }
                    else
                    {
                        html += "<tr><td class='header' colspan='8'>" + pmntInfo.lastSchriftTyp.ToString() + "en: Eine Buchung im Wert von " + pmntInfo.getControlSum() + " €</td></tr>";
                    }
                }
                // i restarts at 0 for every block, so within each block the numbering starts again
                // at 1 and the striping starts again at "even".
                for (int i = 0; i < pmntInfo.getEinzelLastschriftCount(); i++)
                {
                    DirectDebitTransactionInformation3 einzelLast;
                    einzelLast = pmntInfo.getEinzelLastschrift(i);

                    // The single-debit amount is shown as stored, with its dot replaced by a
                    // comma.
                    string _Amt = einzelLast.InstdAmt.value.Replace(".", ",");

                    string _ClassOdd = (i % 2 == 0) ? "even" : "odd";

                    // Same eight cells per row as the header: name, end-to-end ID, mandate, IBAN,
                    // BIC, amount and purpose, each encoded.
                    html += "<tr class='" + _ClassOdd + "' name='" + i.ToString() + "'><td>" + (i + 1).ToString() + "</td><td>" + htmlText(einzelLast.Dbtr.Name) + "</td><td>" + htmlText(einzelLast.PmtId.EndToEndIdentification) + "</td><td>" + htmlText(einzelLast.DrctDbtTx.MndtRltdInf.MandateIdentification) + "</td><td>" + htmlText(einzelLast.DbtrAcct.Identification.IBAN) + "</td><td>" + htmlText(einzelLast.DbtrAgt.FinInstnId.BIC) + "</td><td style='text-align:right'>" + htmlText(_Amt) + "</td><td>" + htmlText(einzelLast.RmtInf.Unstructured) + "</td></tr>";
                }
            }

            // The data table and the container div are closed together here.
            return html + "</table></div>";
        }

        /// <summary>
        /// Same fragment as the SammelLastschrift3 overload, built from 2016 block and entry types.
        /// The fixed file-type label used for several blocks is different.
        /// </summary>
        public string getSammelAuftragHTML(SammelLastschrift2016 last)
        {
            string html = "<div class='sammelauftrag-container'><h2>Details zur SEPA-Sammellastschrift vom " + last.creationTime.ToShortDateString() + ", " + last.creationTime.ToShortTimeString() + " Uhr</h2>";
            // An order with no blocks returns only the heading and a note.
            if (last.GetPmntInstructionInfoCount() == 0)
            {
                return html + "<p>Datei enthält keine Einträge</p>";
            }
            PaymentInstructionInformationLastschrift2016 pmntInfo = last.GetPmntInstructionInfo(0);
            html += "<table id='creditor'><tr><td>Auftraggeber:</td><td>" + htmlText(last.getInitiatorName()) + "</td></tr><tr><td>Gläubiger ID:</td><td>" + htmlText(pmntInfo.privatIdentification) + "</td></tr><tr><td>BIC:</td><td>" + htmlText(pmntInfo.creditorBIC) + "</td></tr><tr><td>IBAN:</td><td>" + htmlText(pmntInfo.creditorIBAN) + "</td></tr>"
                    + (last.GetPmntInstructionInfoCount() == 1 ? "<tr><td>Dateityp:</td><td>" + last.getTypeName() + "</td></tr>" : "<tr><td>Dateityp:</td><td>Lastschriftsammler 3.0</td></tr>")
                    + "<tr><td>Transaktionstyp:</td><td>" + SEPAmacherMainDocument.GetTransactionModeString(pmntInfo.getTransactionType(),"") + "</td></tr><tr><td>Buchungsdarstellung:</td><td>" + SEPAmacherMainDocument.GetBatchBookingString(pmntInfo.batchBooking) + "</td></tr>"
                    + "<tr><td>Ausführungsdatum:</td><td>" + last.getInitiationDate() + "</td></tr><tr><td>Anzahl der Einträge:</td><td>" + last.getTransactionCount() + "</td></tr><tr><td>Summe der Einträge:</td><td>" + last.getControlSum() + "€</td></tr></table>";

            html += "<table id='datarecords'><tr><th>Nr</th><th>Name</th><th>ID</th><th>Mandat</th><th>IBAN</th><th>BIC</th><th>Betrag in €</th><th>Zweck</th></tr>";
            for (int j = 0; j < last.GetPmntInstructionInfoCount(); j++)
            {
                pmntInfo = last.GetPmntInstructionInfo(j);
                // Group headers appear only when the file has two or more blocks.
                if (last.GetPmntInstructionInfoCount() > 1)
                {
                    if (pmntInfo.transactionCount > 1)
                    {
                        html += "<tr><td class='header' colspan='8'>" + pmntInfo.lastSchriftTyp.ToString() + "en: " + pmntInfo.transactionCount.ToString() + " Buchungen im Gesamtwert von " + pmntInfo.getControlSum() + " €</td></tr>";
                    }
                    else
                    {
                        html += "<tr><td class='header' colspan='8'>" + pmntInfo.lastSchriftTyp.ToString() + "en: Eine Buchung im Wert von " + pmntInfo.getControlSum() + " €</td></tr>";
                    }
                }
                // Entry numbering restarts for each block.
                for (int i = 0; i < pmntInfo.getEinzelLastschriftCount(); i++)
                {
                    DirectDebitTransactionInformation2016 einzelLast;
                    einzelLast = pmntInfo.getEinzelLastschrift(i);

                    string _Amt = einzelLast.InstdAmt.value.Replace(".", ",");

                    string _ClassOdd = (i % 2 == 0) ? "even" : "odd";

                    html += "<tr class='" + _ClassOdd + "' name='" + i.ToString() + "'><td>" + (i + 1).ToString() + "</td><td>" + htmlText(einzelLast.Dbtr.Name) + "</td><td>" + htmlText(einzelLast.PmtId.EndToEndIdentification) + "</td><td>" + htmlText(einzelLast.DrctDbtTx.MndtRltdInf.MandateIdentification) + "</td><td>" + htmlText(einzelLast.DbtrAcct.Identification.IBAN) + "</td><td>" + htmlText(einzelLast.DbtrAgt.FinInstnId.BIC) + "</td><td style='text-align:right'>" + htmlText(_Amt) + "</td><td>" + htmlText(einzelLast.RmtInf.Unstructured) + "</td></tr>";
                }
            }

            return html + "</table></div>";
        }


        /// <summary>
        /// Fragment for SammelLastschriftRB6. It uses the SammelLastschrift3 block and entry types
        /// and the same fixed multi-block label as that overload.
        /// </summary>
        public string getSammelAuftragHTML(SammelLastschriftRB6 last)
        {
            string html = "<div class='sammelauftrag-container'><h2>Details zur SEPA-Sammellastschrift vom " + last.creationTime.ToShortDateString() + ", " + last.creationTime.ToShortTimeString() + " Uhr</h2>";
            // An order with no blocks returns only the heading and a note.
            if (last.GetPmntInstructionInfoCount() == 0)
            {
                return html + "<p>Datei enthält keine Einträge</p>";
            }
            PaymentInstructionInformationLastschrift3 pmntInfo = last.GetPmntInstructionInfo(0);
            html += "<table id='creditor'><tr><td>Auftraggeber:</td><td>" + htmlText(last.getInitiatorName()) + "</td></tr><tr><td>Gläubiger ID:</td><td>" + htmlText(pmntInfo.privatIdentification) + "</td></tr><tr><td>BIC:</td><td>" + htmlText(pmntInfo.creditorBIC) + "</td></tr><tr><td>IBAN:</td><td>" + htmlText(pmntInfo.creditorIBAN) + "</td></tr>"
                    + (last.GetPmntInstructionInfoCount() == 1 ? "<tr><td>Dateityp:</td><td>" + last.getTypeName() + "</td></tr>" : "<tr><td>Dateityp:</td><td>Lastschriftsammler 2.7</td></tr>")
                    + "<tr><td>Transaktionstyp:</td><td>" + SEPAmacherMainDocument.GetTransactionModeString(pmntInfo.getTransactionType(),"") + "</td></tr><tr><td>Buchungsdarstellung:</td><td>" + SEPAmacherMainDocument.GetBatchBookingString(pmntInfo.batchBooking) + "</td></tr>"
                    + "<tr><td>Ausführungsdatum:</td><td>" + last.getInitiationDate() + "</td></tr><tr><td>Anzahl der Einträge:</td><td>" + last.getTransactionCount() + "</td></tr><tr><td>Summe der Einträge:</td><td>" + last.getControlSum() + "€</td></tr></table>";

            html += "<table id='datarecords'><tr><th>Nr</th><th>Name</th><th>ID</th><th>Mandat</th><th>IBAN</th><th>BIC</th><th>Betrag in €</th><th>Zweck</th></tr>";
            for (int j = 0; j < last.GetPmntInstructionInfoCount(); j++)
            {
                pmntInfo = last.GetPmntInstructionInfo(j);
                // Group headers appear only with two or more blocks. The wording follows the count
                // as in the other overloads.
                if (last.GetPmntInstructionInfoCount() > 1)
                {
                    if (pmntInfo.transactionCount > 1)
                    {
                        html += "<tr><td class='header' colspan='8'>" + pmntInfo.lastSchriftTyp.ToString() + "en: " + pmntInfo.transactionCount.ToString() + " Buchungen im Gesamtwert von " + pmntInfo.getControlSum() + " €</td></tr>";
                    }
                    else
                    {
                        html += "<tr><td class='header' colspan='8'>" + pmntInfo.lastSchriftTyp.ToString() + "en: Eine Buchung im Wert von " + pmntInfo.getControlSum() + " €</td></tr>";
                    }
                }
                // Entry numbering restarts for each block.
                for (int i = 0; i < pmntInfo.getEinzelLastschriftCount(); i++)
                {
                    DirectDebitTransactionInformation3 einzelLast;
                    einzelLast = pmntInfo.getEinzelLastschrift(i);

                    string _Amt = einzelLast.InstdAmt.value.Replace(".", ",");

                    string _ClassOdd = (i % 2 == 0) ? "even" : "odd";

                    html += "<tr class='" + _ClassOdd + "' name='" + i.ToString() + "'><td>" + (i + 1).ToString() + "</td><td>" + htmlText(einzelLast.Dbtr.Name) + "</td><td>" + htmlText(einzelLast.PmtId.EndToEndIdentification) + "</td><td>" + htmlText(einzelLast.DrctDbtTx.MndtRltdInf.MandateIdentification) + "</td><td>" + htmlText(einzelLast.DbtrAcct.Identification.IBAN) + "</td><td>" + htmlText(einzelLast.DbtrAgt.FinInstnId.BIC) + "</td><td style='text-align:right'>" + htmlText(_Amt) + "</td><td>" + htmlText(einzelLast.RmtInf.Unstructured) + "</td></tr>";
                }
            }

            return html + "</table></div>";
        }

        /// <summary>
        /// Full page for SammelLastschrift3. The title and heading wrap the fragment from
        /// getSammelAuftragHTML, so the empty-order note also appears on the printout when there
        /// are no blocks.
        /// </summary>
        public void printSammelAuftrag(SammelLastschrift3 last)
        {
            string html = "<head><meta http-equiv='content-type' content='text/html; charset=utf-8' /><title>SEPAmacher-Sammellastschrift" + last.creationTime.ToShortDateString() + " " + last.creationTime.ToShortTimeString() + "</title>  <link rel='stylesheet' type='text/css' href='" + SEPAmacherForm.basePath + "basics\\printSammelLastschrift.css' /></head><html><body><h1>SEPAmacher-Sammellastschrift</h1>";

            // The fragment brings its own h2 with the creation time and both tables.
            html += this.getSammelAuftragHTML(last);
            
            html += "</body></html>";

            printHTML(html);
        }

        /// <summary>
        /// Full page for SammelLastschrift2016, built the same way around its fragment.
        /// </summary>
        public void printSammelAuftrag(SammelLastschrift2016 last)
        {
            string html = "<head><meta http-equiv='content-type' content='text/html; charset=utf-8' /><title>SEPAmacher-Sammellastschrift" + last.creationTime.ToShortDateString() + " " + last.creationTime.ToShortTimeString() + "</title>  <link rel='stylesheet' type='text/css' href='" + SEPAmacherForm.basePath + "basics\\printSammelLastschrift.css' /></head><html><body><h1>SEPAmacher-Sammellastschrift</h1>";

            html += this.getSammelAuftragHTML(last);

            html += "</body></html>";

            printHTML(html);
        }

        /// <summary>
        /// Full page for SammelLastschriftRB6, built the same way around its fragment.
        /// </summary>
        public void printSammelAuftrag(SammelLastschriftRB6 last)
        {
            string html = "<head><meta http-equiv='content-type' content='text/html; charset=utf-8' /><title>SEPAmacher-Sammellastschrift" + last.creationTime.ToShortDateString() + " " + last.creationTime.ToShortTimeString() + "</title>  <link rel='stylesheet' type='text/css' href='" + SEPAmacherForm.basePath + "basics\\printSammelLastschrift.css' /></head><html><body><h1>SEPAmacher-Sammellastschrift</h1>";

            html += this.getSammelAuftragHTML(last);

            html += "</body></html>";

            printHTML(html);
        }

        /// <summary>
        /// Transfer listing for SammelUeberweisung. It has seven columns with no mandate, and the
        /// single transfers are fetched by index up to getEinzelUeberweisungCount() - 1. The
        /// transaction type is the fixed text "Normal (CORE)".
        /// </summary>
        public void printSammelAuftrag(SammelUeberweisung auftrag)
        {
            string html = "<head><meta http-equiv='content-type' content='text/html; charset=utf-8' /><title>SEPAmacher-Sammelüberweisung" + auftrag.creationTime.ToShortDateString() + " " + auftrag.creationTime.ToShortTimeString() + "</title>  <link rel='stylesheet' type='text/css' href='" + SEPAmacherForm.basePath + "basics\\printSammelLastschrift.css' /></head><html><body><h1>SEPAmacher-Sammelüberweisung</h1>";
            html += "<p>Details zur SEPA-Sammelüberweisung vom " + auftrag.creationTime.ToShortDateString() + ", " + auftrag.creationTime.ToShortTimeString() + " Uhr</p>";
            // The summary shows initiator name, BIC and IBAN through the order's getters. Unlike
            // the debit listings, there is no creditor ID row.
            html += "<table id='creditor'><tr><td>Auftraggeber:</td><td>" + htmlText(auftrag.getInitiatorName()) + "</td></tr><tr><td>BIC:</td><td>" + htmlText(auftrag.getInitiatorBIC()) + "</td></tr><tr><td>IBAN:</td><td>" + htmlText(auftrag.getInitiatorIBAN()) + "</td></tr>"
                + "<tr><td>Dateityp:</td><td>" + auftrag.getTypeName() + "</td></tr>"
                + "<tr><td>Transaktionstyp:</td><td>Normal (CORE)</td></tr><tr><td>Buchungsdarstellung:</td><td>" + SEPAmacherMainDocument.GetBatchBookingString(auftrag.batchBooking) + "</td></tr>"
                + "<tr><td>Ausführungsdatum:</td><td>" + auftrag.getInitiationDate() + "</td></tr><tr><td>Anzahl der Einträge:</td><td>" + auftrag.getTransactionCount() + "</td></tr><tr><td>Summe der Einträge:</td><td>" + auftrag.getControlSum() + "€</td></tr></table>";


            html += "<table id='datarecords'><tr><th>Nr</th><th>Name</th><th>ID</th><th>IBAN</th><th>BIC</th><th>Betrag in €</th><th>Zweck</th></tr>";
            for (int i = 0; i < auftrag.getEinzelUeberweisungCount(); i++)
            {
                CreditTransferTransactionInformation einzelUeberweisung;
                einzelUeberweisung = auftrag.getEinzelUeberweisung(i);

                // For transfers, the amount sits under Amt.InstdAmt. The dot is swapped for a
                // comma as in the debit listings.
                string _Amt = einzelUeberweisung.Amt.InstdAmt.value.Replace(".", ",");

                string _ClassOdd = (i % 2 == 0) ? "even" : "odd";

                // Each row shows the receiving side (Cdtr, CdtrAcct, CdtrAgt), encoded. Nr is the
                // one-based position.
                html += "<tr class='" + _ClassOdd + "' name='" + i.ToString() + "'><td>" + (i + 1).ToString() + "</td><td>" + htmlText(einzelUeberweisung.Cdtr.Name) + "</td><td>" + htmlText(einzelUeberweisung.PmtId.EndToEndIdentification) + "</td><td>" + htmlText(einzelUeberweisung.CdtrAcct.Identification.IBAN) + "</td><td>" + htmlText(einzelUeberweisung.CdtrAgt.FinInstnId.BIC) + "</td><td style='text-align:right'>" + htmlText(_Amt) + "</td><td>" + htmlText(einzelUeberweisung.RmtInf.Unstructured) + "</td></tr>";
            }

            html += "</table>";

            html += "</body></html>";
            printHTML(html);
        }
        
        /// <summary>
        /// Transfer listing for SammelUeberweisung3. The transaction type is looked up from the
        /// order's type and instruction priority instead of being fixed.
        /// </summary>
        public void printSammelAuftrag(SammelUeberweisung3 auftrag)
        {
            string html = "<head><meta http-equiv='content-type' content='text/html; charset=utf-8' /><title>SEPAmacher-Sammelüberweisung" + auftrag.creationTime.ToShortDateString() + " " + auftrag.creationTime.ToShortTimeString() + "</title>  <link rel='stylesheet' type='text/css' href='" + SEPAmacherForm.basePath + "basics\\printSammelLastschrift.css' /></head><html><body><h1>SEPAmacher-Sammelüberweisung</h1>";
            html += "<p>Details zur SEPA-Sammelüberweisung vom " + auftrag.creationTime.ToShortDateString() + ", " + auftrag.creationTime.ToShortTimeString() + " Uhr</p>";
            html += "<table id='creditor'><tr><td>Auftraggeber:</td><td>" + htmlText(auftrag.getInitiatorName()) + "</td></tr><tr><td>BIC:</td><td>" + htmlText(auftrag.getInitiatorBIC()) + "</td></tr><tr><td>IBAN:</td><td>" + htmlText(auftrag.getInitiatorIBAN()) + "</td></tr>"
                + "<tr><td>Dateityp:</td><td>" + auftrag.getTypeName() + "</td></tr>"
                + "<tr><td>Transaktionstyp:</td><td>" + SEPAmacherMainDocument.GetTransactionModeString(auftrag.getTransactionType(),auftrag.getInstructionPriority()) +"</td></tr><tr><td>Buchungsdarstellung:</td><td>" + SEPAmacherMainDocument.GetBatchBookingString(auftrag.batchBooking) +"</td></tr>"
                + "<tr><td>Ausführungsdatum:</td><td>" + auftrag.getInitiationDate() + "</td></tr><tr><td>Anzahl der Einträge:</td><td>" + auftrag.getTransactionCount() + "</td></tr><tr><td>Summe der Einträge:</td><td>" + auftrag.getControlSum() + "€</td></tr></table>";


            html += "<table id='datarecords'><tr><th>Nr</th><th>Name</th><th>ID</th><th>IBAN</th><th>BIC</th><th>Betrag in €</th><th>Zweck</th></tr>";
            for (int i = 0; i < auftrag.getEinzelUeberweisungCount(); i++)
            {
                CreditTransferTransactionInformation3 einzelUeberweisung;
                einzelUeberweisung = auftrag.getEinzelUeberweisung(i);

                // The amount is shown as stored text with a comma separator.
                string _Amt = einzelUeberweisung.Amt.InstdAmt.value.Replace(".", ",");

                string _ClassOdd = (i % 2 == 0) ? "even" : "odd";

                html += "<tr class='" + _ClassOdd + "' name='" + i.ToString() + "'><td>" + (i + 1).ToString() + "</td><td>" + htmlText(einzelUeberweisung.Cdtr.Name) + "</td><td>" + htmlText(einzelUeberweisung.PmtId.EndToEndIdentification) + "</td><td>" + htmlText(einzelUeberweisung.CdtrAcct.Identification.IBAN) + "</td><td>" + htmlText(einzelUeberweisung.CdtrAgt.FinInstnId.BIC) + "</td><td style='text-align:right'>" + htmlText(_Amt) + "</td><td>" + htmlText(einzelUeberweisung.RmtInf.Unstructured) + "</td></tr>";
            }

            html += "</table>";

            html += "</body></html>";
            printHTML(html);
        }

        /// <summary>
        /// Transfer listing for SammelUeberweisung2016, with a heading that adds "3.0". It differs
        /// from the other transfer listings in that a transfer without a creditor agent still
        /// prints.
        /// </summary>
        public void printSammelAuftrag(SammelUeberweisung2016 auftrag)
        {
            string html = "<head><meta http-equiv='content-type' content='text/html; charset=utf-8' /><title>SEPAmacher-Sammelüberweisung" + auftrag.creationTime.ToShortDateString() + " " + auftrag.creationTime.ToShortTimeString() + "</title>  <link rel='stylesheet' type='text/css' href='" + SEPAmacherForm.basePath + "basics\\printSammelLastschrift.css' /></head><html><body><h1>SEPAmacher-Sammelüberweisung 3.0</h1>";
            html += "<p>Details zur SEPA-Sammelüberweisung vom " + auftrag.creationTime.ToShortDateString() + ", " + auftrag.creationTime.ToShortTimeString() + " Uhr</p>";
            html += "<table id='creditor'><tr><td>Auftraggeber:</td><td>" + htmlText(auftrag.getInitiatorName()) + "</td></tr><tr><td>BIC:</td><td>" + htmlText(auftrag.getInitiatorBIC()) + "</td></tr><tr><td>IBAN:</td><td>" + htmlText(auftrag.getInitiatorIBAN()) + "</td></tr>"

                + "<tr><td>Dateityp:</td><td>" + auftrag.getTypeName() + "</td></tr>"
                + "<tr><td>Transaktionstyp:</td><td>" + SEPAmacherMainDocument.GetTransactionModeString(auftrag.getTransactionType(),auftrag.getInstructionPriority()) +"</td></tr><tr><td>Buchungsdarstellung:</td><td>" + SEPAmacherMainDocument.GetBatchBookingString(auftrag.batchBooking) +"</td></tr>"
                + "<tr><td>Ausführungsdatum:</td><td>" + auftrag.getInitiationDate() + "</td></tr><tr><td>Anzahl der Einträge:</td><td>" + auftrag.getTransactionCount() + "</td></tr><tr><td>Summe der Einträge:</td><td>" + auftrag.getControlSum() + "€</td></tr></table>";


            html += "<table id='datarecords'><tr><th>Nr</th><th>Name</th><th>ID</th><th>IBAN</th><th>BIC</th><th>Betrag in €</th><th>Zweck</th></tr>";
            for (int i = 0; i < auftrag.getEinzelUeberweisungCount(); i++)
            {
                CreditTransferTransactionInformation2016 einzelUeberweisung;
                einzelUeberweisung = auftrag.getEinzelUeberweisung(i);

                string _Amt = einzelUeberweisung.Amt.InstdAmt.value.Replace(".", ",");
                // The empty default is used when CdtrAgt is missing. htmlText then yields an empty
                // BIC cell instead of the row throwing.
                string _scheme = "";
                // Only the agent itself is checked here; FinInstnId is dereferenced as soon as the
                // agent exists.
                if(einzelUeberweisung.CdtrAgt != null)
                {
                    _scheme = einzelUeberweisung.CdtrAgt.FinInstnId.BIC;
                }

                string _ClassOdd = (i % 2 == 0) ? "even" : "odd";

                // _scheme fills the BIC column. The other cells read Cdtr, PmtId and CdtrAcct
                // directly.
                html += "<tr class='" + _ClassOdd + "' name='" + i.ToString() + "'><td>" + (i + 1).ToString() + "</td><td>" + htmlText(einzelUeberweisung.Cdtr.Name) + "</td><td>" + htmlText(einzelUeberweisung.PmtId.EndToEndIdentification) + "</td><td>" + htmlText(einzelUeberweisung.CdtrAcct.Identification.IBAN) + "</td><td>" + htmlText(_scheme) + "</td><td style='text-align:right'>" + htmlText(_Amt) + "</td><td>" + htmlText(einzelUeberweisung.RmtInf.Unstructured) + "</td></tr>";
            }

            html += "</table>";

            html += "</body></html>";
            // The preview appears only after the printing browser finishes loading this page.
            printHTML(html);
        }
        #endregion
    }
}
