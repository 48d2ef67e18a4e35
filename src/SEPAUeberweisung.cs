/*
 * Builds ISO 20022 customer credit transfer initiation messages (pain.001) as object trees that
 * XmlSerializer turns into XML, in three parallel sets of classes for the pain.001.002.03,
 * pain.001.001.03 and pain.001.003.03 namespaces. In each set, a batch class derived from
 * SammelAuftrag owns one CustomerCreditTransferInitiation. That object's first PmtInf entry, which
 * the batch constructor creates, holds the debtor data and the list of single transactions. A
 * single-transfer wrapper fills one transaction object through typed properties, and adding the
 * wrapper to a batch stores that very object in the list. The batch's XmlIgnore properties are a
 * flat view over the nested fields. For the name, count and sum, they write the same value into
 * both the group header and the payment block, while the serializer sees only the public fields.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SEPAmacher
{
    /// <summary>
    /// Wraps one transaction for the pain.001.002.03 batch. Each property reads or writes straight
    /// through to ctti, converting between plain .NET values and the field types by casts, so
    /// nothing is stored outside ctti.
    /// </summary>
    public class EinzelUeberweisung
    {
        /// <summary>
        /// Created by its initializer so a new wrapper is usable at once.
        /// SammelUeberweisung.addEinzelUeberweisung stores this same instance, so setting
        /// properties after adding still changes the batch.
        /// </summary>
        public CreditTransferTransactionInformation ctti = new CreditTransferTransactionInformation();

        public EinzelUeberweisung()
        {

        }

        /// <summary>
        /// Both directions rely on the explicit conversions defined for InstructedAmount; this
        /// property adds no check of its own.
        /// </summary>
        public double instructedAmount
        {

            get { return (double)this.ctti.Amt.InstdAmt; }
            set { this.ctti.Amt.InstdAmt = (InstructedAmount)value; }
        }

        public string end2EndID
        {
            get { return (string)this.ctti.PmtId.EndToEndIdentification; }
            set { this.ctti.PmtId.EndToEndIdentification = (RestrictedIdentificationSEPA1)value; }
        }
        public string creditorName
        {
            get { return (string)this.ctti.Cdtr.Name; }
            set { this.ctti.Cdtr.Name = (Max70Text)value; }
        }
        public string creditorIBAN
        {
            get { return (string)this.ctti.CdtrAcct.Identification.IBAN; }
            set { this.ctti.CdtrAcct.Identification.IBAN = (IBAN2007Identifier)value; }
        }
        /// <summary>
        /// CdtrAgt is created by its field initializer and this setter never clears it, so unlike
        /// EinzelUeberweisung2016 the agent object stays present whatever BIC is set.
        /// </summary>
        public string creditorBIC
        {
            get { return (string)this.ctti.CdtrAgt.FinInstnId.BIC; }
            set { this.ctti.CdtrAgt.FinInstnId.BIC = (BICIdentifier)value; }
        }
        /// <summary>
        /// The whole RemittanceInformation object is converted to and from a string, so any inner
        /// structure is handled by that type's conversions.
        /// </summary>
        public string remittanceInfo
        {
            get { return (string)this.ctti.RmtInf; }
            set { this.ctti.RmtInf = (RemittanceInformation)value; }
        }
    }


    /// <summary>
    /// Serializes as a Document root in the pain.001.002.03 namespace. The batch's wrapper
    /// properties are XmlIgnore, so the XML comes only from schemaLocation and CstmrCdtTrfInitn.
    /// </summary>
    [XmlRoot("Document", Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.002.03")]
    public class SammelUeberweisung : SammelAuftrag
    {
        /// <summary>
        /// Written as the xsi:schemaLocation attribute on the root. The value pairs the namespace
        /// with a schema file name and has to change together with the XmlRoot namespace.
        /// </summary>
        [XmlAttribute("schemaLocation", DataType = "string", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string schemaLocation = "urn:iso:std:iso:20022:tech:xsd:pain.001.002.03 pain.001.002.03.xsd";
        /// <summary>
        /// Holds everything serialized below the root; every batch property and method reaches into
        /// this object.
        /// </summary>
        public CustomerCreditTransferInitiation CstmrCdtTrfInitn = new CustomerCreditTransferInitiation();

        /// <summary>
        /// Adds the single payment block that getPmtInstrInfo expects at index 0. Without it, every
        /// debtor, date and transaction accessor would throw ArgumentOutOfRangeException.
        /// </summary>
        public SammelUeberweisung()
        {
            CstmrCdtTrfInitn.AddPmntInstructionInfo();
        }

        [XmlIgnore]
        public string messageIdentification
        {
            get
            {
                return (string)CstmrCdtTrfInitn.GrpHdr.MessageIdentification;
            }
            set { CstmrCdtTrfInitn.GrpHdr.MessageIdentification = value; }
        }

        /// <summary>
        /// The setter writes the name twice, as initiating party in the group header and as debtor
        /// in the payment block, and the getter reads only the header copy. Writing one of the two
        /// fields directly leaves them different.
        /// </summary>
        [XmlIgnore]
        public string debitorName
        {
            get { return (string)CstmrCdtTrfInitn.GrpHdr.InitgPty.Name; }
            set
            {
                CstmrCdtTrfInitn.GrpHdr.InitgPty.Name = value;
                CstmrCdtTrfInitn.getPmtInstrInfo().Dbtr.Name = value;
            }
        }


        [XmlIgnore]
        public string debitorIBAN
        {
            get { return (string)CstmrCdtTrfInitn.getPmtInstrInfo().DbtrAcct.Identification.IBAN; }
            set { CstmrCdtTrfInitn.getPmtInstrInfo().DbtrAcct.Identification.IBAN = (IBAN2007Identifier)value; }
        }

        [XmlIgnore]
        public string debitorBIC
        {
            get { return (string)CstmrCdtTrfInitn.getPmtInstrInfo().DbtrAgt.FinInstnId.BIC; }
            set { CstmrCdtTrfInitn.getPmtInstrInfo().DbtrAgt.FinInstnId.BIC = (BICIdentifier)value; }
        }


        /// <summary>
        /// Not derived from the added transactions: addEinzelUeberweisung leaves it untouched, so
        /// the caller sets it, for example to 3 after adding three transfers. Both NbOfTxs elements
        /// get the same value, and the getter reads the header one.
        /// </summary>
        [XmlIgnore]
        public int transactionCount
        {
            get { return (int)CstmrCdtTrfInitn.GrpHdr.nTransactions; }
            set
            {
                CstmrCdtTrfInitn.GrpHdr.nTransactions = (Max15NumericText)value;
                CstmrCdtTrfInitn.getPmtInstrInfo().NumberOfTransactions = (Max15NumericText)value;
            }
        } 
        /// <summary>
        /// Also set by the caller, in both the header and the payment block. For transfers of 10.50
        /// and 4.25, the caller would set 14.75, and each write passes the double through the
        /// DecimalNumber2 conversion.
        /// </summary>
        [XmlIgnore]
        public double controlSum
        {
            get { return (double)CstmrCdtTrfInitn.GrpHdr.CtrlSum; }
            set
            {
                CstmrCdtTrfInitn.GrpHdr.CtrlSum = (DecimalNumber2)value;
                CstmrCdtTrfInitn.getPmtInstrInfo().ControlSum = (DecimalNumber2)value;
            }
        }

        [XmlIgnore]
        public System.DateTime creationTime
        {
            get { return (System.DateTime)CstmrCdtTrfInitn.GrpHdr.CreationDateTime; }
            set { CstmrCdtTrfInitn.GrpHdr.CreationDateTime = value; }
        }
        /// <summary>
        /// Uses local time from DateTime.Now, not UTC, and writes only the group header's creation
        /// time.
        /// </summary>
        public void setCreationTimeNow()
        {
            CstmrCdtTrfInitn.GrpHdr.CreationDateTime = DateTime.Now;
        }
        /// <summary>
        /// Assigns the current local DateTime, which is converted implicitly to the ISODate field
        /// type.
        /// </summary>
        public void setRequestedExecutionDateNow()
        {
            CstmrCdtTrfInitn.getPmtInstrInfo().RequestedExecutionDate = DateTime.Now;
        }
        

        [XmlIgnore]
        public System.DateTime requestedExecutionDate
        {
            get { return (System.DateTime)CstmrCdtTrfInitn.getPmtInstrInfo().RequestedExecutionDate; }
            set { CstmrCdtTrfInitn.getPmtInstrInfo().RequestedExecutionDate = value; }
        }

        /// <summary>
        /// A plain string passed through unchecked. The payment block starts with "true", and any
        /// other text is written as given.
        /// </summary>
        [XmlIgnore]
        public string batchBooking
        {
            get { return CstmrCdtTrfInitn.getPmtInstrInfo().BatchBooking; }
            set { CstmrCdtTrfInitn.getPmtInstrInfo().BatchBooking = value; }
        }

        /// <summary>
        /// Stored in the payment block's PmtInfId; the casts rely on
        /// RestrictedIdentificationSEPA1's conversions to and from string.
        /// </summary>
        [XmlIgnore]
        public string paymentInformationIdentification
        {
            get { return (string)CstmrCdtTrfInitn.getPmtInstrInfo().PaymentInformationIdentification; }
            set { CstmrCdtTrfInitn.getPmtInstrInfo().PaymentInformationIdentification = value; }
        }
        
        /// <summary>
        /// Adds the wrapper's ctti reference, not a copy. Adding the same wrapper twice therefore
        /// yields two entries that are one object, and later property changes on the wrapper still
        /// reach the batch. The count and control sum are not updated here.
        /// </summary>
        public void addEinzelUeberweisung(EinzelUeberweisung eue)
        {
            this.CstmrCdtTrfInitn.getPmtInstrInfo().CdtTrfTxInf.Add(eue.ctti);
        }

        /// <summary>
        /// Returns the stored transaction object itself, by position in insertion order. An index
        /// outside 0 to Count-1 makes the List indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public CreditTransferTransactionInformation getEinzelUeberweisung(int index)
        {
            return this.CstmrCdtTrfInitn.getPmtInstrInfo().CdtTrfTxInf[index];
        }

        public int getEinzelUeberweisungCount()
        {
            return this.CstmrCdtTrfInitn.getPmtInstrInfo().CdtTrfTxInf.Count;
        }

        /// <summary>
        /// Concatenating with "" calls DateTime.ToString, so the text follows the current culture's
        /// general format, not the XML form.
        /// </summary>
        public override String getCreationTime()
        {
            return "" + this.creationTime;
        }

        /// <summary>
        /// ToShortDateString drops the time of day and also follows the current culture.
        /// </summary>
        public override String getInitiationDate()
        {
            return "" + this.requestedExecutionDate.ToShortDateString();
        }

        public override String getInitiatorName()
        {
            return this.debitorName;
        }

        public override String getInitiatorBIC()
        {
            return this.debitorBIC;
        }

        public override String getInitiatorIBAN()
        {
            return this.debitorIBAN;
        }

        /// <summary>
        /// The double is formatted with the current culture, so the decimal separator can be a
        /// comma as well as a point.
        /// </summary>
        public override String getControlSum()
        {
            return "" + this.controlSum;
        }

        public override String getTransactionCount()
        {
            return "" + this.transactionCount;
        }

        /// <summary>
        /// A fixed label returned through the SammelAuftrag override; methods are not serialized,
        /// so it never appears in the XML.
        /// </summary>
        public override String getTypeName()
        {
            return "Überweisung (2.6)";
        }
    }

    /// <summary>
    /// Serialized as CstmrCdtTrfInitn, with the group header followed by the PmtInf entries. The
    /// ArrayList is given a fixed element Type so XmlSerializer knows how to write its untyped
    /// items.
    /// </summary>
    public class CustomerCreditTransferInitiation
    {
        public GroupHeader GrpHdr = new GroupHeader();
        [XmlElement("PmtInf", Type = typeof(PaymentInstructionInformationUeberweisung))]
        public ArrayList PmtInf = new ArrayList();

        public CustomerCreditTransferInitiation()
        {

        }

        /// <summary>
        /// Each call appends another payment block, but getPmtInstrInfo and all batch accessors use
        /// only the first one, so further blocks are serialized without being reachable through
        /// them.
        /// </summary>
        public void AddPmntInstructionInfo()
        {
            PaymentInstructionInformationUeberweisung pmInf = new PaymentInstructionInformationUeberweisung();
            PmtInf.Add(pmInf);
        }

        /// <summary>
        /// Casts entry 0. This throws ArgumentOutOfRangeException if AddPmntInstructionInfo was
        /// never called, and InvalidCastException if an object of another type was put first.
        /// </summary>
        public PaymentInstructionInformationUeberweisung getPmtInstrInfo()
        {
            return (PaymentInstructionInformationUeberweisung)PmtInf[0];
        }
    }

    /// <summary>
    /// One transaction element. Every child is created by its initializer, so a fresh object
    /// already has a creditor agent object even before any BIC is set.
    /// </summary>
    public class CreditTransferTransactionInformation
    {
        [XmlElement("PmtId")]
        public PaymentIdentification PmtId = new PaymentIdentification();
        [XmlElement("Amt")]
        public Amount Amt = new Amount();
        [XmlElement("CdtrAgt")]
        public BranchAndFinancialInstitutionIdentificationSEPA1 CdtrAgt = new BranchAndFinancialInstitutionIdentificationSEPA1();
        [XmlElement("Cdtr")]
        public Creditor Cdtr = new Creditor();
        [XmlElement("CdtrAcct")]
        public CreditorAccount CdtrAcct = new CreditorAccount();
        [XmlElement("RmtInf")]
        public RemittanceInformation RmtInf = new RemittanceInformation();

        public CreditTransferTransactionInformation()
        {
        }
    }

    /// <summary>
    /// Payment block for pain.001.002.03. Like the existing comment on CdtrAgt, this relies on the
    /// serializer writing fields in the order declared here, so new fields must go where the schema
    /// expects them.
    /// </summary>
    public class PaymentInstructionInformationUeberweisung
    {
        [XmlElement("PmtInfId")]
        public RestrictedIdentificationSEPA1 PaymentInformationIdentification = new RestrictedIdentificationSEPA1();
        /// <summary>
        /// The method, batch booking and charge bearer start as fixed strings that are written
        /// as-is. Only BatchBooking can be changed through the batch, via its batchBooking
        /// property.
        /// </summary>
        [XmlElement("PmtMtd")]
        public string PaymentMethod = "TRF";
        [XmlElement("BtchBookg")]
        public string BatchBooking = "true";
        [XmlElement("NbOfTxs")]
        public Max15NumericText NumberOfTransactions = new Max15NumericText();
        [XmlElement("CtrlSum")]
        public DecimalNumber2 ControlSum = new DecimalNumber2();
        [XmlElement("PmtTpInf")]
        public PaymentTypeInformation PmtTpInf = new PaymentTypeInformation();
        [XmlElement("ReqdExctnDt")]
        public ISODate RequestedExecutionDate = new ISODate();
        [XmlElement("Dbtr")]
        public Debtor Dbtr = new Debtor();
        [XmlElement("DbtrAcct")]
        public DebtorAccount DbtrAcct = new DebtorAccount();
        [XmlElement("DbtrAgt")]
        public BranchAndFinancialInstitutionIdentificationSEPA1 DbtrAgt = new BranchAndFinancialInstitutionIdentificationSEPA1();
        [XmlElement("ChrgBr")]
        public string ChargeBearer = "SLEV";
        /// <summary>
        /// Filled only by addEinzelUeberweisung on the batch. Because the list is flattened with
        /// XmlElement, an empty list writes no CdtTrfTxInf element at all.
        /// </summary>
        [XmlElement("CdtTrfTxInf")]
        public List<CreditTransferTransactionInformation> CdtTrfTxInf = new List<CreditTransferTransactionInformation>();


        public PaymentInstructionInformationUeberweisung()
        {

        }
    }



    /// <summary>
    /// The same wrapper as EinzelUeberweisung, but over CreditTransferTransactionInformation2016,
    /// whose creditor agent can be absent.
    /// </summary>
    public class EinzelUeberweisung2016
    {
        public CreditTransferTransactionInformation2016 ctti = new CreditTransferTransactionInformation2016();

        public EinzelUeberweisung2016()
        {

        }

        public double instructedAmount
        {
            get { return (double)this.ctti.Amt.InstdAmt; }
            set { this.ctti.Amt.InstdAmt = (InstructedAmount)value; }
        }

        public string end2EndID
        {
            get { return (string)this.ctti.PmtId.EndToEndIdentification; }
            set { this.ctti.PmtId.EndToEndIdentification = (RestrictedIdentificationSEPA1)value; }
        }
        public string creditorName
        {
            get { return (string)this.ctti.Cdtr.Name; }
            set { this.ctti.Cdtr.Name = (Max70Text)value; }
        }
        public string creditorIBAN
        {
            get { return (string)this.ctti.CdtrAcct.Identification.IBAN; }
            set { this.ctti.CdtrAcct.Identification.IBAN = (IBAN2007Identifier)value; }
        }
        /// <summary>
        /// The getter maps a missing agent to "". The setter first makes sure an agent exists; a
        /// blank value then removes it again, so no CdtrAgt element is written. For example,
        /// setting " " leaves CdtrAgt null, while setting a BIC fills a new or existing agent. A
        /// null value throws NullReferenceException at Trim, after the agent may already have been
        /// created.
        /// </summary>
        public string creditorBIC
        {
            get
            {
                if (this.ctti.CdtrAgt == null) return "";
                return (string)this.ctti.CdtrAgt.FinInstnId.BIC;
            }
            set
            {
                if (this.ctti.CdtrAgt == null)
                {
                    this.ctti.CdtrAgt = new BranchAndFinancialInstitutionIdentificationSEPA1();
                }
                // Trim makes whitespace-only input count as empty. This runs after the agent was
                // created above, so blank input ends with CdtrAgt null whether or not an agent
                // existed before.
                if (value.Trim() == "")
                {
                    this.ctti.CdtrAgt = null;
                    return;
                }
                this.ctti.CdtrAgt.FinInstnId.BIC = (BICIdentifier)value;
            }
        }
        public string remittanceInfo
        {
            get { return (string)this.ctti.RmtInf; }
            set { this.ctti.RmtInf = (RemittanceInformation)value; }
        }
    }


    /// <summary>
    /// Root for pain.001.001.03. It has the same layout as SammelUeberweisung, but uses the 2016
    /// classes and a SEPA3 debtor agent, and adds accessors for the priority and the service level.
    /// </summary>
    [XmlRoot("Document", Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03")]
    public class SammelUeberweisung2016 : SammelAuftrag
    {
        [XmlAttribute("schemaLocation", DataType = "string", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string schemaLocation = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03 pain.001.001.03.xsd";
        public CustomerCreditTransferInitiation2016 CstmrCdtTrfInitn = new CustomerCreditTransferInitiation2016();

        public SammelUeberweisung2016()
        {
            CstmrCdtTrfInitn.AddPmntInstructionInfo();
        }

        [XmlIgnore]
        public string messageIdentification
        {
            get
            {
                return (string)CstmrCdtTrfInitn.GrpHdr.MessageIdentification;
            }
            set { CstmrCdtTrfInitn.GrpHdr.MessageIdentification = value; }
        }

        [XmlIgnore]
        public string debitorName
        {
            get { return (string)CstmrCdtTrfInitn.GrpHdr.InitgPty.Name; }
            set
            {
                CstmrCdtTrfInitn.GrpHdr.InitgPty.Name = value;
                CstmrCdtTrfInitn.getPmtInstrInfo().Dbtr.Name = value;
            }
        }


        [XmlIgnore]
        public string debitorIBAN
        {
            get { return (string)CstmrCdtTrfInitn.getPmtInstrInfo().DbtrAcct.Identification.IBAN; }
            set { CstmrCdtTrfInitn.getPmtInstrInfo().DbtrAcct.Identification.IBAN = (IBAN2007Identifier)value; }
        }

        /// <summary>
        /// Goes through getBIC and setBIC of the SEPA3 institution type instead of casts, so any
        /// handling of an empty or missing BIC lives in that type.
        /// </summary>
        [XmlIgnore]
        public string debitorBIC
        {
            get { return CstmrCdtTrfInitn.getPmtInstrInfo().DbtrAgt.FinInstnId.getBIC(); }
            set { CstmrCdtTrfInitn.getPmtInstrInfo().DbtrAgt.FinInstnId.setBIC(value); }
        }


        [XmlIgnore]
        public int transactionCount
        {
            get { return (int)CstmrCdtTrfInitn.GrpHdr.nTransactions; }
            set
            {
                CstmrCdtTrfInitn.GrpHdr.nTransactions = (Max15NumericText)value;
                CstmrCdtTrfInitn.getPmtInstrInfo().NumberOfTransactions = (Max15NumericText)value;
            }
        }
        [XmlIgnore]
        public double controlSum
        {
            get { return (double)CstmrCdtTrfInitn.GrpHdr.CtrlSum; }
            set
            {
                CstmrCdtTrfInitn.GrpHdr.CtrlSum = (DecimalNumber2)value;
                CstmrCdtTrfInitn.getPmtInstrInfo().ControlSum = (DecimalNumber2)value;
            }
        }

        [XmlIgnore]
        public System.DateTime creationTime
        {
            get { return (System.DateTime)CstmrCdtTrfInitn.GrpHdr.CreationDateTime; }
            set { CstmrCdtTrfInitn.GrpHdr.CreationDateTime = value; }
        }
        public void setCreationTimeNow()
        {
            CstmrCdtTrfInitn.GrpHdr.CreationDateTime = DateTime.Now;
        }
        public void setRequestedExecutionDateNow()
        {
            CstmrCdtTrfInitn.getPmtInstrInfo().RequestedExecutionDate = DateTime.Now;
        }


        [XmlIgnore]
        public System.DateTime requestedExecutionDate
        {
            get { return (System.DateTime)CstmrCdtTrfInitn.getPmtInstrInfo().RequestedExecutionDate; }
            set { CstmrCdtTrfInitn.getPmtInstrInfo().RequestedExecutionDate = value; }
        }

        [XmlIgnore]
        public string batchBooking
        {
            get { return CstmrCdtTrfInitn.getPmtInstrInfo().BatchBooking; }
            set { CstmrCdtTrfInitn.getPmtInstrInfo().BatchBooking = value; }
        }

        [XmlIgnore]
        public string paymentInformationIdentification
        {
            get { return (string)CstmrCdtTrfInitn.getPmtInstrInfo().PaymentInformationIdentification; }
            set { CstmrCdtTrfInitn.getPmtInstrInfo().PaymentInformationIdentification = value; }
        }

        public void addEinzelUeberweisung(EinzelUeberweisung2016 eue)
        {
            this.CstmrCdtTrfInitn.getPmtInstrInfo().CdtTrfTxInf.Add(eue.ctti);
        }

        public CreditTransferTransactionInformation2016 getEinzelUeberweisung(int index)
        {
            return this.CstmrCdtTrfInitn.getPmtInstrInfo().CdtTrfTxInf[index];
        }

        public int getEinzelUeberweisungCount()
        {
            return this.CstmrCdtTrfInitn.getPmtInstrInfo().CdtTrfTxInf.Count;
        }

        /// <summary>
        /// Reads the priority field that setHighInstructionPriority and
        /// setNormalInstructionPriority change through PaymentTypeInformation methods.
        /// </summary>
        public string getInstructionPriority()
        {
            return this.CstmrCdtTrfInitn.getPmtInstrInfo().PmtTpInf.InstructionPriority;
        }

        public void setHighInstructionPriority()
        {
            this.CstmrCdtTrfInitn.getPmtInstrInfo().PmtTpInf.setHighInstructionPriority();
        }

        public void setNormalInstructionPriority()
        {
            this.CstmrCdtTrfInitn.getPmtInstrInfo().PmtTpInf.setNormalInstructionPriority();
        }

        /// <summary>
        /// Returns the service level code. setFastTransaction changes it through
        /// SvcLvl.setUrgentCredit, and no method in this class sets it back.
        /// </summary>
        public string getTransactionType()
        {
            return this.CstmrCdtTrfInitn.getPmtInstrInfo().PmtTpInf.SvcLvl.Cd;
        }

        public void setFastTransaction()
        {
            this.CstmrCdtTrfInitn.getPmtInstrInfo().PmtTpInf.SvcLvl.setUrgentCredit();
        }

        public override String getCreationTime()
        {
            return "" + this.creationTime;
        }

        public override String getInitiationDate()
        {
            return "" + this.requestedExecutionDate.ToShortDateString();
        }

        public override String getInitiatorName()
        {
            return this.debitorName;
        }

        public override String getInitiatorBIC()
        {
            return this.debitorBIC;
        }

        public override String getInitiatorIBAN()
        {
            return this.debitorIBAN;
        }

        public override String getControlSum()
        {
            return "" + this.controlSum;
        }

        public override String getTransactionCount()
        {
            return "" + this.transactionCount;
        }

        /// <summary>
        /// A fixed label that differs from the other two batch classes, so callers of SammelAuftrag
        /// can tell the variants apart.
        /// </summary>
        public override String getTypeName()
        {
            return "Überweisung (3.0)";
        }
    }

    /// <summary>
    /// Transaction element for pain.001.001.03. It matches CreditTransferTransactionInformation
    /// except for the creditor agent, which EinzelUeberweisung2016.creditorBIC creates and clears.
    /// </summary>
    public class CreditTransferTransactionInformation2016
    {
        [XmlElement("PmtId")]
        public PaymentIdentification PmtId = new PaymentIdentification();
        [XmlElement("Amt")]
        public Amount Amt = new Amount();
        /// <summary>
        /// No initializer here: the creditor agent stays null until a non-empty BIC is set, and
        /// XmlSerializer writes no element for a null field. When present it is written after Amt,
        /// where the schema puts it.
        /// </summary>
        [XmlElement("CdtrAgt")]
        public BranchAndFinancialInstitutionIdentificationSEPA1 CdtrAgt;
        [XmlElement("Cdtr")]
        public Creditor Cdtr = new Creditor();
        [XmlElement("CdtrAcct")]
        public CreditorAccount CdtrAcct = new CreditorAccount();
        [XmlElement("RmtInf")]
        public RemittanceInformation RmtInf = new RemittanceInformation();

        public CreditTransferTransactionInformation2016()
        {
        }
    }

    /// <summary>
    /// The same as CustomerCreditTransferInitiation, but typed for the 2016 payment block;
    /// getPmtInstrInfo likewise uses only entry 0.
    /// </summary>
    public class CustomerCreditTransferInitiation2016
    {
        public GroupHeader GrpHdr = new GroupHeader();
        [XmlElement("PmtInf", Type = typeof(PaymentInstructionInformationUeberweisung2016))]
        public ArrayList PmtInf = new ArrayList();

        public CustomerCreditTransferInitiation2016()
        {

        }

        public void AddPmntInstructionInfo()
        {
            PaymentInstructionInformationUeberweisung2016 pmInf = new PaymentInstructionInformationUeberweisung2016();
            PmtInf.Add(pmInf);
        }

        public PaymentInstructionInformationUeberweisung2016 getPmtInstrInfo()
        {
            return (PaymentInstructionInformationUeberweisung2016)PmtInf[0];
        }
    }

    /// <summary>
    /// Payment block for pain.001.001.03. It differs from PaymentInstructionInformationUeberweisung
    /// only in the debtor agent type.
    /// </summary>
    public class PaymentInstructionInformationUeberweisung2016
    {
        [XmlElement("PmtInfId")]
        public RestrictedIdentificationSEPA1 PaymentInformationIdentification = new RestrictedIdentificationSEPA1();
        [XmlElement("PmtMtd")]
        public string PaymentMethod = "TRF";
        [XmlElement("BtchBookg")]
        public string BatchBooking = "true";
        [XmlElement("NbOfTxs")]
        public Max15NumericText NumberOfTransactions = new Max15NumericText();
        [XmlElement("CtrlSum")]
        public DecimalNumber2 ControlSum = new DecimalNumber2();
        [XmlElement("PmtTpInf")]
        public PaymentTypeInformation PmtTpInf = new PaymentTypeInformation();
        [XmlElement("ReqdExctnDt")]
        public ISODate RequestedExecutionDate = new ISODate();
        [XmlElement("Dbtr")]
        public Debtor Dbtr = new Debtor();
        [XmlElement("DbtrAcct")]
        public DebtorAccount DbtrAcct = new DebtorAccount();
        /// <summary>
        /// A different agent type from the pain.001.002.03 block, which is why the batch reaches
        /// its BIC through getBIC and setBIC instead of a cast.
        /// </summary>
        [XmlElement("DbtrAgt")]
        public BranchAndFinancialInstitutionIdentificationSEPA3 DbtrAgt = new BranchAndFinancialInstitutionIdentificationSEPA3();
        [XmlElement("ChrgBr")]
        public string ChargeBearer = "SLEV";

        [XmlElement("CdtTrfTxInf")]
        public List<CreditTransferTransactionInformation2016> CdtTrfTxInf = new List<CreditTransferTransactionInformation2016>();

        public PaymentInstructionInformationUeberweisung2016()
        {

        }
    }


    /// <summary>
    /// Wrapper for pain.001.003.03 over CreditTransferTransactionInformation3, with the same
    /// property set as the other two wrappers.
    /// </summary>
    public class EinzelUeberweisung3
    {
        public CreditTransferTransactionInformation3 ctti = new CreditTransferTransactionInformation3();

        public EinzelUeberweisung3()
        {

        }

        public double instructedAmount
        {

            get { return (double)this.ctti.Amt.InstdAmt; }
            set { this.ctti.Amt.InstdAmt = (InstructedAmount)value; }
        }

        public string end2EndID
        {
            get { return (string)this.ctti.PmtId.EndToEndIdentification; }
            set { this.ctti.PmtId.EndToEndIdentification = (RestrictedIdentificationSEPA1)value; }
        }
        public string creditorName
        {
            get { return (string)this.ctti.Cdtr.Name; }
            set { this.ctti.Cdtr.Name = (Max70Text)value; }
        }
        public string creditorIBAN
        {
            get { return (string)this.ctti.CdtrAcct.Identification.IBAN; }
            set { this.ctti.CdtrAcct.Identification.IBAN = (IBAN2007Identifier)value; }
        }
        /// <summary>
        /// Reads and writes through CdtrAgt without the null check used in EinzelUeberweisung2016,
        /// so it depends on CreditTransferTransactionInformation3 providing the agent object.
        /// </summary>
        public string creditorBIC
        {
            get { return (string)this.ctti.CdtrAgt.FinInstnId.BIC; }
            set { this.ctti.CdtrAgt.FinInstnId.BIC = (BICIdentifier)value; }
        }
        public string remittanceInfo
        {
            get { return (string)this.ctti.RmtInf; }
            set { this.ctti.RmtInf = (RemittanceInformation)value; }
        }
    }


    /// <summary>
    /// Root for pain.001.003.03, built on the classes ending in 3. It offers setFastTransaction and
    /// getInstructionPriority, but no priority setters.
    /// </summary>
    [XmlRoot("Document", Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.003.03")]
    public class SammelUeberweisung3 : SammelAuftrag
    {
        [XmlAttribute("schemaLocation", DataType = "string", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string schemaLocation = "urn:iso:std:iso:20022:tech:xsd:pain.001.003.03 pain.001.003.03.xsd";
        public CustomerCreditTransferInitiation3 CstmrCdtTrfInitn = new CustomerCreditTransferInitiation3();

        public SammelUeberweisung3()
        {
            CstmrCdtTrfInitn.AddPmntInstructionInfo();
        }

        [XmlIgnore]
        public string messageIdentification
        {
            get
            {
                return (string)CstmrCdtTrfInitn.GrpHdr.MessageIdentification;
            }
            set { CstmrCdtTrfInitn.GrpHdr.MessageIdentification = value; }
        }

        [XmlIgnore]
        public string debitorName
        {
            get { return (string)CstmrCdtTrfInitn.GrpHdr.InitgPty.Name; }
            set
            {
                CstmrCdtTrfInitn.GrpHdr.InitgPty.Name = value;
                CstmrCdtTrfInitn.getPmtInstrInfo().Dbtr.Name = value;
            }
        }


        [XmlIgnore]
        public string debitorIBAN
        {
            get { return (string)CstmrCdtTrfInitn.getPmtInstrInfo().DbtrAcct.Identification.IBAN; }
            set { CstmrCdtTrfInitn.getPmtInstrInfo().DbtrAcct.Identification.IBAN = (IBAN2007Identifier)value; }
        }

        /// <summary>
        /// Like the 2016 batch, this goes through getBIC and setBIC on the payment block's debtor
        /// agent rather than through a cast.
        /// </summary>
        [XmlIgnore]
        public string debitorBIC
        {
            get { return CstmrCdtTrfInitn.getPmtInstrInfo().DbtrAgt.FinInstnId.getBIC(); }
            set { CstmrCdtTrfInitn.getPmtInstrInfo().DbtrAgt.FinInstnId.setBIC(value); }
        }


        [XmlIgnore]
        public int transactionCount
        {
            get { return (int)CstmrCdtTrfInitn.GrpHdr.nTransactions; }
            set
            {
                CstmrCdtTrfInitn.GrpHdr.nTransactions = (Max15NumericText)value;
                CstmrCdtTrfInitn.getPmtInstrInfo().NumberOfTransactions = (Max15NumericText)value;
            }
        }
        [XmlIgnore]
        public double controlSum
        {
            get { return (double)CstmrCdtTrfInitn.GrpHdr.CtrlSum; }
            set
            {
                CstmrCdtTrfInitn.GrpHdr.CtrlSum = (DecimalNumber2)value;
                CstmrCdtTrfInitn.getPmtInstrInfo().ControlSum = (DecimalNumber2)value;
            }
        }

        [XmlIgnore]
        public System.DateTime creationTime
        {
            get { return (System.DateTime)CstmrCdtTrfInitn.GrpHdr.CreationDateTime; }
            set { CstmrCdtTrfInitn.GrpHdr.CreationDateTime = value; }
        }
        public void setCreationTimeNow()
        {
            CstmrCdtTrfInitn.GrpHdr.CreationDateTime = DateTime.Now;
        }
        public void setRequestedExecutionDateNow()
        {
            CstmrCdtTrfInitn.getPmtInstrInfo().RequestedExecutionDate = DateTime.Now;
        }


        [XmlIgnore]
        public System.DateTime requestedExecutionDate
        {
            get { return (System.DateTime)CstmrCdtTrfInitn.getPmtInstrInfo().RequestedExecutionDate; }
            set { CstmrCdtTrfInitn.getPmtInstrInfo().RequestedExecutionDate = value; }
        }

        [XmlIgnore]
        public string batchBooking
        {
            get { return CstmrCdtTrfInitn.getPmtInstrInfo().BatchBooking; }
            set { CstmrCdtTrfInitn.getPmtInstrInfo().BatchBooking = value; }
        }

        [XmlIgnore]
        public string paymentInformationIdentification
        {
            get { return (string)CstmrCdtTrfInitn.getPmtInstrInfo().PaymentInformationIdentification; }
            set { CstmrCdtTrfInitn.getPmtInstrInfo().PaymentInformationIdentification = value; }
        }

        public void addEinzelUeberweisung(EinzelUeberweisung3 eue)
        {
            this.CstmrCdtTrfInitn.getPmtInstrInfo().CdtTrfTxInf.Add(eue.ctti);
        }

        public CreditTransferTransactionInformation3 getEinzelUeberweisung(int index)
        {
            return this.CstmrCdtTrfInitn.getPmtInstrInfo().CdtTrfTxInf[index];
        }

        public int getEinzelUeberweisungCount()
        {
            return this.CstmrCdtTrfInitn.getPmtInstrInfo().CdtTrfTxInf.Count;
        }

        public string getTransactionType()
        {
            return this.CstmrCdtTrfInitn.getPmtInstrInfo().PmtTpInf.SvcLvl.Cd;
        }

        public string getInstructionPriority()
        {
            return this.CstmrCdtTrfInitn.getPmtInstrInfo().PmtTpInf.InstructionPriority;
        }

        /// <summary>
        /// Switches the service level through SvcLvl.setUrgentCredit. getTransactionType reads the
        /// resulting code, and nothing here restores the earlier one.
        /// </summary>
        public void setFastTransaction()
        {
            this.CstmrCdtTrfInitn.getPmtInstrInfo().PmtTpInf.SvcLvl.setUrgentCredit();
        }

        public override String getCreationTime()
        {
            return "" + this.creationTime;
        }

        public override String getInitiationDate()
        {
            return "" + this.requestedExecutionDate.ToShortDateString();
        }

        public override String getInitiatorName()
        {
            return this.debitorName;
        }

        public override String getInitiatorBIC()
        {
            return this.debitorBIC;
        }

        public override String getInitiatorIBAN()
        {
            return this.debitorIBAN;
        }

        public override String getControlSum()
        {
            return "" + this.controlSum;
        }

        public override String getTransactionCount()
        {
            return "" + this.transactionCount;
        }

        public override String getTypeName()
        {
            // Label for this variant; like the other getTypeName overrides, it plays no part in
            // serialization.
            return "Überweisung (2.7)";
        }
    }

    /// <summary>
    /// Wraps the group header and the PmtInf list for pain.001.003.03. The fixed element Type lets
    /// XmlSerializer write the ArrayList entries as payment blocks of the 3 variant.
    /// </summary>
    public class CustomerCreditTransferInitiation3
    {
        public GroupHeader GrpHdr = new GroupHeader();
        [XmlElement("PmtInf", Type = typeof(PaymentInstructionInformationUeberweisung3))]
        public ArrayList PmtInf = new ArrayList();

        public CustomerCreditTransferInitiation3()
        {

        }

        /// <summary>
        /// Appends a payment block. SammelUeberweisung3 calls this once in its constructor, and
        /// only the first block is used by the batch accessors.
        /// </summary>
        public void AddPmntInstructionInfo()
        {
            PaymentInstructionInformationUeberweisung3 pmInf = new PaymentInstructionInformationUeberweisung3();
            PmtInf.Add(pmInf);
        }

        /// <summary>
        /// The same entry-0 rule as the other variants. It throws ArgumentOutOfRangeException if
        /// the list is empty and InvalidCastException if its first item is of another type.
        /// </summary>
        public PaymentInstructionInformationUeberweisung3 getPmtInstrInfo()
        {
            return (PaymentInstructionInformationUeberweisung3)PmtInf[0];
        }
    }


}
