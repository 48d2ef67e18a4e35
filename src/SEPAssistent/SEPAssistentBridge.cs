/*
 * Hands work from the assistant over to the main form: some methods load a named page in the
 * form's browser, and one returns the stored default applicant data matching a hint as a JSON
 * array.
 */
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
        /// <summary>
        /// Leaves the assistant and lets the form do the act behind one of its action links.
        /// </summary>
        private static void formAction(String action)
        {
            SEPAmacher.SEPAmacherForm form = SEPAmacher.SEPAmacherForm.formSEPAmacher;
            // Scripting is switched to the form before navigating, so script on the loaded page
            // talks to the form.
            form.wb.ObjectForScripting = form;
            // The page is basePath plus the action name and ".html"; for example, "OPEN" loads
            // OPEN.html under basePath.
            form.wb.Navigate(new Uri(SEPAmacher.SEPAmacherForm.basePath + action + ".html"));
        }
        public void acceptEULA()
        {
            formAction("ACCEPTCONDITIONS");
        }
        public bool browseNewProject()
        {
            return true;
        }
        public void browseDTAUSProject()
        {
            formAction("OPENDTAUS");
        }
        public void browseSEPAProject()
        {
            formAction("OPEN");
        }
        public void updateRecentFileList()
        {
        }
        /// <summary>
        /// Builds a JSON array by string concatenation, with the values escaped. An empty list
        /// yields "[]".
        /// </summary>
        public String getDefaultApplicantList(Object hint)
        {
            // The hint is cast to String, so a non-string argument throws InvalidCastException,
            // while null passes through as null.
            List<SEPAmacher.DefaultValue> l = SEPAmacher.SEPAmacherForm.SEPASettings.getDefaultValueByApplicantHint((String)hint);
            String result = "[";
            String separator = "";
            foreach (SEPAmacher.DefaultValue v in l)
            {
                // Each value goes through jsonText before it is placed in quotes; one entry yields
                // [{ "applicant": "...", "bic": "...", "iban": "...", "creditorID": "..."}], and
                // later entries follow after ", ".
                result += separator + "{ \"applicant\": \"" + SEPAmacher.SEPAmacherForm.jsonText(v.Applicant) + "\", \"bic\": \"" + SEPAmacher.SEPAmacherForm.jsonText(v.BIC) + "\", \"iban\": \"" + SEPAmacher.SEPAmacherForm.jsonText(v.IBAN) + "\", \"creditorID\": \"" + SEPAmacher.SEPAmacherForm.jsonText(v.CreditorID) + "\"}";
                separator = ", ";
            }
            result += "]";
            return result;
        }
    }
}
