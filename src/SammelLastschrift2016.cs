/*
 * Models the pain.008.001.02 direct-debit file, in which one SammelLastschrift2016 can hold
 * several payment-information blocks, each with its own sequence type, creditor data and list of
 * single debits. EinzelLastschrift2016 wraps one DirectDebitTransactionInformation2016 behind
 * simple properties, so a caller can fill a debit before placing it in a block. The root's
 * constructor creates no block itself, and the summary getters and writeLogFile return empty
 * strings or use a default block when the list is empty. writeLogFile renders a German HTML
 * summary of the header and of every debit in every block.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace SEPAmacher
{
    /// <summary>
    /// Each property reads or writes straight through to ddti, which is the object that goes into a
    /// payment block.
    /// </summary>
    public class EinzelLastschrift2016
    {
        public DirectDebitTransactionInformation2016 ddti = new DirectDebitTransactionInformation2016();

        public EinzelLastschrift2016()
        {

        }

        public double instructedAmount
        {
            get { return ddti.InstdAmt; }
            set { ddti.InstdAmt = value; }
        }

        public string end2EndID
        {
            get { return ddti.PmtId.EndToEndIdentification; }
            set { ddti.PmtId.EndToEndIdentification = value; }
        }

        public string mandatId
        {
            get { return ddti.DrctDbtTx.MndtRltdInf.MandateIdentification; }
            set { ddti.DrctDbtTx.MndtRltdInf.MandateIdentification = value; }
        }

        public DateTime mandatDate
        {
            get { return ddti.DrctDbtTx.MndtRltdInf.DateOfSignature; }
            set { ddti.DrctDbtTx.MndtRltdInf.DateOfSignature = value; }
        }

        public string debitorName
        {
            get { return ddti.Dbtr.Name; }
            set { ddti.Dbtr.Name = value; }
        }

        public string debitorIBAN
        {
            get { return ddti.DbtrAcct.Identification.IBAN; }
            set { ddti.DbtrAcct.Identification.IBAN = value; }
        }

        public string debitorBIC
        {
            get { return ddti.DbtrAgt.FinInstnId.BIC; }
            set { ddti.DbtrAgt.FinInstnId.BIC = value; }
        }

        public string remittanceInfo
        {
            get { return ddti.RmtInf; }
            set { ddti.RmtInf = value; }
        }
    }

    // * * * * * * * * * * *   Definition der Schicht 2016 ff   * * * * * * * * * * *

    // Modell ab Version 3.0 / 2016 (Das wohl ungeliebtete Kind)

    [XmlRoot("Document", Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02")]
    public class SammelLastschrift2016 : SammelAuftrag
    {
        /// <summary>
        /// Written as xsi:schemaLocation on the Document root and must match the pain.008.001.02
        /// namespace given in XmlRoot.
        /// </summary>
        [XmlAttribute("schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance", DataType = "string")]
        public string schemaLocation = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02 pain.008.001.02.xsd";

        public CustomerDebitInitiation2016 CstmrDrctDbtInitn = new CustomerDebitInitiation2016();

        /// <summary>
        /// Adds no block, unlike SammelLastschrift, so any index-based access has to check
        /// GetPmntInstructionInfoCount first.
        /// </summary>
        public SammelLastschrift2016()
        {
           
        }

        /// <summary>
        /// Hands a caller-built block to CstmrDrctDbtInitn; the header count and control sum are
        /// not updated here and must be set through transactionCount and controlSum.
        /// </summary>
        public void AddPmntInstructionInfo(PaymentInstructionInformationLastschrift2016 pii)
        {
            CstmrDrctDbtInitn.AddPmntInstructionInfo(pii);
        }

        /// <summary>
        /// Gives null through the as cast for an entry of another type, and throws for an index
        /// outside the list.
        /// </summary>
        public PaymentInstructionInformationLastschrift2016 GetPmntInstructionInfo(int index)
        {
            return CstmrDrctDbtInitn.PmtInf[index] as PaymentInstructionInformationLastschrift2016;
        }

        public int GetPmntInstructionInfoCount()
        {
            return CstmrDrctDbtInitn.PmtInf.Count;
        }
        

        // - - - - - - - - aus Kompatibilitätsgründen... - - - - - - - -

        [XmlIgnore]
        public string messageIdentification
        {
            get { return CstmrDrctDbtInitn.GrpHdr.MessageIdentification; }
            set { CstmrDrctDbtInitn.GrpHdr.MessageIdentification = value; }
        }

        /// <summary>
        /// Writes only the group header's initiating party; the creditor name held inside each
        /// block is separate and is not touched.
        /// </summary>
        [XmlIgnore]
        public string InitiatorName
        {
            get { return CstmrDrctDbtInitn.GrpHdr.InitgPty.Name; }
            set { CstmrDrctDbtInitn.GrpHdr.InitgPty.Name = value; }
        }

        /// <summary>
        /// Header only: the setter does not push the sum into any block, so the caller sets the
        /// total over all blocks here and each block keeps its own sum.
        /// </summary>
        [XmlIgnore]
        public double controlSum
        {
            get { return CstmrDrctDbtInitn.GrpHdr.CtrlSum; }
            set { CstmrDrctDbtInitn.GrpHdr.CtrlSum = value; }
        }

        [XmlIgnore]
        public DateTime creationTime
        {
            get { return CstmrDrctDbtInitn.GrpHdr.CreationDateTime; }
            set { CstmrDrctDbtInitn.GrpHdr.CreationDateTime = value; }
        }

        /// <summary>
        /// Header-level total over all blocks; per-block counts stay with the blocks.
        /// </summary>
        [XmlIgnore]
        public int transactionCount
        {
            get { return CstmrDrctDbtInitn.GrpHdr.nTransactions; }
            set { CstmrDrctDbtInitn.GrpHdr.nTransactions = value; }
        }

        public void setCreationTimeNow()
        {
            CstmrDrctDbtInitn.GrpHdr.CreationDateTime = DateTime.Now;
        }

        public override string getCreationTime()
        {
            return creationTime.ToString();
        }

        public override string getInitiatorName()
        {
            return InitiatorName;
        }

        /// <summary>
        /// The first block's collection date stands for the whole file; dates of further blocks are
        /// not reported. Empty when there is no block.
        /// </summary>
        public override string getInitiationDate()
        {
            if (GetPmntInstructionInfoCount() == 0)
                return "";
            return GetPmntInstructionInfo(0).requestedCollectionDate.ToShortDateString();
        }

        /// <summary>
        /// Taken from the first block like the collection date, and empty when no block exists.
        /// </summary>
        public override string getInitiatorBIC()
        {
            if (GetPmntInstructionInfoCount() == 0)
                return "";
            return GetPmntInstructionInfo(0).creditorBIC;
        }

        public override string getInitiatorIBAN()
        {
            if (GetPmntInstructionInfoCount() == 0)
                return "";
            return GetPmntInstructionInfo(0).creditorIBAN;
        }

        public override string getControlSum()
        {
            return controlSum.ToString();
        }

        public override string getTransactionCount()
        {
            return transactionCount.ToString();
        }

        /// <summary>
        /// Empty for no blocks and "Automatik (3.0)" for two or more. For exactly one block of type
        /// Folgelastschrift it gives "Folgelastschrift (3.0)".
        /// </summary>
        public override string getTypeName()
        {
            if (GetPmntInstructionInfoCount() == 0)
                return "";
            else if(GetPmntInstructionInfoCount() > 1)
                return "Automatik (3.0)";
            else
                return GetPmntInstructionInfo(0).lastSchriftTyp.ToString() + " (3.0)";
        }

        /// <summary>
        /// Writes an HTML fragment, a header table followed by one records table per block inside
        /// one accordion div, without flushing or closing the writer. Free-text values are
        /// HTML-encoded; dates, counts, sums and type names are written as produced.
        /// </summary>
        public override void writeLogFile(TextWriter writer, SEPAFile file)
        {
            // The first block feeds the creditor id, BIC, IBAN, transaction type and booking mode
            // of the header; with no blocks a new default block is read instead, so these calls
            // still have an object.
            PaymentInstructionInformationLastschrift2016 pil = GetPmntInstructionInfoCount() > 0 ? GetPmntInstructionInfo(0) : new PaymentInstructionInformationLastschrift2016();

            writer.WriteLine("<h1>SEPA-Datei Übersicht</h1>");
            writer.WriteLine("<div class='accordion'><table class='sepa-head'><tr><td>Erstellungsdatum:</td><td>"
                + this.creationTime.ToString() + "</td></tr>");
            writer.WriteLine("<tr><td>Ausführungsdatum:</td><td>"
                + this.getInitiationDate() + "</td></tr>");
            writer.WriteLine("<tr><td>Anzahl genutzter Datensätze:</td><td>"
                + getTransactionCount() + "</td></tr>");
            // These two counts come from the SEPAFile passed in, not from this order.
            writer.WriteLine("<tr><td>Anzahl ungültiger Datensätze:</td><td>"
                + file.RejectedRecords.ToString() + "</td></tr>");
            writer.WriteLine("<tr><td>Anzahl deaktivierter Datensätze:</td><td>"
                + file.InactiveRecords.ToString() + "</td></tr>");
            writer.WriteLine("<tr><td>Summe der Beträge in EUR:</td><td>"
                + getControlSum() + "</td></tr>");
            writer.WriteLine("<tr><td>Name des Auftraggebers:</td><td>"
                + WebUtility.HtmlEncode(getInitiatorName()) + "</td></tr>");
            writer.WriteLine("<tr><td>Gläubiger-ID des Auftraggebers:</td><td>"
                + WebUtility.HtmlEncode(pil.privatIdentification) + "</td></tr>");
            writer.WriteLine("<tr><td>BIC:</td><td>"
                + WebUtility.HtmlEncode(pil.creditorBIC) + "</td></tr>");
            writer.WriteLine("<tr><td>IBAN:</td><td>"
                + WebUtility.HtmlEncode(pil.creditorIBAN) + "</td></tr>");
            writer.WriteLine("<tr><td>Dateityp:</td><td>" 
                + this.getTypeName()  + "</td></tr>");
            writer.WriteLine("<tr><td>Transaktionstyp:</td><td>"
                + SEPAmacherMainDocument.GetTransactionModeString(pil.getTransactionType(), "") + "</td></tr>");
            writer.WriteLine("<tr><td>Buchungsdarstellung:</td><td>"
                + SEPAmacherMainDocument.GetBatchBookingString(pil.batchBooking)
                + "</td></tr></table></div>");
            writer.WriteLine("<h1>Einträge</h1>");
            // With no blocks the entries section holds only a notice, and the method returns
            // before opening the records accordion.
            if (GetPmntInstructionInfoCount() == 0)
            {
                writer.WriteLine("<div class='accordion'><p>Die Datei enthält keine Einträge</p></div>");
                return;
            }
            writer.WriteLine("<div class='accordion'>");
            for (int j = 0; j < GetPmntInstructionInfoCount(); ++j)
            {
                pil = GetPmntInstructionInfo(j);
                // A caption appears per block only when there are several blocks. The type name
                // plus "en" forms the German plural, so Erstlastschrift becomes Erstlastschriften;
                // a count of two or more gets the plural wording and any other count the
                // single-booking wording.
                if (GetPmntInstructionInfoCount() > 1)
                {
                    if(pil.transactionCount > 1)
                        writer.WriteLine("<p>" + pil.lastSchriftTyp.ToString() + "en: " 
                            + pil.transactionCount.ToString() + " Buchungen im Gesamtwert von "
                            + pil.getControlSum() + " €</p>");
                    else
                        writer.WriteLine("<p>" + pil.lastSchriftTyp.ToString() + "en: Eine Buchung im Wert von "
                            + pil.getControlSum() + " €</p>");
                }
                writer.WriteLine("<table class='sepa-records'><tr><th>Nr</th><th>Name</th><th>ID</th><th>Mandat</th><th>IBAN</th><th>BIC</th><th>Betrag in €</th><th>Zweck</th></tr>");
                // Row numbers restart at 1 in each block.
                for (int i = 0; i < pil.getEinzelLastschriftCount(); ++i)
                {
                    DirectDebitTransactionInformation2016 dti = pil.getEinzelLastschrift(i);
                    // Swaps the decimal point for a comma for German display, so "12.50" becomes
                    // "12,50"; only the HTML text changes, while the stored amount keeps its
                    // point.
                    string amount = dti.InstdAmt.value.Replace(".", ","); // Korrekte Kommadarstellung
                    writer.WriteLine("<tr><td>" + (i + 1).ToString() + "</td><td>" + WebUtility.HtmlEncode((string)dti.Dbtr.Name) 
                        + "</td><td>" + WebUtility.HtmlEncode((string)dti.PmtId.EndToEndIdentification) + "</td><td>" 
                        + WebUtility.HtmlEncode((string)dti.DrctDbtTx.MndtRltdInf.MandateIdentification) + "</td><td>" 
                        + WebUtility.HtmlEncode((string)dti.DbtrAcct.Identification.IBAN) + "</td><td>" 
                        + WebUtility.HtmlEncode((string)dti.DbtrAgt.FinInstnId.BIC) + "</td><td>" + WebUtility.HtmlEncode(amount) 
                        + "</td><td>" + WebUtility.HtmlEncode((string)dti.RmtInf.Unstructured) + "</td></tr>");
                }
                writer.WriteLine("</table>");
            }
            // Closes the accordion opened before the block loop.
            writer.WriteLine("</div>"); // End accordion

        }

        public override bool isLastschrift()
        {
            return true;
        }
    }


    // * * * * * * *  XML Hilfsklassen und nachgelagerte Klassen  * * * * * * * *

    public class BranchAndFinancialInstitutionIdentificationSEPA2016
    {
        [XmlElement("FinInstnId")]
        public FinancialInstitutionIdentification3 FinInstnId = new FinancialInstitutionIdentification3();
    }

    /// <summary>
    /// Matches DirectDebitTransactionInformation field for field and type for type; the declaration
    /// order fixes the element order inside each DrctDbtTxInf.
    /// </summary>
    public class DirectDebitTransactionInformation2016
    {
        [XmlElement("PmtId")]
        public PaymentIdentification PmtId = new PaymentIdentification();
        
        [XmlElement("InstdAmt")]
        public InstructedAmount InstdAmt = new InstructedAmount();
                  
        [XmlElement("DrctDbtTx")]
        public DirectDebitTransaction DrctDbtTx = new DirectDebitTransaction();
               
        [XmlElement("DbtrAgt")]
        public BranchAndFinancialInstitutionIdentificationSEPA1 DbtrAgt = new BranchAndFinancialInstitutionIdentificationSEPA1();
               
        [XmlElement("Dbtr")]
        public Debtor Dbtr = new Debtor();

        [XmlElement("DbtrAcct")]
        public DebtorAccount DbtrAcct = new DebtorAccount();

        [XmlElement("RmtInf")]
        public RemittanceInformation RmtInf = new RemittanceInformation(); // Neu
    }

}
