/*
 * Defines the XmlSerializer models for SEPA direct debit files (ISO 20022 pain.008) and the
 * helpers that fill them. Each root document holds a CustomerDebitInitiation, which has a group
 * header and a list of payment information blocks; each block carries creditor data and a list of
 * single debit transactions. Properties marked XmlIgnore map plain values onto nested elements so
 * they are not written twice, and the EinzelLastschrift wrappers build one transaction whose ddti
 * object is added to a block. None of these classes derives the header or block counts and control
 * sums from the lists; callers set them through transactionCount and controlSum.
 * SammelLastschrift3 (pain.008.003.02) and SammelLastschriftRB6 (pain.008.001.02) share the same
 * inner types, and only SammelLastschrift3 overrides writeLogFile, which renders an HTML summary.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.IO;
using System.Net;
namespace SEPAmacher
{
	/// <summary>
	/// <b> SEPA-Lastschrift 2015 (2.7) </b>
	/// </summary>
	public class PaymentInstructionInformationLastschrift2016  
	{
		/// <summary>
		/// XmlSerializer writes public fields in declaration order, so the order of the fields from
		/// here to DrctDbtTxInf is the element order in the file; reordering them changes the XML
		/// sequence.
		/// </summary>
		[XmlElement("PmtInfId")]
		public RestrictedIdentificationSEPA1                    PaymentInformationIdentification = new RestrictedIdentificationSEPA1();		
		/// <summary>
		/// Default payment method "DD", written as plain text.
		/// </summary>
		[XmlElement("PmtMtd")]
		public string                                           PaymentMethod                    = "DD";
		/// <summary>
		/// Kept as text rather than bool, so whatever string batchBooking receives is written
		/// verbatim, and GetBatchBookingString reads the same string for the log.
		/// </summary>
		[XmlElement("BtchBookg")]
		public string                                           BatchBooking                     = "true";
		/// <summary>
		/// transactionCount assigns an int here and reads it back, which relies on implicit
		/// conversions between int and Max15NumericText in both directions.
		/// </summary>
		[XmlElement("NbOfTxs")]
		public Max15NumericText                                 NumberOfTransactions             = new Max15NumericText();
        /// <summary>
        /// controlSum relies on implicit conversions between double and DecimalNumber2 in both
        /// directions.
        /// </summary>
        [XmlElement("CtrlSum")]
		public DecimalNumber2                                   ControlSum                       = new DecimalNumber2();
		[XmlElement("PmtTpInf")]   
		public PaymentTypeInformationSDD                        PmtTpInf                         = new PaymentTypeInformationSDD();
		/// <summary>
		/// requestedCollectionDate and setRequestedCollectionDateNow assign DateTime values here
		/// through an implicit conversion to ISODate.
		/// </summary>
		[XmlElement("ReqdColltnDt")]
		public ISODate                                          RequestedCollectionDate          = new ISODate();
		[XmlElement("Cdtr")]
		public Creditor                                         Cdtr                             = new Creditor();	
		[XmlElement("CdtrAcct")]
		public CreditorAccount                                  CdtrAcct                         = new CreditorAccount();
		[XmlElement("CdtrAgt")]
		public BranchAndFinancialInstitutionIdentificationSEPA2016 CdtrAgt                       = new BranchAndFinancialInstitutionIdentificationSEPA2016();
		/// <summary>
		/// Default charge bearer "SLEV", written unless a caller replaces it.
		/// </summary>
		[XmlElement("ChrgBr")]
		public string                                           ChargeBearer                     = "SLEV";
		[XmlElement("CdtrSchmeId")]
		public PartyIdentificationSEPA3                         CdtrSchmeId                      = new PartyIdentificationSEPA3();
		/// <summary>
		/// The typeof argument maps each ArrayList item to a DrctDbtTxInf element of that type;
		/// getEinzelLastschrift casts items to the same type and throws InvalidCastException for
		/// anything else.
		/// </summary>
		[XmlElement("DrctDbtTxInf", typeof(DirectDebitTransactionInformation2016))]
		public ArrayList                                        DrctDbtTxInf                     = new ArrayList();

        public PaymentInstructionInformationLastschrift2016()
		{
			// Every new block starts with service level "SEPA", so callers only need to set the
			// sequence type and local instrument.
			PmtTpInf.SvcLvl = "SEPA";
		}
		[XmlIgnore]
		public ELastSchriftType lastSchriftTyp
		{
			// Maps the stored sequence code to the enum, e.g. "RCUR" gives Folgelastschrift; any
			// other code, including an empty or null one, gives Unbekannt.
			get{
				switch(PmtTpInf.SequenceType)
				{
					case "FRST": return ELastSchriftType.Erstlastschrift;
					case "RCUR": return ELastSchriftType.Folgelastschrift;
					case "OOFF": return ELastSchriftType.Einmallastschrift;
					case "FNAL": return ELastSchriftType.Letztlastschrift;     
					default: return ELastSchriftType.Unbekannt;
				}				
			}
			
			// Inverse mapping; Unbekannt or any unlisted value writes an empty code, which the
			// getter then reads back as Unbekannt.
			set
			{
				switch(value)
				{
					case ELastSchriftType.Erstlastschrift:   PmtTpInf.SequenceType = "FRST"; break;
					case ELastSchriftType.Folgelastschrift:  PmtTpInf.SequenceType = "RCUR"; break; 
					case ELastSchriftType.Einmallastschrift: PmtTpInf.SequenceType = "OOFF"; break;
					case ELastSchriftType.Letztlastschrift:  PmtTpInf.SequenceType = "FNAL"; break;
					default:                                 PmtTpInf.SequenceType = "";     break;
				}
			}
		}
		[XmlIgnore]
		public string creditorName
		{
			get{
				return Cdtr.Name;
			}
			set{
				Cdtr.Name=value;
			}
		}
		[XmlIgnore]
		public string creditorIBAN
		{
			get{
				return CdtrAcct.Identification.IBAN;
			}
			set{
				CdtrAcct.Identification.IBAN=value;
			}
		}
        [XmlIgnore]
        public string creditorBIC
        {
            get
            {
                // The BIC is reached through getBIC and setBIC on the institution identification
                // rather than through a field.
                return CdtrAgt.FinInstnId.getBIC();
            }
            set
            {
                CdtrAgt.FinInstnId.setBIC(value);
            }
        }
		[XmlIgnore]
		public int transactionCount
		{
			get{
				// Returns only the stored value; adding transactions with addEinzelLastschrift
				// does not change it.
				return NumberOfTransactions;
			}
			set{
				NumberOfTransactions = value;
			}
		}
		[XmlIgnore]
		public double controlSum
		{
			get
			{
				// The block's own sum, separate from the group header sum; keeping the two
				// consistent is up to the caller.
				return ControlSum;
			}
			set
			{
				ControlSum = value;
			}
		}
		public string getControlSum()
		{
			// Formats with two decimals in the current culture, so 12.5 becomes "12.50", or
			// "12,50" under a German culture.
			return controlSum.ToString("0.00");
		}
		public void setRequestedCollectionDateNow()
		{
			// Uses the local clock, so the date is the machine's current local date and time.
			RequestedCollectionDate = DateTime.Now;
		}
       
        public string getTransactionType()
        {
            // Returns the local instrument code; writeLogFile turns it into display text with
            // GetTransactionModeString.
            return PmtTpInf.LclInstrm.Cd;
        }
        public void setFastTransaction()
        {
            PmtTpInf.LclInstrm.setBasicDebit();
        }
        public void setBasicTransaction()
        {
            PmtTpInf.LclInstrm.setBasicDebit();
        }
        /// <summary>
        /// Delegates to the local instrument, whose code getTransactionType later returns.
        /// </summary>
        public void setBusinessTransaction()
        {
            PmtTpInf.LclInstrm.setBusinessDebit();
        }
		[XmlIgnore]
		public DateTime requestedCollectionDate
		{
			get
			{
				return RequestedCollectionDate;
			}
			set
			{
				RequestedCollectionDate = value;
			}
		}
		[XmlIgnore]
		public string batchBooking
		{
			get{
				return BatchBooking;
			}
			set{
				BatchBooking = value;
			}
		}
		[XmlIgnore]
		public string privatIdentification
		{
			get{
				// Reads the creditor scheme identifier through the nested private identification
				// path; writeLogFile shows this value as the Gläubiger-ID.
				return CdtrSchmeId.Id.PrivatIdentification.Other.Id;	
			}
			set{
				CdtrSchmeId.Id.PrivatIdentification.Other.Id=value;
			}
		}

		public void addEinzelLastschrift(EinzelLastschrift2016 el)
		{
			// Adds the wrapper's ddti object to this block's transaction list; nothing here
			// updates NumberOfTransactions or ControlSum.
			DrctDbtTxInf.Add(el.ddti);
		}
		public DirectDebitTransactionInformation2016 getEinzelLastschrift(int index)
		{
			// An index outside 0 to getEinzelLastschriftCount()-1 throws
			// ArgumentOutOfRangeException from the ArrayList.
			return (DirectDebitTransactionInformation2016)DrctDbtTxInf[index];
		}
		public int getEinzelLastschriftCount()
		{
			return DrctDbtTxInf.Count;
		}
	}

	/// <summary>
	/// Container under the root: a group header followed by the payment blocks, in that element
	/// order.
	/// </summary>
	public class CustomerDebitInitiation2016
    {
		/// <summary>
		/// With no XmlElement attribute the element name is the field name, GrpHdr.
		/// </summary>
		public GroupHeader                                    GrpHdr                           = new GroupHeader();
		/// <summary>
		/// Items must be PaymentInstructionInformationLastschrift2016 so they map to PmtInf
		/// elements of that type.
		/// </summary>
		[XmlElement("PmtInf", typeof(PaymentInstructionInformationLastschrift2016))]
		public ArrayList                                      PmtInf                           = new ArrayList();
		public void AddPmntInstructionInfo(PaymentInstructionInformationLastschrift2016 pii)
		{
				PmtInf.Add(pii);
		}	
	}

    /// <summary>
    /// Builder for one debit transaction; every property reads or writes the wrapped ddti, which
    /// addEinzelLastschrift then puts into a block.
    /// </summary>
    public class EinzelLastschrift3
    {
        public DirectDebitTransactionInformation3 ddti = new DirectDebitTransactionInformation3();
        public double instructedAmount
        {
            // Relies on implicit conversions between double and InstructedAmount in both
            // directions.
            set { ddti.InstdAmt = value; }
            get { return ddti.InstdAmt; }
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
            // Relies on implicit conversions between string and RemittanceInformation in both
            // directions.
            set { ddti.RmtInf = value; }
        }
    }
    /// <summary>
    /// The root element is Document in the pain.008.003.02 namespace; the serializer emits
    /// schemaLocation as an xsi attribute pointing at the matching xsd.
    /// </summary>
    [XmlRoot("Document", Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.003.02")]
    public class SammelLastschrift3 : SammelAuftrag
    {
        [XmlAttribute("schemaLocation", DataType = "string", Namespace= "http://www.w3.org/2001/XMLSchema-instance")]
        public string schemaLocation = "urn:iso:std:iso:20022:tech:xsd:pain.008.003.02 pain.008.003.02.xsd";
        /// <summary>
        /// Everything the file contains hangs under this one field; the public methods and
        /// properties below are shortcuts into it.
        /// </summary>
        public CustomerDebitInitiation3 CstmrDrctDbtInitn = new CustomerDebitInitiation3();
        /// <summary>
        /// Hinzufügen einer <paramref name="pmntInstructionInfo"/> Instanz.
        /// <returns>
        /// void
        /// </returns>
        /// </summary>
		public void AddPmntInstructionInfo (PaymentInstructionInformationLastschrift3 pii)
		{	
			this.CstmrDrctDbtInitn.AddPmntInstructionInfo(pii);
		}
        ///<summary>
        ///Liefert die Instanz an der angegebenen Indexstelle
        ///</summary>
        ///<returns>
        ///PainPaymentInstructionInformation 
        ///</returns>
        public PaymentInstructionInformationLastschrift3 GetPmntInstructionInfo (int index)
		{
			// Casts the stored item back; an index outside 0 to GetPmntInstructionInfoCount()-1
			// throws ArgumentOutOfRangeException.
			return (PaymentInstructionInformationLastschrift3)CstmrDrctDbtInitn.PmtInf[index];
		}
        ///<summary>
        ///Liefert die Anzahl gespeicherter PainPaymentInstructionInformation Instanzen
        ///</summary>
        ///<returns>
        ///int Anzahl der instantiierten 2.3 PainPaymentInstructionInformation Instanzen
        ///</returns> 
        public int GetPmntInstructionInfoCount()
		{
			return CstmrDrctDbtInitn.PmtInf.Count;
		}

        [XmlIgnore]
        public string messageIdentification
        {
            get { return CstmrDrctDbtInitn.GrpHdr.MessageIdentification; }
            set { CstmrDrctDbtInitn.GrpHdr.MessageIdentification = value; }
        }
        [XmlIgnore]
        public string InitiatorName
        {
            get { return CstmrDrctDbtInitn.GrpHdr.InitgPty.Name; }
            set { CstmrDrctDbtInitn.GrpHdr.InitgPty.Name = value; }
        }
        [XmlIgnore]
        public double controlSum
        {
            // Header control sum; it is independent of each block's ControlSum, so the caller must
            // set it to the total it wants reported.
            get { return CstmrDrctDbtInitn.GrpHdr.CtrlSum; }
            set { CstmrDrctDbtInitn.GrpHdr.CtrlSum = value; }
        }
        [XmlIgnore]
        public DateTime creationTime
        {
            get { return CstmrDrctDbtInitn.GrpHdr.CreationDateTime; }
            set { CstmrDrctDbtInitn.GrpHdr.CreationDateTime = value; }
        }
        [XmlIgnore]
        public int transactionCount
        {
            // Header transaction count as stored by the caller; getTransactionCount and the log
            // report this value, not a count of the lists.
            get { return CstmrDrctDbtInitn.GrpHdr.nTransactions; }
            set { CstmrDrctDbtInitn.GrpHdr.nTransactions = value; }
        }
        public void setCreationTimeNow()
        {
            // Local current time, so the header carries the machine's local creation time.
            CstmrDrctDbtInitn.GrpHdr.CreationDateTime = DateTime.Now;
        }
        public override string getCreationTime()
        {
            // Default DateTime formatting in the current culture, with date and time.
            return creationTime.ToString();
        }
        public override string getInitiatorName()
        {
            return InitiatorName;
        }
        public override string getInitiationDate()
        {
            // With no blocks there is no date to report, so an empty string is returned instead of
            // indexing into an empty list.
            if (GetPmntInstructionInfoCount() == 0)
            {
                return "";
            }
            // Only the first block's collection date is reported, even if later blocks use other
            // dates.
            return GetPmntInstructionInfo(0).requestedCollectionDate.ToShortDateString();
        }
        public override string getInitiatorBIC()
        {
            if (GetPmntInstructionInfoCount() == 0)
            {
                return "";
            }
            // Creditor data comes from the first block only; an empty string is returned when
            // there are no blocks.
            return GetPmntInstructionInfo(0).creditorBIC;
        }
        public override string getInitiatorIBAN()
        {
            if (GetPmntInstructionInfoCount() == 0)
            {
                return "";
            }
            return GetPmntInstructionInfo(0).creditorIBAN;
        }
        public override string getControlSum()
        {
            // Unlike the block's getControlSum this uses default double formatting, so 12.5 prints
            // as "12.5" (culture-dependent separator) without a trailing zero.
            return controlSum.ToString();
        }
        public override string getTransactionCount()
        {
            return transactionCount.ToString();
        }
        public override string getTypeName()
        {
            // No blocks give an empty name, several blocks give "Automatik (2.7)", and one block
            // gives its sequence type name, e.g. a single RCUR block gives "Folgelastschrift
            // (2.7)".
            if (GetPmntInstructionInfoCount() == 0)
            {
                return ""; 
            }
            if (GetPmntInstructionInfoCount() > 1)
            {
                return "Automatik (2.7)";
            }
            return GetPmntInstructionInfo(0).lastSchriftTyp.ToString() + " (2.7)";
        }
        public override bool isLastschrift()
        {
            return true;
        }
        /// <summary>
        /// Writes an HTML fragment: a header table built from this document and its first block,
        /// then one table of transactions per block.
        /// </summary>
        public override void writeLogFile(TextWriter writer, SEPAFile file)
        {
            // Falls back to a fresh block when the list is empty so the header rows can still be
            // filled, showing that block's defaults.
            PaymentInstructionInformationLastschrift3 pii = GetPmntInstructionInfoCount() > 0 ? GetPmntInstructionInfo(0) : new PaymentInstructionInformationLastschrift3();
            writer.WriteLine("<h1>SEPA-Datei Übersicht</h1>");
            writer.WriteLine("<div class='accordion'><table class='sepa-head'><tr><td>Erstellungsdatum:</td><td>" + creationTime.ToString() + "</td></tr>");
            writer.WriteLine("<tr><td>Ausführungsdatum:</td><td>" + getInitiationDate() + "</td></tr>");
            writer.WriteLine("<tr><td>Anzahl genutzter Datensätze:</td><td>" + getTransactionCount() + "</td></tr>");
            // Rejected and inactive counts come from the file argument, not from this document.
            writer.WriteLine("<tr><td>Anzahl ungültiger Datensätze:</td><td>" + file.RejectedRecords.ToString() + "</td></tr>");
            writer.WriteLine("<tr><td>Anzahl deaktivierter Datensätze:</td><td>" + file.InactiveRecords.ToString() + "</td></tr>");
            writer.WriteLine("<tr><td>Summe der Beträge in EUR:</td><td>" + getControlSum() + "</td></tr>");
            // User-supplied text is HTML-encoded so characters such as < and & display as text
            // instead of breaking the markup.
            writer.WriteLine("<tr><td>Name des Auftraggebers:</td><td>" + WebUtility.HtmlEncode(getInitiatorName()) + "</td></tr>");
            writer.WriteLine("<tr><td>Gläubiger-ID des Auftraggebers:</td><td>" + WebUtility.HtmlEncode(pii.privatIdentification) + "</td></tr>");
            writer.WriteLine("<tr><td>BIC:</td><td>" + WebUtility.HtmlEncode(pii.creditorBIC) + "</td></tr>");
            writer.WriteLine("<tr><td>IBAN:</td><td>" + WebUtility.HtmlEncode(pii.creditorIBAN) + "</td></tr>");
            writer.WriteLine("<tr><td>Dateityp:</td><td>" + getTypeName() + "</td></tr>");
            // The transaction type comes from the first block only; when there are several blocks
            // the others are not reflected in this row.
            writer.WriteLine("<tr><td>Transaktionstyp:</td><td>" + SEPAmacherMainDocument.GetTransactionModeString(pii.getTransactionType(), "") + "</td></tr>");
            writer.WriteLine("<tr><td>Buchungsdarstellung:</td><td>" + SEPAmacherMainDocument.GetBatchBookingString(pii.batchBooking) + "</td></tr></table></div>");
            writer.WriteLine("<h1>Einträge</h1>");
            // After the header, an empty document gets a single notice paragraph and the method
            // returns before any table is opened.
            if (GetPmntInstructionInfoCount() == 0)
            {
                writer.WriteLine("<div class='accordion'><p>Die Datei enthält keine Einträge</p></div>");
                return;
            }
            writer.WriteLine("<div class='accordion'>");
            for (int i = 0; i < GetPmntInstructionInfoCount(); i++)
            {
                pii = GetPmntInstructionInfo(i);
                // A caption per block is written only when there are several blocks; it appends
                // "en" to the enum name, e.g. "Erstlastschriften: 3 Buchungen im Gesamtwert von
                // 120.00 €".
                if (GetPmntInstructionInfoCount() > 1)
                {
                    // Chooses singular or plural wording from the stored transactionCount, not
                    // from the number of entries in the block.
                    if (pii.transactionCount > 1)
                    {
                        writer.WriteLine("<p>" + pii.lastSchriftTyp.ToString() + "en: " + pii.transactionCount.ToString() + " Buchungen im Gesamtwert von " + pii.getControlSum() + " €</p>");
                    }
                    else
                    {
                        writer.WriteLine("<p>" + pii.lastSchriftTyp.ToString() + "en: Eine Buchung im Wert von " + pii.getControlSum() + " €</p>");
                    }
                }
                writer.WriteLine("<table class='sepa-records'><tr><th>Nr</th><th>Name</th><th>ID</th><th>Mandat</th><th>IBAN</th><th>BIC</th><th>Betrag in €</th><th>Zweck</th></tr>");
                // Rows are numbered from 1 within each block.
                for (int j = 0; j < pii.getEinzelLastschriftCount();j++)
                {
                    DirectDebitTransactionInformation3 ti = pii.getEinzelLastschrift(j);
                    // Turns a dot into the German decimal comma for display, so a stored "12.50"
                    // shows as "12,50".
                    string amount = ti.InstdAmt.value.Replace(".",",");
                    writer.WriteLine("<tr><td>" + (j+1).ToString() + "</td><td>" + WebUtility.HtmlEncode(ti.Dbtr.Name) + "</td><td>"+ WebUtility.HtmlEncode(ti.PmtId.EndToEndIdentification) 
                        + "</td><td>" + WebUtility.HtmlEncode(ti.DrctDbtTx.MndtRltdInf.MandateIdentification)
                        + "</td><td>" + WebUtility.HtmlEncode(ti.DbtrAcct.Identification.IBAN) + "</td><td>" + WebUtility.HtmlEncode(ti.DbtrAgt.FinInstnId.BIC)
                        + "</td><td>" + WebUtility.HtmlEncode(amount) + "</td><td>" + WebUtility.HtmlEncode(ti.RmtInf.Unstructured) + "</td></tr>");
                }
                writer.WriteLine("</table>");
            }
            writer.WriteLine("</div>");
        }
    }

	/// <summary>
	/// Wraps the institution identification under a FinInstnId element; used as the creditor agent
	/// of PaymentInstructionInformationLastschrift3.
	/// </summary>
	public class BranchAndFinancialInstitutionIdentificationSEPA3
	{
		[XmlElement("FinInstnId")]
		public FinancialInstitutionIdentification3 FinInstnId = new FinancialInstitutionIdentification3();
	}

    #region SEPA-Lastschrift V 2.2
    /// <summary>
    /// <b>Gruppe 14</b>
    /// </summary>
    public class DirectDebitTransactionInformation3
    {
        /// <summary>
        /// Declaration order again fixes element order: PmtId, InstdAmt, DrctDbtTx, DbtrAgt, Dbtr,
        /// DbtrAcct, RmtInf.
        /// </summary>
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
        public RemittanceInformation RmtInf = new RemittanceInformation();
    }

    /// <summary>
    /// <b> SEPA-Lastschrift 2015 (2.7) </b>
    /// </summary>
    public class PaymentInstructionInformationLastschrift3
    {
        /// <summary>
        /// Same layout and defaults as the 2016 block, except that the creditor agent is
        /// BranchAndFinancialInstitutionIdentificationSEPA3 and the transactions are
        /// DirectDebitTransactionInformation3.
        /// </summary>
        [XmlElement("PmtInfId")]
        public RestrictedIdentificationSEPA1 PaymentInformationIdentification = new RestrictedIdentificationSEPA1();
        [XmlElement("PmtMtd")]
        public string PaymentMethod = "DD";
        [XmlElement("BtchBookg")]
        public string BatchBooking = "true";
        [XmlElement("NbOfTxs")]
        public Max15NumericText NumberOfTransactions = new Max15NumericText();
        [XmlElement("CtrlSum")]
        public DecimalNumber2 ControlSum = new DecimalNumber2();
        [XmlElement("PmtTpInf")]
        public PaymentTypeInformationSDD PmtTpInf = new PaymentTypeInformationSDD();
        [XmlElement("ReqdColltnDt")]
        public ISODate RequestedCollectionDate = new ISODate();
        [XmlElement("Cdtr")]
        public Creditor Cdtr = new Creditor();
        [XmlElement("CdtrAcct")]
        public CreditorAccount CdtrAcct = new CreditorAccount();
        [XmlElement("CdtrAgt")]
        public BranchAndFinancialInstitutionIdentificationSEPA3 CdtrAgt = new BranchAndFinancialInstitutionIdentificationSEPA3();
        [XmlElement("ChrgBr")]
        public string ChargeBearer = "SLEV";
        [XmlElement("CdtrSchmeId")]
        public PartyIdentificationSEPA3 CdtrSchmeId = new PartyIdentificationSEPA3();
        /// <summary>
        /// Items must be DirectDebitTransactionInformation3; getEinzelLastschrift and writeLogFile
        /// cast them to that type.
        /// </summary>
        [XmlElement("DrctDbtTxInf", typeof(DirectDebitTransactionInformation3))]
        public ArrayList DrctDbtTxInf = new ArrayList();

        public PaymentInstructionInformationLastschrift3()
        {
            // Every new block starts with service level "SEPA".
            PmtTpInf.SvcLvl = "SEPA";
        }
        [XmlIgnore]
        public ELastSchriftType lastSchriftTyp
        {
            get
            {
                // "FRST", "RCUR", "OOFF" and "FNAL" map to the four named types; any other code,
                // including empty or null, gives Unbekannt.
                switch (PmtTpInf.SequenceType)
                {
                    case "FRST": return ELastSchriftType.Erstlastschrift;
                    case "RCUR": return ELastSchriftType.Folgelastschrift;
                    case "OOFF": return ELastSchriftType.Einmallastschrift;
                    case "FNAL": return ELastSchriftType.Letztlastschrift;
                    default: return ELastSchriftType.Unbekannt;
                }
            }

            set
            {
                // Unbekannt or any unlisted value stores an empty sequence code.
                switch (value)
                {
                    case ELastSchriftType.Erstlastschrift: PmtTpInf.SequenceType = "FRST"; break;
                    case ELastSchriftType.Folgelastschrift: PmtTpInf.SequenceType = "RCUR"; break;
                    case ELastSchriftType.Einmallastschrift: PmtTpInf.SequenceType = "OOFF"; break;
                    case ELastSchriftType.Letztlastschrift: PmtTpInf.SequenceType = "FNAL"; break;
                    default: PmtTpInf.SequenceType = ""; break;
                }
            }
        }
        [XmlIgnore]
        public string creditorName
        {
            get
            {
                return Cdtr.Name;
            }
            set
            {
                Cdtr.Name = value;
            }
        }
        [XmlIgnore]
        public string creditorIBAN
        {
            get
            {
                return CdtrAcct.Identification.IBAN;
            }
            set
            {
                CdtrAcct.Identification.IBAN = value;
            }
        }
        [XmlIgnore]
        public string creditorBIC
        {
            get
            {
                // BIC access goes through getBIC and setBIC of
                // FinancialInstitutionIdentification3.
                return CdtrAgt.FinInstnId.getBIC();
            }
            set
            {
                CdtrAgt.FinInstnId.setBIC(value);
            }
        }
        [XmlIgnore]
        public int transactionCount
        {
            get
            {
                // Stored count only; it is not derived from DrctDbtTxInf.
                return NumberOfTransactions;
            }
            set
            {
                NumberOfTransactions = value;
            }
        }
        [XmlIgnore]
        public double controlSum
        {
            get
            {
                return ControlSum;
            }
            set
            {
                ControlSum = value;
            }
        }
        public string getControlSum()
        {
            // Two decimals in the current culture, e.g. 7 becomes "7.00" or "7,00"; writeLogFile
            // uses this for block captions.
            return controlSum.ToString("0.00");
        }
        public void setRequestedCollectionDateNow()
        {
            RequestedCollectionDate = DateTime.Now;
        }

        public string getTransactionType()
        {
            return PmtTpInf.LclInstrm.Cd;
        }
        public void setFastTransaction()
        {
            // The three set methods each select a local instrument code, and getTransactionType
            // returns whichever was set last.
            PmtTpInf.LclInstrm.setFastDebit();
        }
        public void setBasicTransaction()
        {
            PmtTpInf.LclInstrm.setBasicDebit();
        }
        public void setBusinessTransaction()
        {
            PmtTpInf.LclInstrm.setBusinessDebit();
        }
        [XmlIgnore]
        public DateTime requestedCollectionDate
        {
            get
            {
                return RequestedCollectionDate;
            }
            set
            {
                RequestedCollectionDate = value;
            }
        }
        [XmlIgnore]
        public string batchBooking
        {
            get
            {
                return BatchBooking;
            }
            set
            {
                BatchBooking = value;
            }
        }
        [XmlIgnore]
        public string privatIdentification
        {
            get
            {
                // Nested path to the creditor scheme identifier, shown in the log as the
                // Gläubiger-ID.
                return CdtrSchmeId.Id.PrivatIdentification.Other.Id;
            }
            set
            {
                CdtrSchmeId.Id.PrivatIdentification.Other.Id = value;
            }
        }

        public void addEinzelLastschrift(EinzelLastschrift3 el)
        {
            // DirectDebitTransactionInformation3 is a class, so the block keeps the same object as
            // the wrapper; later changes made through that EinzelLastschrift3 still appear in the
            // block.
            DrctDbtTxInf.Add(el.ddti);
        }
        public DirectDebitTransactionInformation3 getEinzelLastschrift(int index)
        {
            // Throws ArgumentOutOfRangeException for an index outside 0 to
            // getEinzelLastschriftCount()-1.
            return (DirectDebitTransactionInformation3)DrctDbtTxInf[index];
        }
        public int getEinzelLastschriftCount()
        {
            return DrctDbtTxInf.Count;
        }
    }

    /// <summary>
    /// Shared by SammelLastschrift3 and SammelLastschriftRB6, so both roots serialize identical
    /// inner content.
    /// </summary>
    public class CustomerDebitInitiation3
    {
        public GroupHeader GrpHdr = new GroupHeader();
        /// <summary>
        /// Items must be PaymentInstructionInformationLastschrift3, the type the roots cast to when
        /// reading blocks back.
        /// </summary>
        [XmlElement("PmtInf", typeof(PaymentInstructionInformationLastschrift3))]
        public ArrayList PmtInf = new ArrayList();
        public void AddPmntInstructionInfo(PaymentInstructionInformationLastschrift3 pii)
        {
            PmtInf.Add(pii);
        }
    }

    /// <summary>
    /// Same content model as SammelLastschrift3, but the root Document is in the pain.008.001.02
    /// namespace with the matching schemaLocation.
    /// </summary>
    [XmlRoot("Document", Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02")]
    public class SammelLastschriftRB6 : SammelAuftrag
    {
        [XmlAttribute("schemaLocation", DataType = "string", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string schemaLocation = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02 pain.008.001.02.xsd";
        /// <summary>
        /// Only this field is serialized as content; the properties below are XmlIgnore shortcuts
        /// into its header.
        /// </summary>
        public CustomerDebitInitiation3 CstmrDrctDbtInitn = new CustomerDebitInitiation3();
        /// <summary>
        /// Hinzufügen einer <paramref name="pmntInstructionInfo"/> Instanz.
        /// <returns>
        /// void
        /// </returns>
        /// </summary>
        public void AddPmntInstructionInfo(PaymentInstructionInformationLastschrift3 pii)
        {
            this.CstmrDrctDbtInitn.AddPmntInstructionInfo(pii);
        }
        ///<summary>
        ///Liefert die Instanz an der angegebenen Indexstelle
        ///</summary>
        ///<returns>
        ///PainPaymentInstructionInformation 
        ///</returns>
        public PaymentInstructionInformationLastschrift3 GetPmntInstructionInfo(int index)
        {
            return (PaymentInstructionInformationLastschrift3)CstmrDrctDbtInitn.PmtInf[index];
        }
        ///<summary>
        ///Liefert die Anzahl gespeicherter PainPaymentInstructionInformation Instanzen
        ///</summary>
        ///<returns>
        ///int Anzahl der instantiierten 2.3 PainPaymentInstructionInformation Instanzen
        ///</returns> 
        public int GetPmntInstructionInfoCount()
        {
            return CstmrDrctDbtInitn.PmtInf.Count;
        }

        [XmlIgnore]
        public string messageIdentification
        {
            get { return CstmrDrctDbtInitn.GrpHdr.MessageIdentification; }
            set { CstmrDrctDbtInitn.GrpHdr.MessageIdentification = value; }
        }
        [XmlIgnore]
        public string InitiatorName
        {
            get { return CstmrDrctDbtInitn.GrpHdr.InitgPty.Name; }
            set { CstmrDrctDbtInitn.GrpHdr.InitgPty.Name = value; }
        }
        [XmlIgnore]
        public double controlSum
        {
            // Header sum as set by the caller; it is not computed from the blocks.
            get { return CstmrDrctDbtInitn.GrpHdr.CtrlSum; }
            set { CstmrDrctDbtInitn.GrpHdr.CtrlSum = value; }
        }
        [XmlIgnore]
        public DateTime creationTime
        {
            get { return CstmrDrctDbtInitn.GrpHdr.CreationDateTime; }
            set { CstmrDrctDbtInitn.GrpHdr.CreationDateTime = value; }
        }
        [XmlIgnore]
        public int transactionCount
        {
            // Header count as set by the caller; getTransactionCount reports this value.
            get { return CstmrDrctDbtInitn.GrpHdr.nTransactions; }
            set { CstmrDrctDbtInitn.GrpHdr.nTransactions = value; }
        }
        public void setCreationTimeNow()
        {
            // Sets the header creation time to the local current time.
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
        public override string getInitiationDate()
        {
            // Returns an empty string when there are no blocks; otherwise the first block's
            // collection date as a short date in the current culture.
            if (GetPmntInstructionInfoCount() == 0)
            {
                return "";
            }
            return GetPmntInstructionInfo(0).requestedCollectionDate.ToShortDateString();
        }
        public override string getInitiatorBIC()
        {
            if (GetPmntInstructionInfoCount() == 0)
            {
                return "";
            }
            return GetPmntInstructionInfo(0).creditorBIC;
        }
        public override string getInitiatorIBAN()
        {
            if (GetPmntInstructionInfoCount() == 0)
            {
                return "";
            }
            return GetPmntInstructionInfo(0).creditorIBAN;
        }
        public override string getControlSum()
        {
            // Default double formatting, so 12.5 prints as "12.5" (culture-dependent separator)
            // rather than with two decimals.
            return controlSum.ToString();
        }
        public override string getTransactionCount()
        {
            return transactionCount.ToString();
        }
        public override string getTypeName()
        {
            // Same selection as the 2.7 root with the suffix " (RB 6.0)", e.g. a single FRST block
            // gives "Erstlastschrift (RB 6.0)", and several blocks give "Automatik (RB 6.0)".
            if (GetPmntInstructionInfoCount() == 0)
            {
                return "";
            }
            if (GetPmntInstructionInfoCount() > 1)
            {
                return "Automatik (RB 6.0)";
            }
            return GetPmntInstructionInfo(0).lastSchriftTyp.ToString() + " (RB 6.0)";
        }
        public override bool isLastschrift()
        {
            return true;
        }
    }
    #endregion
}
