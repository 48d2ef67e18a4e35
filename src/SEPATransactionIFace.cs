using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace SEPAmacher
{
  /// <summary>
  /// Die Nachbildung des SEPA Komplexdatentyps PaymentIdentification
  /// </summary>
  public class PaymentIdentification
  {
    public PaymentIdentification()
    {
      // NOTPROVIDED is the default end-to-end reference when the caller gives none.
      EndToEndIdentification = "NOTPROVIDED";
    }

    [XmlElement("EndToEndId")]
    public RestrictedIdentificationSEPA1 EndToEndIdentification
    {
      get;
      set;
    }
  }


  /// <summary>
  /// Die Nachbildung des SEPA Datentyps InstructedAmount
  /// </summary>
  public class InstructedAmount
  {
    [XmlText(typeof(string))]
    public string value = "";
    [XmlAttribute("Ccy")]
    public string Currency = "EUR";

    public InstructedAmount() { }
    public InstructedAmount(double val)
    {
      // Always two decimal places; 12.5 becomes "12.50".
      value = SEPAStringConverter.Double2String(val, @"##########0.00");
    }

    public static implicit operator InstructedAmount(double val)
    {
      return new InstructedAmount(val);
    }

    public static implicit operator double(InstructedAmount v)
    {
      // Parsed with the dot that Double2String writes, whatever the current culture.
      return double.Parse(v.value, CultureInfo.InvariantCulture);
    }
  }

  /// <summary>
  /// Die Nachbildung des SEPA Komplexdatentyps Amount
  /// </summary>
  public class Amount
  {
    [XmlElement("InstdAmt")]
    public InstructedAmount InstdAmt = new InstructedAmount();
  }


  /// <summary>
  /// Die Nachbildung des SEPA Komplexdatentyps RemittanceInformation
  /// </summary>
  public class RemittanceInformation
  {
    [XmlElement("Ustrd")]
    public Max140Text Unstructured;

    public RemittanceInformation() { }
    public RemittanceInformation(string val)
    {
      Unstructured = val;
    }

    public static implicit operator RemittanceInformation(string val)
    {
      return new RemittanceInformation(val);
    }

    public static implicit operator string(RemittanceInformation v)
    {
      return v.Unstructured;
    }
  }

  /// <summary>
  /// Die Nachbildung des SEPA Datentyps CreditorID
  /// </summary>
  public class CreditorID : SEPABaseType
  {
    public CreditorID() { }

    public CreditorID(string str)
      : base(str) { }

    public static implicit operator CreditorID(string str)
    {
      return new CreditorID(str);
    }


    public override bool isValid()
    {
      string v = value.ToUpper();
      // The pattern is tested on the original value while the checksum uses the uppercased copy,
      // so lowercase letters pass the pattern and are then checked as uppercase.
      if (!Regex.IsMatch(value, @"^[a-zA-Z]{2,2}[0-9]{2,2}([A-Za-z0-9]|[+\?/\-:\.,'\\]){3,3}([A-Za-z0-9]|[+\?/\-:\.,'\\]){1,28}$"))
        return false;   // das Grundmuster ist falsch

      string ccode = v.Substring(0, 2);

      string s = "";

      // Characters 5 to 7 are the business code and are left out of the checksum; the rest is then
      // checked with mod 97 like an IBAN.
      for (int i = 7; i < v.Length; i++)
      {
        if (v[i] >= '0' && v[i] <= '9')
          s += v[i].ToString();
        else if (v[i] >= 'A' && v[i] <= 'Z')
          s += (v[i] - 'A' + 10).ToString();
      }
      s += (ccode[0] - 'A' + 10).ToString();
      s += (ccode[1] - 'A' + 10).ToString();
      s += "00";

      // Reduced digit by digit, so a long identifier does not exceed the range of decimal.
      decimal d = 0;
      foreach (char c in s)
        d = (d * 10 + (c - '0')) % 97;
      d = 98 - d % 97;
      int realsum;
      if (!int.TryParse(v.Substring(2, 2), out realsum))
        return false;

      return (d == realsum);
    }
  }
}
