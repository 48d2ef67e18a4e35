/*
 * Represents a UTC timestamp as text such as 2007-01-01T13:15:00Z. It is built either from a
 * string, which the base constructor trims, or from a DateTime formatted with the sortable "s"
 * pattern plus a trailing Z. isValid() checks that exact pattern, while the conversion back to
 * DateTime parses leniently.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;


namespace SEPAmacher
{
    //
    // Beschreibt ein Datum in Kalender stil 2007-01-01T13:15:00Z
    //
    //
    public class ISODateTime : SEPABaseType
    {
        public override bool isValid() {
            // Checks hours 00-23 and minutes and seconds 00-59. Day and month are not
            // range-checked, and fractional seconds or offsets other than Z fail.
            return Regex.IsMatch(value, "^[0-9]{4,4}\\-[0-9]{2,2}[\\-][0-9]{2,2}T([2][0-3]|[0-1][0-9])\\:[0-5][0-9]\\:[0-5][0-9]Z$");
        }

        //
        // Setze das aktuelle Datum auf den ISO String.
        //
        public void setNow()
        {
            // Uses UtcNow, so the appended Z matches the time zone of the value.
            this.value = string.Format("{0:s}Z", DateTime.UtcNow);
        }

        public ISODateTime(DateTime dt) : base(string.Format("{0:s}Z", dt)) { }

        public static implicit operator ISODateTime(DateTime dt)
        {
            return new ISODateTime(dt);
        }

        public ISODateTime(string val) : base(val) { }

        public static implicit operator ISODateTime(string val)
        {
            return new ISODateTime(val);
        }

        public ISODateTime() : base() { }

        public static implicit operator DateTime(ISODateTime id)
        {
            Int32 h = 0, m = 0, s = 0;
            Int32 day = 0, month = 0, year = 0;

            // Splitting on both T and Z turns "2007-01-01T13:15:00Z" into "2007-01-01", "13:15:00"
            // and "". Any part that is missing or fails TryParse stays 0.
            String[] dateAndTime = id.value.Split(new char[] { 'T', 'Z'});
            if (dateAndTime.Length > 0)
            {
                String[] dateParts = dateAndTime[0].Split(new char[] { '-'  });
                if (dateParts.Length > 0)
                {
                    Int32.TryParse(dateParts[0], out year);
                    if (dateParts.Length > 1)
                    {
                        Int32.TryParse(dateParts[1], out month);
                        if (dateParts.Length > 2)
                        {
                            Int32.TryParse(dateParts[2], out day);
                        }
                    }
                }

                // A date-only value has no time part, so it converts to midnight.
                if (dateAndTime.Length > 1)
                {
                    String[] timeParts = dateAndTime[1].Split(new char[] { ':'  });
                    if (timeParts.Length > 0)
                    {
                        Int32.TryParse(timeParts[0], out h);
                        if (timeParts.Length > 1)
                        {
                            Int32.TryParse(timeParts[1], out m);
                            if (timeParts.Length > 2)
                            {
                                Int32.TryParse(timeParts[2], out s);
                            }
                        }
                    }
                }
            }

            // If the parts form no valid date, for example month 0 from an empty string, the
            // current local time is returned instead of an exception.
            DateTime retVal = DateTime.Now;
            try
            {
                retVal = new DateTime(year, month, day, h, m, s);
            }
            catch(Exception)
            {
            }
            
            return retVal;
        }
    }
}
