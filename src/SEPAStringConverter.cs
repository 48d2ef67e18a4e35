/*
 * Formats numbers with a fresh NumberFormatInfo whose decimal separator is '.', so the output does
 * not follow the user's culture, such as the comma used in German.
 */
using System.Globalization;

namespace SEPAmacher
{
    public class SEPAStringConverter
    {
        public static string Double2String(double val, string formatString)
        {
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            return val.ToString(formatString, nfi);
        }

        public static string Int2String(int val, string formatString)
        {
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            return val.ToString(formatString, nfi);
        }
    }
}
