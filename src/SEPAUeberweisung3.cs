/*
 * These classes are XmlSerializer mappings for one SEPA credit transfer payment block.
 * PaymentInstructionInformationUeberweisung3 carries the batch-level data, and each
 * CreditTransferTransactionInformation3 in its list becomes one transaction. Every field starts
 * out initialized, so a fresh instance serializes every element instead of dropping null ones.
 */
namespace SEPAmacher
{
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using System.Windows.Forms;

public partial class CreditTransferTransactionInformation3 {
    
    /// <summary>
    /// Fields are written in declaration order, so reordering them changes the element order of the
    /// output.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("PmtId")]
    public PaymentIdentification PmtId = new PaymentIdentification();

    [System.Xml.Serialization.XmlElementAttribute("Amt")]
    public Amount Amt = new Amount();

    [System.Xml.Serialization.XmlElementAttribute("CdtrAgt")]
    public BranchAndFinancialInstitutionIdentificationSEPA1 CdtrAgt = new BranchAndFinancialInstitutionIdentificationSEPA1();

    [System.Xml.Serialization.XmlElementAttribute("Cdtr")]
    public Creditor Cdtr = new Creditor();

    [System.Xml.Serialization.XmlElementAttribute("CdtrAcct")]
    public CreditorAccount CdtrAcct = new CreditorAccount();

    [System.Xml.Serialization.XmlElementAttribute("RmtInf")]
    public RemittanceInformation RmtInf = new RemittanceInformation();
}

public partial class PaymentInstructionInformationUeberweisung3 {
    
    /// <summary>
    /// The C# name differs from the XML tag, and only the attribute's PmtInfId reaches the file.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("PmtInfId")]
    public RestrictedIdentificationSEPA1 PaymentInformationIdentification = new RestrictedIdentificationSEPA1();

    [System.Xml.Serialization.XmlElementAttribute("PmtMtd")]
    public string PaymentMethod = "TRF";

    /// <summary>
    /// This is a string, not a bool, so the literal text "true" is written as is.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("BtchBookg")]
    public string BatchBooking = "true";

    /// <summary>
    /// Nothing here derives NbOfTxs or CtrlSum from CdtTrfTxInf. Whoever fills the list must set
    /// both to match it, for example 3 transactions of 10.00 each give 3 and 30.00.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("NbOfTxs")]
    public Max15NumericText NumberOfTransactions = new Max15NumericText();

    [System.Xml.Serialization.XmlElementAttribute("CtrlSum")]
    public DecimalNumber2 ControlSum = new DecimalNumber2();

    [System.Xml.Serialization.XmlElementAttribute("PmtTpInf")]
    public PaymentTypeInformation PmtTpInf = new PaymentTypeInformation();

    [System.Xml.Serialization.XmlElementAttribute("ReqdExctnDt")]
    public ISODate RequestedExecutionDate = new ISODate();

    [System.Xml.Serialization.XmlElementAttribute("Dbtr")]
    public Debtor Dbtr = new Debtor();

    [System.Xml.Serialization.XmlElementAttribute("DbtrAcct")]
    public DebtorAccount DbtrAcct = new DebtorAccount();

    [System.Xml.Serialization.XmlElementAttribute("DbtrAgt")]
    public BranchAndFinancialInstitutionIdentificationSEPA3 DbtrAgt = new BranchAndFinancialInstitutionIdentificationSEPA3();

    /// <summary>
    /// SLEV is the fixed charge-bearer code written for every batch unless a caller overwrites it.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("ChrgBr")]
    public string ChargeBearer = "SLEV";

    /// <summary>
    /// Because XmlElement sits on a List, each item is written as its own CdtTrfTxInf element with
    /// no wrapping element. An empty list writes none.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("CdtTrfTxInf")]
    public System.Collections.Generic.List<CreditTransferTransactionInformation3> CdtTrfTxInf = new System.Collections.Generic.List<CreditTransferTransactionInformation3>();
}
}
