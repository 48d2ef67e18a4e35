/*
 * Represents a date stored as yyyy-MM-dd text. Static isValidDate recognizes five written forms
 * and returns year, month and day. The string constructor then range-checks those parts and writes
 * zero-padded ISO text, or falls back to defaultValue(). The conversion to DateTime splits that
 * text apart again, and isValid() relies on that conversion throwing for an impossible date.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;


namespace SEPAmacher
{
    //
    // Beschreibt ein Datum in Kalender stil 2007-01-01 oder 01.01.2007 oder 01.01.07
    //
    //
    public class ISODate : SEPABaseType
    {
        //
        // Setze das aktuelle Datum auf den ISO String.
        //
        public void setNow()
        {
            // Uses local time, giving text such as 2007-01-01.
            this.value = string.Format("{0:yyyy-MM-dd}", DateTime.Now);
        }


        //
        // Überprüft ob das string im ISO format angegeben ist
        //
        public override bool isValid()
        {
            // The value is valid only if the conversion to DateTime succeeds. new DateTime throws
            // ArgumentOutOfRangeException for month 13, for 30 February, or for the zeros left
            // when the text lacks three dash-separated parts.
            bool ret = false;
            try
            {
                DateTime tmp = (DateTime)this;
                ret = true;
            }
            catch (System.ArgumentOutOfRangeException)
            {
            }

            return ret;
        }


        //
        // Überprüft ob die übergebenst Datum ein korrektes Datum darstellt
        //
        public static bool isValidDate(string value)
        {
            // Overload that discards the parsed parts.
            int iy = 0, im = 0, id = 0;

            return isValidDate(value, out iy, out im, out id);
        }

        //
        // Überprüft ob die übergebenst Datum ein korrektes Datum darstellt
        // Als Rückgabewert wird ein boolean genutzt. Die Werte des Datums (Jahr, Monat, Tag)
        // werden die als out Parameter zurückgeliefert.
        //
        public static bool isValidDate(string value, out int y, out int m, out int d)
        {
            // Accepted forms are r1 yyyy-m-d, r2 d.m.yyyy, r3 m/d/yyyy, r4 d.m.yy and r5 m/d/yy.
            // Only the shape is checked, so "99.99.2007" still returns true.
            Regex r1 = new Regex("^[0-9]{4,4}\\-[0-9]{1,2}\\-[0-9]{1,2}$");
            Regex r2 = new Regex("^[0-9]{1,2}\\.[0-9]{1,2}\\.[0-9]{4,4}$");
            Regex r3 = new Regex("^[0-9]{1,2}/[0-9]{1,2}/[0-9]{4,4}$");
            Regex r4 = new Regex("^[0-9]{1,2}\\.[0-9]{1,2}\\.[0-9]{1,2}$");
            Regex r5 = new Regex("^[0-9]{1,2}/[0-9]{1,2}/[0-9]{1,2}$");
            bool ret = false;
            y = 0;
            m = 0;
            d = 0;
            try
            {
                if (r1.IsMatch(value))
                {
                    string[] split = value.Split(new Char[] { '-' });
                    d = int.Parse(split[2]);
                    m = int.Parse(split[1]);
                    y = int.Parse(split[0]);
                    ret = true;
                }
                else if (r2.IsMatch(value))
                {
                    string[] split = value.Split(new Char[] { '.' });
                    d = int.Parse(split[0]);
                    m = int.Parse(split[1]);
                    y = int.Parse(split[2]);
                    ret = true;
                }
                else if (r3.IsMatch(value))
                {
                    string[] split = value.Split(new Char[] { '/' });
                    // Slash forms put the month first, so "3/4/2007" means 4 March.
                    m = int.Parse(split[0]);
                    d = int.Parse(split[1]);
                    y = int.Parse(split[2]);
                    ret = true;

                }
                else if (r4.IsMatch(value))
                {
                    string[] split = value.Split(new Char[] { '.' });
                    d = int.Parse(split[0]);
                    m = int.Parse(split[1]);
                    y = int.Parse(split[2]);

                    // A two-digit year below 50 goes to the 2000s and anything else to the 1900s,
                    // so "07" becomes 2007 and "75" becomes 1975.
                    if (y < 50)
                    {
                        y = y + 2000;
                    }
                    else
                    {
                        y = y + 1900;
                    }

                    ret = true;
                }
                else if (r5.IsMatch(value))
                {
                    string[] split = value.Split(new Char[] { '/' });
                    m = int.Parse(split[0]);
                    d = int.Parse(split[1]);
                    y = int.Parse(split[2]);

                    if (y < 50)
                    {
                        y = y + 2000;
                    }
                    else
                    {
                        y = y + 1900;
                    }
                    ret = true;

                }
            }
            catch (Exception e)
            {
                // Any exception shows a message box captioned with the input, and the method
                // returns false.
                MessageBox.Show(e.Message, "ISODATE: " + value);
            }

            return ret;
        }

        public ISODate(string value)
        {
            int iy = 0, im = 0, id = 0;
            // isValidDate prüft nur die Form; ein Datum wie der 31.02. bekommt den Standardwert
            if (isValidDate(value, out iy, out im, out id) && iy >= 1 && im >= 1 && im <= 12 && id >= 1 && id <= DateTime.DaysInMonth(iy, im))
            {
                // Padding normalizes every accepted form, so "5.3.07" becomes "2007-03-05".
                this.value = string.Format("{0:D4}-{1:D2}-{2:D2}", iy, im, id);
            }
            else
            {
                this.value = defaultValue();
            }

        }

        /// <summary>
        /// This date is stored whenever the constructor input is rejected.
        /// </summary>
        public override string defaultValue() { return string.Format("{0:D4}-{1:D2}-{2:D2}", 1971, 3, 2); }

        public ISODate()
            : base()
        {
            this.value = defaultValue();
        }

        public static implicit operator ISODate(DateTime dt)
        {
            // Formats the date and parses it again through the r1 branch of the string
            // constructor.
            return new ISODate(string.Format("{0:yyyy-MM-dd}", dt));
        }

        public static implicit operator string(ISODate id)
        {
            return id.value;
        }

        public static implicit operator DateTime(ISODate id)
        {
            int iy = 0, im = 0, id_val = 0;
            // If the text does not split into exactly three parts, all parts stay 0 and new
            // DateTime throws, which isValid() catches.
            String[] parts = id.value.Split(new char[] { '-' });
            if (parts.Length == 3)
            {
                iy = int.Parse(parts[0]);
                im = int.Parse(parts[1]);
                id_val = int.Parse(parts[2]);
            }

            return new DateTime(iy, im, id_val);
        }
    }
}
