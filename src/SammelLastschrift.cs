/*
 * Models a SEPA direct-debit collection order as an XML-serializable object tree under the
 * pain.008.002.02 namespace, along with the helper types that make up that tree. SammelLastschrift
 * owns a CustomerDebitInitiation holding a group header and a list of payment-information blocks.
 * Its constructor creates the first block, and every convenience property reads or writes either
 * the group header or that first block through getPmtInstrInfo. The properties are marked
 * XmlIgnore, so only the underlying public fields reach the XML, in their declaration order.
 * Single debits are appended with addEinzelLastschrift, while counts and sums must be set
 * separately through transactionCount and controlSum.
 */
using System;
using System.Xml.Serialization;

namespace SEPAmacher
{
    [XmlRoot("Document", Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.002.02")]
    public class SammelLastschrift : SammelAuftrag
    {
        /// <summary>
        /// Written as xsi:schemaLocation on the root, pairing the namespace with the schema file
        /// name; it is a plain string, so changing the namespace in XmlRoot without changing it
        /// here leaves the two out of step.
        /// </summary>
        [XmlAttribute("schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance", DataType = "string")]
        public string schemaLocation = "urn:iso:std:iso:20022:tech:xsd:pain.008.002.02 pain.008.002.02.xsd";
        public CustomerDebitInitiation CstmrDrctDbtInitn = new CustomerDebitInitiation();

        /// <summary>
        /// Creates the block that getPmtInstrInfo reads as index 0; without it every property going
        /// through getPmtInstrInfo would throw on an empty ArrayList.
        /// </summary>
        public SammelLastschrift()
        {
            CstmrDrctDbtInitn.AddPmntInstructionInfo(); // Mindestens eine angelegen
        }

        /// <summary>
        /// Maps the enum to the ISO 20022 sequence-type code of the first block: FRST first, RCUR
        /// recurring, OOFF one-off, FNAL final. An unknown code reads back as Unbekannt, and
        /// setting Unbekannt stores an empty string; a fresh block starts as OOFF, so it reads as
        /// Einmallastschrift.
        /// </summary>
        [XmlIgnore]
        public ELastSchriftType lastSchriftTyp
        {
            get
            {
                switch (CstmrDrctDbtInitn.getPmtInstrInfo().PmtTpInf.SequenceType)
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
                switch (value)
                {
                    case ELastSchriftType.Erstlastschrift: CstmrDrctDbtInitn.getPmtInstrInfo().PmtTpInf.SequenceType = "FRST"; break;
                    case ELastSchriftType.Folgelastschrift: CstmrDrctDbtInitn.getPmtInstrInfo().PmtTpInf.SequenceType = "RCUR"; break;
                    case ELastSchriftType.Einmallastschrift: CstmrDrctDbtInitn.getPmtInstrInfo().PmtTpInf.SequenceType = "OOFF"; break;
                    case ELastSchriftType.Letztlastschrift: CstmrDrctDbtInitn.getPmtInstrInfo().PmtTpInf.SequenceType = "FNAL"; break;
                    default: CstmrDrctDbtInitn.getPmtInstrInfo().PmtTpInf.SequenceType = ""; break;
                }
            }
        }

        [XmlIgnore]
        public string messageIdentification
        {
            get { return CstmrDrctDbtInitn.GrpHdr.MessageIdentification; }
            set { CstmrDrctDbtInitn.GrpHdr.MessageIdentification = value; }
        }

        /// <summary>
        /// The setter copies the name into both the group header's initiating party and the first
        /// block's creditor, but the getter reads only the header, so a name written directly into
        /// Cdtr is not seen here.
        /// </summary>
        [XmlIgnore]
        public string creditorName
        {
            get { return CstmrDrctDbtInitn.GrpHdr.InitgPty.Name; }
            set
            {
                CstmrDrctDbtInitn.GrpHdr.InitgPty.Name = value;
                CstmrDrctDbtInitn.getPmtInstrInfo().Cdtr.Name = value;
            }
        }

        [XmlIgnore]
        public string creditorIBAN
        {
            get { return CstmrDrctDbtInitn.getPmtInstrInfo().CdtrAcct.Identification.IBAN; }
            set { CstmrDrctDbtInitn.getPmtInstrInfo().CdtrAcct.Identification.IBAN = value; }
        }

        [XmlIgnore]
        public string creditorBIC
        {
            get { return CstmrDrctDbtInitn.getPmtInstrInfo().CdtrAgt.FinInstnId.BIC; }
            set { CstmrDrctDbtInitn.getPmtInstrInfo().CdtrAgt.FinInstnId.BIC = value; }
        }

        /// <summary>
        /// The setter writes the same number to the group header and to the first block; the getter
        /// reads the header. addEinzelLastschrift does not touch it, so after adding three debits
        /// the caller must set 3 here.
        /// </summary>
        [XmlIgnore]
        public int transactionCount
        {
            get { return CstmrDrctDbtInitn.GrpHdr.nTransactions; }
            set
            {
                CstmrDrctDbtInitn.GrpHdr.nTransactions = value;
                CstmrDrctDbtInitn.getPmtInstrInfo().NumberOfTransactions = value;
            }
        }

        /// <summary>
        /// Same double write as transactionCount. For debits of 10.00, 20.00 and 5.50 the caller
        /// sets 35.5 here; nothing sums the added debits.
        /// </summary>
        [XmlIgnore]
        public double controlSum
        {
            get { return CstmrDrctDbtInitn.GrpHdr.CtrlSum; }
            set
            {
                CstmrDrctDbtInitn.GrpHdr.CtrlSum = value;
                CstmrDrctDbtInitn.getPmtInstrInfo().ControlSum = value;
            }
        }

        [XmlIgnore]
        public DateTime creationTime
        {
            get { return CstmrDrctDbtInitn.GrpHdr.CreationDateTime; }
            set { CstmrDrctDbtInitn.GrpHdr.CreationDateTime = value; }
        }

        public void setCreationTimeNow()
        {
            CstmrDrctDbtInitn.GrpHdr.CreationDateTime = DateTime.Now;
        }

        public void setRequestedCollectionDateNow()
        {
            CstmrDrctDbtInitn.getPmtInstrInfo().RequestedCollectionDate = DateTime.Now;
        }

        [XmlIgnore]
        public DateTime requestedCollectionDate
        {
            get { return CstmrDrctDbtInitn.getPmtInstrInfo().RequestedCollectionDate; }
            set { CstmrDrctDbtInitn.getPmtInstrInfo().RequestedCollectionDate = value; }
        }

        [XmlIgnore]
        public string batchBooking
        {
            get { return CstmrDrctDbtInitn.getPmtInstrInfo().BatchBooking; }
            set { CstmrDrctDbtInitn.getPmtInstrInfo().BatchBooking = value; }
        }

        /// <summary>
        /// Reaches CdtrSchmeId.Id.PrvtId.Othr.Id of the first block; every level is created by a
        /// field initializer, so the chain has no null link on a fresh object.
        /// </summary>
        [XmlIgnore]
        public string privatIdentification
        {
            get { return CstmrDrctDbtInitn.getPmtInstrInfo().CdtrSchmeId.Id.PrivatIdentification.Other.Id; }
            set { CstmrDrctDbtInitn.getPmtInstrInfo().CdtrSchmeId.Id.PrivatIdentification.Other.Id = value; }
        }

        [XmlIgnore]
        public string paymentInformationIdentification
        {
            get { return CstmrDrctDbtInitn.getPmtInstrInfo().PaymentInformationIdentification; }
            set { CstmrDrctDbtInitn.getPmtInstrInfo().PaymentInformationIdentification = value; }
        }

	    /**
	     * Fuege eine neue Einzelzahlung hinzu
         */
        public void addEinzelLastschrift(EinzelLastschrift el)
        {
            // Adds the debit's ddti to the first block's list only; header and block count and sum
            // stay as they were until set through transactionCount and controlSum.
            CstmrDrctDbtInitn.getPmtInstrInfo().DrctDbtTxInf.Add(el.ddti);
        }

        /**
         * Lies eine gesonderte Einzelzahlung aus
         */
        public DirectDebitTransactionInformation getEinzelLastschrift(int index)
        {
            // The as cast gives null for an entry of another type; an index outside 0 to count
            // minus 1 throws from the ArrayList.
            return CstmrDrctDbtInitn.getPmtInstrInfo().DrctDbtTxInf[index] as DirectDebitTransactionInformation;
        }

        /**
         * Anzahl der Einzelzahlungen
         */
        public int getEinzelLastschriftCount()
        {
            return CstmrDrctDbtInitn.getPmtInstrInfo().DrctDbtTxInf.Count;
        }

        /**
         * Liefert das Erstelldatum dieses Auftrages
         */
        public override string getCreationTime()
        {
            return creationTime.ToString();
        }

        /// <summary>
        /// Only the date part, in the current culture's short date pattern.
        /// </summary>
        public override string getInitiationDate()
        {
            return requestedCollectionDate.ToShortDateString();
        }

        public override string getInitiatorName()
        {
            return creditorName;
        }

        public override string getInitiatorBIC()
        {
            return creditorBIC;
        }

        public override string getInitiatorIBAN()
        {
            return creditorIBAN;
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
        /// Appends the schema label to the enum name, so a FRST block gives "Erstlastschrift
        /// (2.6)".
        /// </summary>
        public override string getTypeName()
        {
            return lastSchriftTyp.ToString() + " (2.6)";
        }

        public override bool isLastschrift()
        {
            return true;
        }
    }


    //
    // Nachfolgend die XML Hilfsklassen
    //

    public class PaymentTypeInformationSDD
    {
        [XmlElement("SvcLvl")]
        public ServiceLevel SvcLvl = new ServiceLevel();

        [XmlElement("LclInstrm")]
        public LocalInstrument LclInstrm = new LocalInstrument();

        /// <summary>
        /// Starts as OOFF, so a new block is a one-off collection until lastSchriftTyp changes it.
        /// </summary>
        [XmlElement("SeqTp")]
        public string SequenceType = "OOFF";
    }

    /// <summary>
    /// XmlSerializer writes only public properties that can be both read and written, so the empty
    /// setter is what makes the fixed "SEPA" appear in the XML; a value read back during
    /// deserialization is dropped.
    /// </summary>
    public class RestrictedPersonIdentficationSchemeNameSEPA2
    {
        [XmlElement("Prtry")]
        public string Proprietary
        {
            get { return "SEPA"; }
            set { ; } // tue nichts
        }
    }

    /// <summary>
    /// Field form of the scheme name: unlike the property form above, a deserialized value replaces
    /// "SEPA".
    /// </summary>
    public class RestrictedPersonIdentificationSchemeNameSEPA
    {
        [XmlElement("Prtry")]
        public string Proprietary = "SEPA";
    }

    public class PersonIdentficationSEPA2
    {
        [XmlElement("Id")]
        public RestrictedPersonIdentifierSEPA Id = new RestrictedPersonIdentifierSEPA();

        [XmlElement("SchmeNm")]
        public RestrictedPersonIdentificationSchemeNameSEPA SchemaName = new RestrictedPersonIdentificationSchemeNameSEPA();
    }

    public class PartyIdentificationSEPA2
    {
        [XmlElement("Othr")]
        public PersonIdentficationSEPA2 Other = new PersonIdentficationSEPA2();
    }

    public class PartySEPA2
    {
        [XmlElement("PrvtId")]
        public PartyIdentificationSEPA2 PrivatIdentification = new PartyIdentificationSEPA2();
    }

    public class PartyIdentificationSEPA3
    {
        [XmlElement("Id")]
        public PartySEPA2 Id = new PartySEPA2();
    }

    public class BranchAndFinancialInstitutionIdentificationSEPA1
    {
        [XmlElement("FinInstnId")]
        public FinancialInstitutionIdentification1 FinInstnId = new FinancialInstitutionIdentification1();
    }

    /// <summary>
    /// Always written as false, and any value read back is discarded, for the same serializer
    /// reason as the fixed scheme name.
    /// </summary>
    public class MandateRelatedInformation
    {
        [XmlElement("AmdmntInd")]
        public string AmendmentIndicator
        {
            get { return "false"; }
            set { ; }
        }

        [XmlElement("MndtId")]
        public RestrictedIdentificationSEPA2 MandateIdentification = new RestrictedIdentificationSEPA2();
        [XmlElement("DtOfSgntr")]
        public ISODate DateOfSignature = new ISODate();
    }

    public class DirectDebitTransaction
    {
        [XmlElement("MndtRltdInf")]
        public MandateRelatedInformation MndtRltdInf = new MandateRelatedInformation();
    }

    public class DirectDebitTransactionInformation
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
        public RemittanceInformation RmtInf = new RemittanceInformation();
    }

    /// <summary>
    /// One payment-information block. Field initializers run before the constructor body, so the
    /// service level SEPA and charge bearer SLEV set in the constructor are the values kept.
    /// </summary>
    public class PaymentInstructionInformationLastschrift
    {
        public PaymentInstructionInformationLastschrift()
        {
            PmtTpInf.SvcLvl = "SEPA";
            ChargeBearer = "SLEV";
        }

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
        public BranchAndFinancialInstitutionIdentificationSEPA1 CdtrAgt = new BranchAndFinancialInstitutionIdentificationSEPA1();

        [XmlElement("ChrgBr")]
        public string ChargeBearer = "SLEV"; // Etwas ungerne, aber kommt so im ZKA vor

        [XmlElement("CdtrSchmeId")]
        public PartyIdentificationSEPA3 CdtrSchmeId = new PartyIdentificationSEPA3();

        /// <summary>
        /// The ArrayList is untyped, so the Type argument tells XmlSerializer what each entry is.
        /// Entries are written as repeated DrctDbtTxInf elements with no wrapper, and an entry of
        /// any other type cannot be serialized.
        /// </summary>
        [XmlElement("DrctDbtTxInf", Type = typeof(DirectDebitTransactionInformation))]
        public System.Collections.ArrayList DrctDbtTxInf = new System.Collections.ArrayList();
    }

    public class CustomerDebitInitiation
    {
        /// <summary>
        /// Appends a block with all defaults; a second call adds a block that getPmtInstrInfo never
        /// returns, since that always reads index 0.
        /// </summary>
        public void AddPmntInstructionInfo() // Lege Struktur an, um zu arbeiten.
        {
            PaymentInstructionInformationLastschrift pil = new PaymentInstructionInformationLastschrift();
            PmtInf.Add(pil);
        }

        // Gebe die Daten zurueck
        public PaymentInstructionInformationLastschrift getPmtInstrInfo()
        {
            // With an empty list this throws; the SammelLastschrift constructor prevents that by
            // adding one block first.
            return PmtInf[0] as PaymentInstructionInformationLastschrift;
        }

        public GroupHeader GrpHdr = new GroupHeader();

        [XmlElement("PmtInf", Type = typeof(PaymentInstructionInformationLastschrift))]
        public System.Collections.ArrayList PmtInf = new System.Collections.ArrayList();
    }
}
