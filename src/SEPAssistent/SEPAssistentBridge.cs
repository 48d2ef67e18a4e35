using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SEPAssistent
{
    public class SEPAssistentBridge
    {
        public bool isSEPAssistent()
        {
            return true;
        }
        public void acceptEULA()
        {
            throw new Exception("not implemented");
        }
        public bool browseNewProject()
        {
            return true;
        }
        public void browseDTAUSProject()
        {
            throw new Exception("not implemented");
        }
        public void browseSEPAProject()
        {
            throw new Exception("not implemented");
        }
        public void updateRecentFileList()
        {
        }
        /// <summary>
        /// Builds a JSON array by string concatenation; values are inserted without escaping, so a
        /// quote or backslash in any field ends up verbatim in the text. An empty list yields "[]".
        /// </summary>
        public String getDefaultApplicantList(Object hint)
        {
            // hint must be a String or null; any other type throws InvalidCastException here.
            List<SEPAmacher.DefaultValue> l = SEPAmacher.SEPAmacherForm.SEPASettings.getDefaultValueByApplicantHint((String)hint);
            String result = "[";
            String separator = "";
            foreach (SEPAmacher.DefaultValue v in l)
            {
                result += separator + "{ \"applicant\": \"" + v.Applicant + "\", \"bic\": \"" + v.BIC + "\", \"iban\": \"" + v.IBAN + "\", \"creditorID\": \"" + v.CreditorID + "\"}";
                separator = ", ";
            }
            result += "]";
            return result;
        }
    }
}
