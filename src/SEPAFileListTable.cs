/*
 * Renders the history of generated SEPA files as an HTML table inside a WebBrowser element and
 * handles clicks on it. create builds the markup as a string and assigns it to the root element
 * before attaching any handlers, because the elements must exist in the DOM first. Each row stores
 * its list index in the name attribute, and every handler climbs from the clicked element to that
 * row to pick the entry from doc.SEPAFileList. Buttons toggle the deletion flag, save to the
 * desktop or print. Clicking any data cell shows that entry's transactions through the page's
 * script function showRecord.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace SEPAmacher
{
    class SEPAFileListTable
    {
        /// <summary>
        /// Holds the document reference mainForm.doc had when this object was constructed.
        /// </summary>
        private SEPAmacherMainDocument doc;
        private SEPAmacherForm mainForm;

        public SEPAFileListTable(SEPAmacherForm mainForm)
        {
            this.doc = mainForm.doc;
            this.mainForm = mainForm;
        }

        /// <summary>
        /// Replaces the whole content of root on every call and wires handlers only to the newly
        /// created elements.
        /// </summary>
        public void create(HtmlElement root)
        {
            String html = "";
            // The empty message depends on doc.sepaCount, while the rows are taken from
            // doc.SEPAFileList.
            if (doc.sepaCount == 0)
            {
                html = "<p>Bisher wurde keine SEPA-Datei erzeugt</p>";
            }
            else
            {
                html = "<p>Hier werden alle bisher erstellten SEPA Dateien aufgelistet.<br />Klicken Sie auf einen Eintrag, um zu prüfen welche Informationen tatsächlich in der SEPA-Datei gespeichert wurden!</p>";

                html += "<table class='history-main-table'><thead><tr><th>Nr</th><th>Typ</th><th>Datum</th><th>Ausführung</th><th>Auftraggeber</th><th>BIC</th><th>IBAN</th><th>Betragssumme</th><th>Aktionen</th></tr></thead>";

                for (int i = 0; i < doc.SEPAFileList.Count; i++)
                {
                    // Each entry's sammelAuftrag supplies all displayed columns through its
                    // getters.
                    SEPAFile file = doc.SEPAFileList[i];
                    String sid = file.id.ToString();
                    SammelAuftrag samelAuftrag = file.sammelAuftrag;
                    // Index 0 gets even, index 1 odd, and so on, as a CSS class for striping.
                    String rowoe = (i % 2 != 0) ? "odd" : "even";
                    // The row name is the list index i, not file.id, and handlers parse it back to
                    // index SEPAFileList. Initiator name, BIC, IBAN and sum go through htmlText,
                    // and the delete button's icon reflects the entry's current Deleted flag.
                    html += "<tr class='"+ rowoe + "' name='" + i.ToString() + "'><td>" + sid + "</td><td>" + samelAuftrag.getTypeName() +"</td>" +
                        "<td>" + samelAuftrag.getCreationTime() + "</td>" + "<td>" + samelAuftrag.getInitiationDate() + "</td>" +
                        "<td>" + htmlText(samelAuftrag.getInitiatorName()) + "</td>" + "<td>" + htmlText(samelAuftrag.getInitiatorBIC()) + "</td>" +
                        "<td>" + htmlText(samelAuftrag.getInitiatorIBAN()) + "</td>" + "<td>" + htmlText(samelAuftrag.getControlSum()) + " €</td>" +
                        "<td name='buttons'><button class='actions' name='print' type='button' title='Datensatz ausdrucken'>" +
                        "<span class='icon print disabled' /> </button>" +
                        "<button class='actions' name='savebegleiter' type='button' title='Begleitschreiben ausdrucken'>" +
                        "<span class='icon document disabled' /> </button>" +
                        "<button class='actions' name='save' type='button' title='Datensatz auf dem Desktop abspeichern'>" +
                        "<span class='icon save disabled' /> </button>" +
                        "<button class='actions' name='delete' type='button' title='Datensatz löschen'>" +
                        deleteImageHTML(file.Deleted) + " </button>" +
                        "</td></tr>";
                }
                html += "</table>";
            }

            root.InnerHtml = html;

            // Buttons are matched by their name attribute; a button with a name not listed here
            // gets no handler.
            foreach (HtmlElement elem in root.GetElementsByTagName("button"))
            {
                switch (elem.Name)
                {
                    case "delete":
                        elem.Click += new HtmlElementEventHandler(onDeleteButtonHit);
                        break;
                    case "save":
                        elem.Click += new HtmlElementEventHandler(onSaveButtonHit);
                        break;
                    case "savebegleiter":
                        elem.Click += new HtmlElementEventHandler(onSaveBegleiterButtonHit);
                        break;
                    case "view":
                        elem.Click += new HtmlElementEventHandler(onViewButtonHit);
                        break;
                    case "print":
                        elem.Click += new HtmlElementEventHandler(onPrintButtonHit);
                        break;
                }
            }
            // Only td cells are matched, so header th cells stay unclickable; every data cell
            // except the button cell opens the detail view and gets the class link.
            foreach (HtmlElement elem in root.GetElementsByTagName("td"))
            {
                if (elem.Name != "buttons")
                {
                    elem.Click += new HtmlElementEventHandler(onViewButtonHit);
                    elem.SetAttribute("className", "link");
                }
            }

        }

        #region private methods

        /// <summary>
        /// Converts any value to text and HTML-encodes it; Convert.ToString turns a null object
        /// into an empty string, so null fields render as empty cells.
        /// </summary>
        private static String htmlText(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

        /// <summary>
        /// A marked entry shows the delete icon with a tooltip offering to keep it; an unmarked one
        /// shows the nodelete icon with a tooltip offering to delete it.
        /// </summary>
        String deleteImageHTML(bool del)
        {
            if (del)
            {
                return "<span class='icon delete' title='Datensatz beibehalten' />";
            }
            return "<span class='icon nodelete' title='Datensatz löschen' />";
        }

        #endregion

        #region Button Actions

        /// <summary>
        /// The button sits in a td inside the tr, so Parent.Parent is the row whose name holds the
        /// list index. Each click flips Deleted and redraws only the icon inside this button, not
        /// the whole table.
        /// </summary>
        private void onDeleteButtonHit(Object sender, EventArgs e)
        {
            HtmlElement buttonElem = (HtmlElement)sender;
            int id = int.Parse(buttonElem.Parent.Parent.GetAttribute("name"));
            bool newDel = !doc.SEPAFileList[id].Deleted;
            doc.SEPAFileList[id].Deleted = newDel;
            buttonElem.InnerHtml = deleteImageHTML(newDel);
        }

        /// <summary>
        /// Always writes to SEPA.xml on the desktop; if save returns false, a message says no file
        /// was created.
        /// </summary>
        private void onSaveButtonHit(Object sender, EventArgs e)
        {
            HtmlElement buttonElem = (HtmlElement)sender;
            // Same row lookup as the delete handler: button, then cell, then row.
            int id = int.Parse(buttonElem.Parent.Parent.GetAttribute("name"));
            String selectedFile = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            selectedFile = selectedFile + "\\SEPA.xml";
            if (!doc.SEPAFileList[id].save(selectedFile))
                mainForm.showMessageBox("<p>Es wurde keine Datei erzeugt!</p>");
        }

        /// <summary>
        /// Hands the selected entry to the print engine for its cover letter.
        /// </summary>
        private void onSaveBegleiterButtonHit(Object sender, EventArgs e)
        {
            HtmlElement buttonElem = (HtmlElement)sender;
            int id = int.Parse(buttonElem.Parent.Parent.GetAttribute("name"));
            mainForm.printEngine.printSEPAFileBegleiter(doc.SEPAFileList[id]);
        }

        private void onPrintButtonHit(Object sender, EventArgs e)
        {
            HtmlElement buttonElem = (HtmlElement)sender;
            int id = int.Parse(buttonElem.Parent.Parent.GetAttribute("name"));
            mainForm.printEngine.printSEPAFile(doc.SEPAFileList[id]);
        }

        /// <summary>
        /// Called from data cells, whose parent is the row itself, so only one Parent step is
        /// needed. The entry's type is compared exactly, so a subclass of a listed type matches no
        /// branch and nothing is shown. The older transfer and debit types build their detail table
        /// here, with one numbered row per transaction starting at 1. The newer debit types take
        /// their HTML from the print engine.
        /// </summary>
        private void onViewButtonHit(Object sender, EventArgs e)
        {
            HtmlElement elem = (HtmlElement)sender;
            HtmlElement parentElem = elem.Parent;
            int id = int.Parse(parentElem.GetAttribute("name"));
            SEPAFile file = doc.SEPAFileList[id];
            if (file.sammelAuftrag.GetType() == typeof(SammelUeberweisung))
            {
                SammelUeberweisung sammelUe = (SammelUeberweisung)file.sammelAuftrag;
                // The heading uses file.id, the number in the table's first column, rather than
                // the row index.
                String str = "<h2>Details zum " + file.id.ToString() + ". Eintrag vom " + sammelUe.creationTime.ToString() + "</h2>";
                str += "<table class='history-table'><thead><tr><th>Nr</th><th>Name</th><th>ID</th><th>BIC</th><th>IBAN</th><th>Betrag in EUR</th><th>Zweck</th></tr></thead>";
                // Transaction rows are named by their index too, but no click handler is attached
                // to them.
                for (int i = 0; i < sammelUe.getEinzelUeberweisungCount(); i++)
                {
                    CreditTransferTransactionInformation cdtrfTxInfo = sammelUe.getEinzelUeberweisung(i);
                    String roe = (i % 2 != 0) ? "odd" : "even";
                    str += "<tr class='" + roe + "' name='" + i.ToString() + "'><td>" + (i + 1).ToString() + "</td><td>" + htmlText((String)cdtrfTxInfo.Cdtr.Name) + "</td><td>" + htmlText((String)cdtrfTxInfo.PmtId.EndToEndIdentification) +
                        "</td><td>" + htmlText((String)cdtrfTxInfo.CdtrAgt.FinInstnId.BIC) + "</td><td>" + htmlText((String)cdtrfTxInfo.CdtrAcct.Identification.IBAN) + "</td><td>" +
                        htmlText(cdtrfTxInfo.Amt.InstdAmt.value) + "</td><td>" + htmlText((String)cdtrfTxInfo.RmtInf.Unstructured) + "</td></tr>";
                }
                str += "</table>";
                object[] args = new object[] { str };
                // showRecord must be defined by the page's script; InvokeScript passes the HTML
                // string as its single argument.
                parentElem.Document.InvokeScript("showRecord", args);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelLastschrift))
            {
                SammelLastschrift sammelLa = (SammelLastschrift)file.sammelAuftrag;
                String str = "<h2>Details zum " + file.id.ToString() + ". Eintrag vom " + sammelLa.creationTime.ToString() + "</h2>";
                str += "<table class='history-table'><thead><tr><th>Nr</th><th>Name</th><th>ID</th><th>BIC</th><th>IBAN</th><th>Betrag in EUR</th><th>Zweck</th></tr></thead>";
                for (int i = 0; i < sammelLa.getEinzelLastschriftCount(); i++)
                {
                    DirectDebitTransactionInformation drctDbtTxInfo = sammelLa.getEinzelLastschrift(i);
                    String roe = (i % 2 != 0) ? "odd" : "even";
                    str += "<tr class='" + roe + "' name='" + i.ToString() + "'><td>" + (i + 1).ToString() + "</td><td>" + htmlText((String)drctDbtTxInfo.Dbtr.Name) + "</td><td>" + htmlText((String)drctDbtTxInfo.PmtId.EndToEndIdentification) +
                        "</td><td>" + htmlText((String)drctDbtTxInfo.DbtrAgt.FinInstnId.BIC) + "</td><td>" + htmlText((String)drctDbtTxInfo.DbtrAcct.Identification.IBAN) + "</td><td>" +
                        htmlText(drctDbtTxInfo.InstdAmt.value) + "</td><td>" + htmlText((String)drctDbtTxInfo.RmtInf.Unstructured) + "</td></tr>";
                }
                str += "</table>";
                object[] args = new object[] { str };
                parentElem.Document.InvokeScript("showRecord", args);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelUeberweisung3))
            {
                SammelUeberweisung3 sammelUe = (SammelUeberweisung3)file.sammelAuftrag;
                String str = "<h2>Details zum " + file.id.ToString() + ". Eintrag vom " + sammelUe.creationTime.ToString() + "</h2>";
                str += "<table class='history-table'><thead><tr><th>Nr</th><th>Name</th><th>ID</th><th>BIC</th><th>IBAN</th><th>Betrag in EUR</th><th>Zweck</th></tr></thead>";
                for (int i = 0; i < sammelUe.getEinzelUeberweisungCount(); i++)
                {
                    CreditTransferTransactionInformation3 cdtrfTxInfo = sammelUe.getEinzelUeberweisung(i);
                    String roe = (i % 2 != 0) ? "odd" : "even";
                    str += "<tr class='" + roe + "' name='" + i.ToString() + "'><td>" + (i + 1).ToString() + "</td><td>" + htmlText((String)cdtrfTxInfo.Cdtr.Name) + "</td><td>" + htmlText((String)cdtrfTxInfo.PmtId.EndToEndIdentification) +
                        "</td><td>" + htmlText((String)cdtrfTxInfo.CdtrAgt.FinInstnId.BIC) + "</td><td>" + htmlText((String)cdtrfTxInfo.CdtrAcct.Identification.IBAN) + "</td><td>" +
                        htmlText(cdtrfTxInfo.Amt.InstdAmt.value) + "</td><td>" + htmlText((String)cdtrfTxInfo.RmtInf.Unstructured) + "</td></tr>";
                }
                str += "</table>";
                object[] args = new object[] { str };
                parentElem.Document.InvokeScript("showRecord", args);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelUeberweisung2016))
            {
                SammelUeberweisung2016 sammelUe = (SammelUeberweisung2016)file.sammelAuftrag;
                String str = "<h2>Details zum " + file.id.ToString() + ". Eintrag vom " + sammelUe.creationTime.ToString() + "</h2>";
                str += "<table class='history-table'><thead><tr><th>Nr</th><th>Name</th><th>ID</th><th>BIC</th><th>IBAN</th><th>Betrag in EUR</th><th>Zweck</th></tr></thead>";
                for (int i = 0; i < sammelUe.getEinzelUeberweisungCount(); i++)
                {
                    CreditTransferTransactionInformation2016 cdtrfTxInfo = sammelUe.getEinzelUeberweisung(i);
                    // For this type the creditor agent may be null; the BIC column is then left
                    // empty instead of failing.
                    String bic = "";
                    if (cdtrfTxInfo.CdtrAgt != null)
                    {
                        bic = (String)cdtrfTxInfo.CdtrAgt.FinInstnId.BIC;
                    }
                    String roe = (i % 2 != 0) ? "odd" : "even";
                    str += "<tr class='" + roe + "' name='" + i.ToString() + "'><td>" + (i + 1).ToString() + "</td><td>" + htmlText((String)cdtrfTxInfo.Cdtr.Name) + "</td><td>" + htmlText((String)cdtrfTxInfo.PmtId.EndToEndIdentification) +
                        "</td><td>" + htmlText(bic) + "</td><td>" + htmlText((String)cdtrfTxInfo.CdtrAcct.Identification.IBAN) + "</td><td>" +
                        htmlText(cdtrfTxInfo.Amt.InstdAmt.value) + "</td><td>" + htmlText((String)cdtrfTxInfo.RmtInf.Unstructured) + "</td></tr>";
                }
                str += "</table>";
                object[] args = new object[] { str };
                parentElem.Document.InvokeScript("showRecord", args);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelLastschrift3))
            {
                SammelLastschrift3 sammelLa = (SammelLastschrift3)file.sammelAuftrag;
                // These debit types use the print engine's HTML instead of a table built here.
                String str = mainForm.printEngine.getSammelAuftragHTML(sammelLa);
                object[] args = new object[] { str };
                parentElem.Document.InvokeScript("showRecord", args);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelLastschrift2016))
            {
                SammelLastschrift2016 sammelLa = (SammelLastschrift2016)file.sammelAuftrag;
                String str = mainForm.printEngine.getSammelAuftragHTML(sammelLa);
                object[] args = new object[] { str };
                parentElem.Document.InvokeScript("showRecord", args);
            }
            else if (file.sammelAuftrag.GetType() == typeof(SammelLastschriftRB6))
            {
                SammelLastschriftRB6 sammelLa = (SammelLastschriftRB6)file.sammelAuftrag;
                String str = mainForm.printEngine.getSammelAuftragHTML(sammelLa);
                object[] args = new object[] { str };
                parentElem.Document.InvokeScript("showRecord", args);
            }
        }
        #endregion
    }
}
