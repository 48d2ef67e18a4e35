using System.Xml;
using System.Xml.Serialization;

namespace SEPAmacher
{
  /// <summary>
  /// Die Nachbildung des SEPA Komplexdatentyps Creditor
  /// </summary>
  public class Creditor
  {
    [XmlElement("Nm")]
    public Max70Text Name = new Max70Text();
  }


  /// <summary>
  /// Die Nachbildung von SEPA Komplexdatentyp AccountIdentificationSEPA
  /// </summary>
  public class AccountIdentificationSEPA
  {
    [XmlElement("IBAN")]
    public IBAN2007Identifier IBAN = new IBAN2007Identifier();
  }


  /// <summary>
  /// Die Nachbildung des SEPA Komplexdatentyp OthrIdentification
  /// </summary>
  public class OthrIdentification
  {
    [XmlElement("Id")]
    public string Identification = "NOTPROVIDED";
  }


  /// <summary>
  /// Die Nachbildung von SEPA Komplexdatentyp CreditorAccount
  /// </summary>
  public class CreditorAccount
  {
    [XmlElement("Id")]
    public AccountIdentificationSEPA Identification = new AccountIdentificationSEPA();
  }


  /// <summary>
  /// Die Nachbildung des SEPA Komplexdatentyps DebtorAccountId
  /// </summary>
  public class DebtorAccountId
  {
    [XmlElement("IBAN")]
    public IBAN2007Identifier IBAN = new IBAN2007Identifier();
  }


  /// <summary>
  /// Die Nachbildung des SEPA Komplexdatentyps Debtor
  /// </summary>
  public class Debtor
  {
    [XmlElement("Nm")]
    public Max70Text Name = new Max70Text();
  }


  /// <summary>
  /// Die Nachbildung von SEPA Komplexdatentyps DebtorAccount
  /// </summary>
  public class DebtorAccount
  {
    [XmlElement("Id")]
    public DebtorAccountId Identification = new DebtorAccountId();
  }


  /// <summary>
  /// Die Nachbildung von SEPA Komplexdatentypen FinancialInstitutionIdentification3
  /// Dieser Teil der BIC übermittelung ist bei Rahmen und Sammellastschrifte unterschiedlich definiert.
  /// In Rahmenlastschriften darf die BIC wahlweise über BIC oder Othr übermittelt werden.
  /// In Einzellastschriften muss die BIC über das "BIC" Tag übermittelt werden.
  /// </summary>
  public class FinancialInstitutionIdentification3
  {
    [XmlElement("BIC")]
    public BICIdentifier BIC = new BICIdentifier();
    [XmlElement("Othr")]
    public OthrIdentification Othr;

    /// <summary>
    /// An empty BIC switches to the Othr element and removes the BIC element, so exactly one of the
    /// two is set afterwards.
    /// </summary>
    public void setBIC(string bic)
    {
      if (bic.Length == 0)
      {
        Othr = new OthrIdentification();
        BIC = null;
      }
      else
      {
        BIC = new BICIdentifier(bic);
        Othr = null;
      }
    }

    /// <summary>
    /// Returns an empty string whenever the Othr variant is in use.
    /// </summary>
    public string getBIC()
    {
      if (BIC != null)
      {
        return BIC.value;
      }
      else
      {
        return "";
      }
    }
  }

  /// <summary>
  /// Die Nachbildung von SEPA Komplexdatentypen FinancialInstitutionIdentification1
  /// Dieser Teil der BIC übermittelung ist bei Rahmen und Sammellastschrifte unterschiedlich definiert.
  /// In Rahmenlastschriften darf die BIC wahlweise über BIC oder Othr übermittelt werden.
  /// In Einzellastschriften muss die BIC über das "BIC" Tag übermittelt werden.
  /// </summary>
  public class FinancialInstitutionIdentification1
  {
    [XmlElement("BIC")]
    public BICIdentifier BIC = new BICIdentifier();
  }
}
