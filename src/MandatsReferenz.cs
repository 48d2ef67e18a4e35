/*
 * Holds a list of member records, starting with the one given to the constructor, and answers
 * questions about the whole group. removeMitglied can leave the list empty.
 */
using System.Collections.Generic;

namespace SEPAmacher
{
    /// <summary>
    /// represents a mandat with possible more then one datarecord
    /// </summary>
    public class MandatsReferenz
    {
        private List<Mitgliedsdaten> mitglieder;

        public MandatsReferenz(Mitgliedsdaten mitglied)
        {
            mitglieder = new List<Mitgliedsdaten>();
            mitglieder.Add(mitglied);
        }

        public void removeMitglied(Mitgliedsdaten mitglied)
        {
            mitglieder.Remove(mitglied);
        }

        public void addMitglied(Mitgliedsdaten mitglied)
        {
            mitglieder.Add(mitglied);
        }

        /// <summary>
        /// return the count of records found
        /// </summary>
        /// <returns></returns>
        public int getCount()
        {
            return mitglieder.Count;
        }

        /// <summary>
        /// True when every record has the same BIC and IBAN as the first; an empty or one-record
        /// list counts as unique.
        /// </summary>
        public bool hasUniqueMitglied()
        {
            Mitgliedsdaten current = null;
            foreach (Mitgliedsdaten md in mitglieder)
            {
                if (current == null)
                {
                    current = md;
                    continue;
                }

                if (!md.isSame(current))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Passing true treats each record as a transfer, so the mandate and mandate date checks
        /// are skipped.
        /// </summary>
        public int getValidCountIgnoringMandat(SEPAmacherMainDocument doc)
        {
            int count = 0;
            foreach (Mitgliedsdaten md in mitglieder)
            {
                if (md.isValidSEPA(true, doc))
                    count++;
            }

            return count;
        }
    }
}
