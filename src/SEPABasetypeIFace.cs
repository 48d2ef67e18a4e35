using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace SEPAmacher
{
  /// <summary>
  /// Die Nachbildung des SEPA Komplexdatentyps IBAN2007Identifier
  /// </summary>
  public class IBAN2007Identifier : SEPABaseType
  {

    public IBAN2007Identifier() { }
    public IBAN2007Identifier(string str)
    {
      value = str;
    }

    public static string Validate(string iban)
    {
      // Only strips all whitespace; no format or checksum check happens here.
      return Regex.Replace(iban, @"\s", string.Empty);
    }



    /// <summary>
    /// Die statische Funktion zurück zu geben eine IBAN mit Leerstellen nach je vier Zeichen.
    /// </summary>
    public static string DisplayFriendlyIBAN(string iban)
    {
      int blockSize = 4;

      // Each step inserts one space after the next block of four, counting the spaces already
      // added (4, 9, 14, 19, 24), so at most five spaces are inserted. Example:
      // DE89370400440532013000 becomes DE89 3704 0044 0532 0130 00.
      if (iban.Length > blockSize)
        iban = iban.Substring(0, blockSize) + " " + iban.Substring(blockSize, iban.Length - blockSize);

      if (iban.Length > blockSize * 2 + 1)
        iban = iban.Substring(0, blockSize * 2 + 1) + " " + iban.Substring(blockSize * 2 + 1, iban.Length - (blockSize * 2 + 1));

      if (iban.Length > blockSize * 3 + 2)
        iban = iban.Substring(0, blockSize * 3 + 2) + " " + iban.Substring(blockSize * 3 + 2, iban.Length - (blockSize * 3 + 2));

      if (iban.Length > blockSize * 4 + 3)
        iban = iban.Substring(0, blockSize * 4 + 3) + " " + iban.Substring(blockSize * 4 + 3, iban.Length - (blockSize * 4 + 3));

      if (iban.Length > blockSize * 5 + 4)
        iban = iban.Substring(0, blockSize * 5 + 4) + " " + iban.Substring(blockSize * 5 + 4, iban.Length - (blockSize * 5 + 4));

      return iban;
    }

    /// <summary>
    /// Die Instanz-Methode zum Extrahieren der Bankleitzahl.
    /// Das ist die normale deutsche Bankleitzahl, kann aber im Ausland auch etwas anderes sein.
    /// </summary>
    public string getBLZ()
    {
      return GetBLZ(value);
    }



    /// <summary>
    /// Die statische Methode zum Extrahieren der Bankleitzahl.
    /// Das ist die normale deutsche Bankleitzahl, kann aber im Ausland auch etwas anderes sein.
    /// Bei nicht-wohlgeformten IBAN wird ein Leerstring zurück gegeben.
    /// </summary>
    public static string GetBLZ(string iban)
    {
      // Whitespace must go first, otherwise the pattern and checksum check would fail on
      // display-formatted input.
      iban = Regex.Replace(iban, @"\s", string.Empty);

      if (!IsWellFormed(iban))
        return string.Empty;

      if (iban.Length < 8)
        return string.Empty;

      // Takes the eight characters after country code and check digits, the German bank code
      // position; for other countries this is just whatever sits there.
      return iban.Substring(4, 8);
    }



    /// <summary>
    /// Die statische Methode zum Extrahieren der Kontonummer.
    /// </summary>
    public static string GetKTO(string iban)
    {
      iban = Regex.Replace(iban, @"\s", string.Empty);
      if (!IsWellFormed(iban))
        return string.Empty;

      if (iban.Length < 22)
        return string.Empty;

      // Assumes the German layout with a ten-digit account number at position 12.
      return iban.Substring(12, 10);
    }



    /// <summary>
    /// Die statische Methode zum Extrahieren des Ländercodes der IBAN
    /// </summary>
    public static string getLaenderCode(string iban)
    {
      if (iban.Length < 2)
        return "";

      return iban.Substring(0, 2);
    }



    /// <summary>
    /// Die statische Methode zum Prüfen, ob die IBAN aus Deutschland ist.
    /// </summary>
    public static bool isGerman(string iban)
    {
      return (getLaenderCode(iban) == "DE");
    }


    /// <summary>
    /// Die statische Methode zum prüfen, ob eine IBAN wohlgeformt ist.
    /// </summary>
    public static bool IsWellFormed(string iban)
    {
      // Fewer than four characters cannot hold country code plus check digits.
      if (iban.Length < 4)
        return false;
      string ccode = iban.Substring(0, 2);

      if (!CountryInfo.IsValidCC(ccode))
        return false;      //Der Ländercode ist nicht in unserer Tabelle

      // Das Muster der IBAN muss stimmen

      string ibanPattern = CountryInfo.InfoByCC(ccode).ibanPattern;
      if (!Regex.IsMatch(iban, ibanPattern))
        return false;

      string s = "";

      // Mod-97 check: the BBAN is moved in front, letters become 10..35 (A=10), then the country
      // code as numbers and 00 in place of the check digits.
      for (int i = 4; i < iban.Length; i++)
      {
        if (iban[i] >= '0' && iban[i] <= '9')
          s += iban[i].ToString();
        else if (iban[i] >= 'A' && iban[i] <= 'Z')
          s += (iban[i] - 'A' + 10).ToString();
      }
      s += (ccode[0] - 'A' + 10).ToString();
      s += (ccode[1] - 'A' + 10).ToString();
      s += "00";


      // The digit string can exceed decimal precision, so it is reduced piecewise: the running
      // remainder is prefixed to the next chunk, keeping each parsed number at nine digits or
      // fewer.
      int j = 0;

      string rest = "";
      decimal m = 0;
      while (j < s.Length)
      {
        int cl = 9 - rest.Length;
        if (cl > s.Length - j) cl = s.Length - j;
        m = decimal.Parse(rest + s.Substring(j, cl)) % 97;
        rest = m.ToString();
        j += cl;
      }

      // The expected check digits are 98 minus the remainder; they must equal digits 3 and 4 of
      // the IBAN.
      decimal checksum = 98 - m;
      int realsum;
      if (!int.TryParse(iban.Substring(2, 2), out realsum))
        return false;
      return (checksum == realsum);
    }

    public static implicit operator IBAN2007Identifier(string str)
    {
      return new IBAN2007Identifier(str);
    }


    public override bool isValid()
    {
      return IBAN2007Identifier.IsWellFormed(value);
    }


    public override string defaultValue()
    {
      return "";
    }


    public string BLZ
    {
      get
      {
        if (!isValid())
          return "";

        // Same German bank code position as GetBLZ, but without stripping whitespace first.
        return value.Substring(4, 8);
      }
    }
  }


  /// <summary>
  /// Die Nachbildung des SEPA Komplexdatentyps Max1025Text
  /// </summary>
  public class Max1025Text : SEPABaseType
  {
    public Max1025Text() { }
    public Max1025Text(string val)
    {
      value = val;
    }


    public static implicit operator Max1025Text(string str)
    {
      return new Max1025Text(str);
    }


    public override int maxLength()
    {
      return 1025;
    }
  }


  /// <summary>
  /// Die Nachbildung des SEPA Komplexdatentyps Max140Text
  /// </summary>
  public class Max140Text : SEPABaseType
  {

    public Max140Text() { }
    public Max140Text(string val)
    {
      value = val;
    }


    public static implicit operator Max140Text(string str)
    {
      return new Max140Text(str);
    }


    public override int maxLength()
    {
      return 140;
    }
  }


  /// <summary>
  /// Die Nachbildung des SEPA Komplexdatentyps Max70Text
  /// </summary>
  public class Max70Text : SEPABaseType
  {

    public Max70Text() { }
    public Max70Text(string val)
    {
      value = val;
    }


    public static implicit operator Max70Text(string str)
    {
      return new Max70Text(str);
    }


    public override int maxLength()
    {
      return 70;
    }
  }


  /// <summary>
  /// Die Nachbildung des SEPA Komplexdatentyps Max35Text
  /// </summary>
  public class Max35Text : SEPABaseType
  {

    public Max35Text() { }
    public Max35Text(string val)
    {
      value = val;
    }


    public static implicit operator Max35Text(string str)
    {
      return new Max35Text(str);
    }


    public override string defaultValue()
    {
      return "";
    }


    public override int maxLength()
    {
      return 35;
    }
  }


  public class Max15NumericText : SEPABaseType
  {
    public override bool isValid()
    {
      // One to fifteen ASCII digits only; an empty value or a sign is invalid.
      return Regex.IsMatch(value, "^[0-9]{1,15}$");
    }
    public override string defaultValue()
    {
      return "0";
    }
    public Max15NumericText()
    {
      value = defaultValue();
    }
    public Max15NumericText(int val)
    {
      value = val.ToString();
    }
    public Max15NumericText(string val)
    {
      value = val;
    }
    public static implicit operator int(Max15NumericText v)
    {
      // Throws on non-numeric text or on values beyond the int range, even though up to fifteen
      // digits pass isValid.
      return int.Parse(v.value);
    }
    public static implicit operator Max15NumericText(int val)
    {
      return new Max15NumericText(val);
    }
  }




  /// <summary>
  /// Variante 1 des Datentyps RestrictedIdentificationSEPA
  /// </summary>
  public class RestrictedIdentificationSEPA1 : Max35Text
  {

    public override bool isValid()
    {
      // Unlike variant 2, this variant also admits whitespace.
      return Regex.IsMatch(value, "^([A-Za-z0-9]|[+\\?/\\-:\\.,'\\s\\\\]){1,35}$");
    }
    public static implicit operator RestrictedIdentificationSEPA1(string str)
    {
      return new RestrictedIdentificationSEPA1(str);
    }
    public RestrictedIdentificationSEPA1() { }
    public RestrictedIdentificationSEPA1(string val)
    {
      value = val;
    }
  }


  /// <summary>
  /// Variante 2 des Datentyps RestrictedIdentificationSEPA
  /// </summary>
  public class RestrictedIdentificationSEPA2 : Max35Text
  {
    public RestrictedIdentificationSEPA2(string val) : base(val) { }
    public static implicit operator RestrictedIdentificationSEPA2(string val)
    {
      return new RestrictedIdentificationSEPA2(val);
    }

    public RestrictedIdentificationSEPA2(int val)
      : base(val.ToString())
    { }
    public static implicit operator RestrictedIdentificationSEPA2(int val)
    {
      return new RestrictedIdentificationSEPA2(val);
    }

    public override bool isValid()
    {
      return Regex.IsMatch(value, @"^[A-Za-z0-9+\?/\-:\.,'\\]{1,35}$");
    }

    public RestrictedIdentificationSEPA2()
    { }
  }



  /// <summary>
  /// Variante 1 des Datentyps RestrictedPersonIdentifierSEPA
  /// </summary>
  public class RestrictedPersonIdentifierSEPA : Max35Text
  {
    public RestrictedPersonIdentifierSEPA() { }
    public RestrictedPersonIdentifierSEPA(string val) : base(val) { }
    public static implicit operator RestrictedPersonIdentifierSEPA(string val)
    {
      return new RestrictedPersonIdentifierSEPA(val);
    }

    public override bool isValid()
    {
      // Two letters, two check digits, three business code characters, then one to 28 identifier
      // characters: 6 to 35 in total.
      return Regex.IsMatch(value, @"^[a-zA-Z]{2,2}[0-9]{2,2}([A-Za-z0-9]|[+\?/\-:\.,'\\]){3,3}([A-Za-z0-9]|[+\?/\-:\.,'\\]){1,28}$");
    }
  }
}
