/*
 * Provides the string-backed base for SEPA field types and three numeric subclasses. The text is
 * serialized as element content. Derived types override defaultValue(), maxLength() and isValid()
 * to set their start value, length limit and pattern, while makeValid() replaces disallowed
 * characters and truncates. The numeric types format doubles through SEPAStringConverter with '.'
 * as decimal separator and parse them back the same way.
 */
using System;
using System.Text;
using System.Globalization;
using System.Xml.Serialization;
using System.Text.RegularExpressions;


namespace SEPAmacher
{
    //
    // Basistyp in allen zeichenkettenorientierten SEPA Datentypen.
    //
    // Verhaelt sich wie eine normale Zeichenkette. Ist aber um diverse
    // Funktionen erweitert, welche direkt an der Zeichenkette angreifen.
    //
    public class SEPABaseType 
    {
        [XmlIgnore]    
        string _value;

        /// <summary>
        /// XmlText writes the value as the element's text rather than as a child element.
        /// </summary>
        [XmlText(typeof(string))]
        public string value 
        {
            set  
            {
                _value = value;
            }
            get 
            {
                return _value;
            } 
        }

        // Legt einen Standardwert fest
        public virtual string defaultValue() { return ""; }


        // Überprüft, ob der Inhalt gültig ist.
        public virtual bool isValid()
        { 
            // Allows letters, digits and the listed umlauts and punctuation, from 1 to maxLength()
            // characters. A negative maxLength() produces "{1,}", meaning no upper bound. An empty
            // string never matches.
            return Regex.IsMatch(value, "^([A-Za-z0-9]|[üöäÜÖÄéèçÇß&\\*$%:\\?,\\-\\s\\(+\\.\\)/']){1,"+(maxLength() >= 0 ? maxLength().ToString() : "")+"}$"); 
        }


        // Überprüft und korigiert den Typ wenn möglich
        public string makeValid(string fileType)
        {
            // Replacement runs before truncation because "ü"→"ue" lengthens the text: with
            // maxLength 5, "Müller" becomes "Mueller" and then "Muell". Characters not listed,
            // such as "@", are left unchanged, so the result can still fail isValid().
            StringBuilder str = new StringBuilder(this.value);

            this.value = str.Replace("ü","ue")
                                .Replace("Ü","UE")
                                .Replace("ö","oe")
                                .Replace("Ö","OE")
                                .Replace("ä","ae")
                                .Replace("Ä","AE")
                                .Replace("ß","ss")
                                .Replace("&","+")
                                .Replace("*", ".")
                                .Replace("$", ".")
                                .Replace("%", ".")
                                .Replace("é", "e")
                                .Replace("è", "e")
                                .Replace("ç", "c")
                                .Replace("Ç", "C")
                                .ToString();


            if (this.maxLength() >= 0 && this.value.Length > this.maxLength()  )
            {
                this.value = this.value.Substring(0, this.maxLength());
            }


            return value;
            
        }

        // Maximale Laenge des Wertes des aktuellen Typen
        public virtual int maxLength() 
        {
            // -1 means unlimited for both isValid() and makeValid().
            return -1;
        }

        public SEPABaseType()
        {
            // defaultValue() is virtual, so a derived override runs here before the derived
            // constructor body, giving for example "0.00" for amounts.
            this.value = this.defaultValue();
        }

        public SEPABaseType(string val)
        {
            // Trims surrounding whitespace; a null argument throws NullReferenceException.
            value = val.Trim();
        }

        public static implicit operator string(SEPABaseType v)
        {
            return v.value;
        }

        public override string ToString()
        {
            return value;
        }

        public static implicit operator SEPABaseType(string val)
        {
            // Creates a plain base instance with no length limit.
            return new SEPABaseType(val);
        }
    }




    // Typ beschreibt einen betrag in der Form 0.00
    public class ActiveOrHistoricCurrencyAndAmountSEPA : SEPABaseType
    {
        public override string defaultValue() { return "0.00"; }

        public override bool isValid()
        {
            // Requires 1-11 integer digits, a dot and up to two decimals, so "5" without a dot and
            // negative amounts fail.
            Regex r = new Regex("^[0-9]{1,11}\\.[0-9]{0,2}$");
            return r.IsMatch(this.value);
        }

        public ActiveOrHistoricCurrencyAndAmountSEPA()
            : base()
        {
        }

        public ActiveOrHistoricCurrencyAndAmountSEPA(double val)
            : base()
        {
            // Always writes two decimals, so 12.5 becomes "12.50" and 3.456 is rounded to "3.46".
            this.value = SEPAStringConverter.Double2String(val, "##########0.00");
        }


        public static implicit operator ActiveOrHistoricCurrencyAndAmountSEPA(double val)
        {
            return new ActiveOrHistoricCurrencyAndAmountSEPA(val);
        }

    }



    // Typ beschreibt einen betrag in der Form 0.00..., exakte anzahl von Nachkommastellen nicht vorgeschrieben
    public class DecimalNumber : SEPABaseType
    {
        public override string defaultValue() { return ""; }

        public override bool isValid()
        {
            // Allows up to 18 integer digits and up to 17 decimals.
            Regex r = new Regex("^[0-9]{1,18}\\.[0-9]{0,17}$");
            return r.IsMatch(this.value);
        }

        public DecimalNumber()
            : base()
        {
            this.value = defaultValue();
        }

        public DecimalNumber(double val)
            : base()
        {
            // Writes at least two and up to 17 decimals, so 1 becomes "1.00" and 1.2345 stays
            // "1.2345".
            this.value = SEPAStringConverter.Double2String(val, "#################0.00###############");
        }


        public static implicit operator DecimalNumber(double val)
        {
            return new DecimalNumber(val);
        }

        public static implicit operator double(DecimalNumber v)
        {
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            // The default "" cannot be parsed, so converting an unset instance throws
            // FormatException.
            return Double.Parse(v.value, nfi);
        }

    }


    // Typ beschreibt einen betrag in der Form 0.00
    public class DecimalNumber2 : SEPABaseType
    {
        public override string defaultValue() { return ""; }

        public override bool isValid()
        {
            // Same as DecimalNumber but limited to two decimals.
            Regex r = new Regex("^[0-9]{1,18}\\.[0-9]{0,2}$");
            return r.IsMatch(this.value);
        }

        public DecimalNumber2()
            : base()
        {
            this.value = defaultValue();
        }

        public DecimalNumber2(double val)
            : base()
        {
            // Always writes two decimals.
            this.value = SEPAStringConverter.Double2String(val, "#################0.00");
        }


        public static implicit operator string(DecimalNumber2 v)
        {
            return v.value;
        }

        public static implicit operator DecimalNumber2(double val)
        {
            return new DecimalNumber2(val);
        }

        public static implicit operator double(DecimalNumber2 v)
        {
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            return Double.Parse(v.value, nfi);
        }

    }


}
