using System.Xml;
using System.Xml.Serialization;

namespace SEPAmacher
{
  /// <summary>
  /// Die Nachbildung des SEPA Komplexdatentyps InitiatingParty
  /// </summary>
  public class InitiatingParty
  {
    [XmlElement("Nm")]
    public Max70Text Name { get; set; }

    public InitiatingParty()
    {
      Name = new Max70Text();
    }
  }


  /// <summary>
  /// Die nachbildung des SEPA Komplexdatentyps GroupHeader
  /// </summary>
  public class GroupHeader
  {
    [XmlElement("MsgId")]
    public RestrictedIdentificationSEPA1 MessageIdentification = new RestrictedIdentificationSEPA1();
    
    [XmlElement("CreDtTm")]
    public ISODateTime CreationDateTime = new ISODateTime();

    /// <summary>
    /// Count and control sum start at zero and are set after the debits have been collected.
    /// </summary>
    [XmlElement("NbOfTxs")]
    public Max15NumericText nTransactions = new Max15NumericText(0);

    [XmlElement("CtrlSum")]
    public DecimalNumber2 CtrlSum = new DecimalNumber2(0.0);

    [XmlElement("InitgPty")]
    public InitiatingParty InitgPty = new InitiatingParty();
  }

  /// <summary>
  /// Das ist der Nachbau vom SEPA Komplexdatentyp CdValue
  /// </summary>
  public class CdValue
  {
    public string Cd;

    public CdValue()
    { }

    public CdValue(string val)
    {
      Cd = val;
    }

    public static implicit operator CdValue(string val)
    {
      return new CdValue(val);
    }
  }


  /// <summary>
  /// Das ist die Nachbildung des SEPA Datentyps LocalInstrument
  /// </summary>
  public class LocalInstrument : CdValue
  {

    public LocalInstrument()
    {
      setBasicDebit();
    }


    /// <summary>
    /// Mit Fast Debit (Expressverfahren) bezeichnet man ein optionales Aushandlungsverfahren für den EPC-Lastschriftensatz. Es ist schneller als der normale CORE-Lastschriftensatz und erlaubt sowohl Privatkunden als auch Geschäftskunden, den 
    /// Zahlungsvorgang auf einen kürzeren Tag im Zahlungszyklus festlegen zu lassen (D-3 Geschäftstag + Grace Period).
    /// </summary>
    public void setFastDebit()
    {
      // COR1 selects the faster CORE variant described above.
      Cd = "COR1";
    }


    public void setBusinessDebit()
    {
      // B2B marks the business-to-business debit scheme.
      Cd = "B2B";
    }
    public void setBasicDebit()
    {
      // CORE is the default, set by the constructor.
      Cd = "CORE";
    }
  }

  /// <summary>
  /// Das ist die Nachbildung des SEPA Datentyps ServiceLevel
  /// </summary>
  public class ServiceLevel : CdValue
  {
    public ServiceLevel(string val) : base(val) {}
    public ServiceLevel() { setDefault(); }
    public void setDefault()
    {
      // SEPA is the default service level, set by the parameterless constructor.
      Cd = "SEPA";
    }

    public void setUrgentCredit()
    {
      Cd = "URGP";
    }

    public static implicit operator ServiceLevel(string val)
    {
      return new ServiceLevel(val);
    }
  }


  /// <summary>
  /// Die Nachbildung des ISO Datentyp CategoryPurpose
  /// </summary>
  public class CategoryPurpose : CdValue
  {

  }


  /// <summary>
  /// Das ist die Nachbildung des SEPA Komplexdatentyp PaymentTypeInformation
  /// </summary>
  public class PaymentTypeInformation
  {
    /// <summary>
    /// Defaults to normal priority; the setters below switch between HIGH and NORM.
    /// </summary>
    [XmlElement("InstrPrty")]
    public string InstructionPriority = "NORM";
    [XmlElement("SvcLvl")]
    public ServiceLevel SvcLvl = new ServiceLevel();
    [XmlElement("LclInstrm")]
    public LocalInstrument LclInstrm;
    [XmlElement("CtgyPurp")]
    public CategoryPurpose CtgyPurp;

    public void setHighInstructionPriority()
    {
      InstructionPriority = "HIGH";
    }
    public void setNormalInstructionPriority()
    {
      InstructionPriority = "NORM";
    }
  }
}
