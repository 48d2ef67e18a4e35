/*
 * Wraps BIC strings. AnyBICIdentifier holds no data. BICIdentifier stores its text through
 * SEPABaseType and adds static helpers that strip whitespace and read the country code, plus an
 * instance check on length, character pattern and country code.
 */
using System;
using System.Text.RegularExpressions;


namespace SEPAmacher
{
    //
    // Beschreibt einen beliebigen BIC code.
    //
    //
    public class AnyBICIdentifier
    {

        public AnyBICIdentifier()
        {
        }

    }


    //
    // Beschreibt einen deutschen BIC code.
    //
    //
    public class BICIdentifier : SEPABaseType
    {
        public BICIdentifier()
        {
        }

        public BICIdentifier(string str) : base()
        {
            this.value = str;
        }

        public static string Validate(string bic)
        {
            // Only removes whitespace; it does not check anything, so "AAAA BB CC" becomes
            // "AAAABBCC".
            string rets = Regex.Replace(bic, @"\s", string.Empty);
            return rets;
        }


        public static implicit operator BICIdentifier(string str)
        {
            return new BICIdentifier(str);
        }

        //
        // Ermittelt ob der BIC-Code zu einer finanziellen Institution in Deutschland gehört.
        //
        public static bool isGerman(string bic)
        {
            return (getLaenderCode(bic) == "DE");
        }

        public static string getLaenderCode(string bic) 
        {
            // Characters five and six hold the country code; input shorter than six characters
            // yields "", so isGerman returns false.
            if (bic.Length < 6)
            {
                return "";
            }
            return bic.Substring(4, 2);
        }

        public override bool isValid()
        {
            if (this.value.Length != 8 && this.value.Length != 11) {
                return false;
            }

            // Requires uppercase: six letters, a letter or digit 2-9, a letter other than O or a
            // digit, then an optional three-character branch code.
            if (!Regex.IsMatch(this.value, "^[A-Z]{6,6}[A-Z2-9][A-NP-Z0-9]([A-Z0-9]{3,3}){0,1}$")) {
                return false;
            }

            // Passes the two-letter country code to CountryInfo.IsValidCC and returns its result.
            return CountryInfo.IsValidCC(getLaenderCode(this.value));
        }

        public override string defaultValue() { return ""; }

    }

}
