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
            return Regex.IsMatch(value, "^[0-9]{4,4}\\-[0-9]{2,2}[\\-][0-9]{2,2}T([2][0-3]|[0-1][0-9])\\:[0-5][0-9]\\:[0-5][0-9]Z$");
        }

        //
        // Setze das aktuelle Datum auf den ISO String.
        //
        public void setNow()
        {
            DateTime tmp = new DateTime(DateTime.UtcNow.Ticks);
            this.value = string.Format("{0:s}Z", tmp);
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
            Int32 Day = 0, month = 0, year = 0;

            String[] flds1 = id.value.Split(new char[] { 'T', 'Z'});
            if (flds1.Length > 0)
            {
                String[] flds21 = flds1[0].Split(new char[] { '-'  });
                if (flds21.Length > 0)
                {
                    Int32.TryParse(flds21[0], out year);
                    if (flds21.Length > 1)
                    {
                        Int32.TryParse(flds21[1], out month);
                        if (flds21.Length > 2)
                        {
                            Int32.TryParse(flds21[2], out Day);
                        }
                    }
                }

                if (flds1.Length > 1)
                {
                    String[] flds22 = flds1[1].Split(new char[] { ':'  });
                    if (flds22.Length > 0)
                    {
                        Int32.TryParse(flds22[0], out h);
                        if (flds22.Length > 1)
                        {
                            Int32.TryParse(flds22[1], out m);
                            if (flds22.Length > 2)
                            {
                                Int32.TryParse(flds22[2], out s);
                            }
                        }
                    }
                }
            }

            DateTime retVal = DateTime.Now;
            try
            {
                retVal = new DateTime(year, month, Day, h, m, s);
            }
            catch(Exception)
            {
            }
            
            return retVal;
        }
    }
}
