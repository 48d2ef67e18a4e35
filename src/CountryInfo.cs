/*
 * Holds the countries of the SEPA area as a fixed table and answers lookups by two-letter country
 * code. Each entry turns its national account-number pattern into a regular expression for the
 * whole IBAN. The name helpers take the country code out of an IBAN or a BIC, upper-case it, and
 * return a readable German name. If nothing matches, they return the fallback text.
 */
using System;

namespace SEPAmacher
{
    /// <summary>
    /// Die Länder des SEPA-Raums mit Ländercode, deutschem Namen und dem Muster ihrer IBAN
    /// (Ländercode, zwei Prüfziffern, dann die landesübliche BBAN).
    /// </summary>
    public class CountryInfo
    {
        /// <summary>
        /// Country code as it appears at the start of an IBAN; lookups compare it exactly, so it
        /// must stay upper case.
        /// </summary>
        public string cc;
        /// <summary>
        /// Some names carry an article in the dative ("der Schweiz", "dem Vatikanstaat"), the same
        /// form as the fallback "unbekanntem Land", so all results read alike after a preposition.
        /// </summary>
        public string name;
        public string ibanPattern;

        public CountryInfo(string cc, string name, string bban)
        {
            this.cc = cc;
            this.name = name;
            // The pattern is anchored at both ends and checks only the format, not the check
            // digits: for DE it becomes ^DE[0-9]{2}[0-9]{18}$, which accepts exactly 22
            // characters.
            this.ibanPattern = "^" + cc + "[0-9]{2}" + bban + "$";
        }

        private static readonly CountryInfo[] countries = {
            new CountryInfo("AD", "Andorra", "[0-9]{8}[A-Z0-9]{12}"),
            new CountryInfo("AT", "Österreich", "[0-9]{16}"),
            new CountryInfo("BE", "Belgien", "[0-9]{12}"),
            new CountryInfo("BG", "Bulgarien", "[A-Z]{4}[0-9]{6}[A-Z0-9]{8}"),
            new CountryInfo("CH", "der Schweiz", "[0-9]{5}[A-Z0-9]{12}"),
            new CountryInfo("CY", "Zypern", "[0-9]{8}[A-Z0-9]{16}"),
            new CountryInfo("CZ", "Tschechien", "[0-9]{20}"),
            new CountryInfo("DE", "Deutschland", "[0-9]{18}"),
            new CountryInfo("DK", "Dänemark", "[0-9]{14}"),
            new CountryInfo("EE", "Estland", "[0-9]{16}"),
            new CountryInfo("ES", "Spanien", "[0-9]{20}"),
            new CountryInfo("FI", "Finnland", "[0-9]{14}"),
            new CountryInfo("FR", "Frankreich", "[0-9]{10}[A-Z0-9]{11}[0-9]{2}"),
            new CountryInfo("GB", "dem Vereinigten Königreich", "[A-Z]{4}[0-9]{14}"),
            new CountryInfo("GI", "Gibraltar", "[A-Z]{4}[A-Z0-9]{15}"),
            new CountryInfo("GR", "Griechenland", "[0-9]{7}[A-Z0-9]{16}"),
            new CountryInfo("HR", "Kroatien", "[0-9]{17}"),
            new CountryInfo("HU", "Ungarn", "[0-9]{24}"),
            new CountryInfo("IE", "Irland", "[A-Z]{4}[0-9]{14}"),
            new CountryInfo("IS", "Island", "[0-9]{22}"),
            new CountryInfo("IT", "Italien", "[A-Z][0-9]{10}[A-Z0-9]{12}"),
            new CountryInfo("LI", "Liechtenstein", "[0-9]{5}[A-Z0-9]{12}"),
            new CountryInfo("LT", "Litauen", "[0-9]{16}"),
            new CountryInfo("LU", "Luxemburg", "[0-9]{3}[A-Z0-9]{13}"),
            new CountryInfo("LV", "Lettland", "[A-Z]{4}[A-Z0-9]{13}"),
            new CountryInfo("MC", "Monaco", "[0-9]{10}[A-Z0-9]{11}[0-9]{2}"),
            new CountryInfo("MT", "Malta", "[A-Z]{4}[0-9]{5}[A-Z0-9]{18}"),
            new CountryInfo("NL", "den Niederlanden", "[A-Z]{4}[0-9]{10}"),
            new CountryInfo("NO", "Norwegen", "[0-9]{11}"),
            new CountryInfo("PL", "Polen", "[0-9]{24}"),
            new CountryInfo("PT", "Portugal", "[0-9]{21}"),
            new CountryInfo("RO", "Rumänien", "[A-Z]{4}[A-Z0-9]{16}"),
            new CountryInfo("SE", "Schweden", "[0-9]{20}"),
            new CountryInfo("SI", "Slowenien", "[0-9]{15}"),
            new CountryInfo("SK", "der Slowakei", "[0-9]{20}"),
            new CountryInfo("SM", "San Marino", "[A-Z][0-9]{10}[A-Z0-9]{12}"),
            new CountryInfo("VA", "dem Vatikanstaat", "[0-9]{18}")
        };

        /// <summary>
        /// null für einen Ländercode, der nicht zum SEPA-Raum gehört.
        /// </summary>
        public static CountryInfo InfoByCC(string cc)
        {
            // Linear, case-sensitive search: "de" finds nothing here, and a null code matches no
            // entry and gives null.
            foreach (CountryInfo info in countries)
                if (info.cc == cc)
                    return info;
            return null;
        }

        public static bool IsValidCC(string cc)
        {
            // Case-sensitive like InfoByCC, so only upper-case codes count as valid.
            return InfoByCC(cc) != null;
        }

        /// <summary>
        /// Name des Landes zu einer IBAN oder einem bloßen Ländercode; wirft nie.
        /// </summary>
        public static string SafeNameByIBAN(string iban)
        {
            // A null or one-character input becomes "", which matches no country; "de12…" is
            // upper-cased in SafeName and gives "Deutschland".
            return SafeName((iban ?? "").Length >= 2 ? iban.Substring(0, 2) : "");
        }

        /// <summary>
        /// Name des Landes zu einer BIC (Buchstaben 5 und 6); wirft nie.
        /// </summary>
        public static string SafeNameByBIC(string bic)
        {
            // An 8-character BIC such as ABCDDEFF gives "DE" from index 4; anything shorter than 6
            // characters falls back to the unknown name.
            return SafeName((bic ?? "").Length >= 6 ? bic.Substring(4, 2) : "");
        }

        private static string SafeName(string cc)
        {
            // Upper-casing happens only here, so the public lookups stay case-sensitive while the
            // name helpers accept lower case.
            CountryInfo info = InfoByCC(cc.ToUpper());
            return (info != null) ? info.name : "unbekanntem Land";
        }
    }
}
