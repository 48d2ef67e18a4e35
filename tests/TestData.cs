using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace SEPAmacher.Tests
{
    /// <summary>
    /// Procedures, members and files the tests work on; settings live in the temporary home the
    /// test command sets.
    /// </summary>
    static class TestData
    {
        public const string CreditorIBAN = "DE89370400440532013000";

        public static string NewFolder()
        {
            // below the temporary home the test command sets
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Settings as on a fresh installation, with the conditions accepted or not.
        /// </summary>
        public static SEPASettings FreshSettings(bool eula)
        {
            File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/SEPAmacher/settings.dat");
            SEPAmacherForm.SEPASettings = SEPASettings.read();
            if (eula)
                SEPAmacherForm.SEPASettings.EULA = true;
            return SEPAmacherForm.SEPASettings;
        }

        public static SEPAmacherMainDocument Procedure(string dir)
        {
            SEPAmacherMainDocument doc = new SEPAmacherMainDocument(true);
            doc.docPath = Path.Combine(dir, "verein.sepam");
            doc.Name = "Sportverein Musterstadt e.V.";
            doc.CreditorID = "DE98ZZZ09999999999";
            doc.IBAN = CreditorIBAN;
            doc.BIC = "COBADEFFXXX";
            doc.ausfuehrDatum = DateTime.Today.AddDays(5);
            return doc;
        }

        public static Mitgliedsdaten Member(string name, string iban, string mandat, string betrag)
        {
            Mitgliedsdaten md = new Mitgliedsdaten();
            md.Name = name;
            md.Vorname = "Anna";
            md.IBAN = iban;
            md.BIC = "";
            md.Mandat = mandat;
            md.Mandatsdatum = "01.03.2013";
            md.set(Mitgliedsdaten.FIELD.BETRAG, betrag);
            md.Zweck = "Beitrag";
            return md;
        }

        public static SEPAmacherMainDocument ProcedureWithMembers(string dir)
        {
            SEPAmacherMainDocument doc = Procedure(dir);
            doc.addMitglied(Member("Meier", "DE02120300000000202051", "M-1", "12,50"));
            doc.addMitglied(Member("Schulz", "DE02500105170137075030", "M-2", "30"));
            doc.addMitglied(Member("Bauer", "DE02100500000054540402", "M-3", "7,25"));
            return doc;
        }

        public static string WriteFile(string dir, string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// A member list of valid rows, as the table page imports it.
        /// </summary>
        public static string MemberList(string dir, string name, int rows)
        {
            string[] lines = new string[rows + 1];
            lines[0] = "Name;Vorname;IBAN;BIC;Mandatsreferenz;Mandatsdatum;Betrag;Verwendungszweck";
            for (int i = 1; i <= rows; i++)
                lines[i] = "Mitglied " + i + ";Anna;DE02120300000000202051;;M-" + i + ";01.03.2013;10;Beitrag";
            return WriteFile(dir, name, lines);
        }

        /// <summary>
        /// Runs the action and closes the message boxes it opens: the last one's title and text, or
        /// null.
        /// </summary>
        public static string ShownMessage(Action action)
        {
            string shown = null;
            FieldInfo text = typeof(MessageBox).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm").GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            using (Timer closer = new Timer { Interval = 50 })
            {
                closer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => text.DeclaringType.IsInstanceOfType(f)).ToList())
                    {
                        shown = box.Text + ": " + text.GetValue(box);
                        box.Close();
                    }
                };
                closer.Start();
                action();
            }
            return shown;
        }

        /// <summary>
        /// A written SEPA file with its namespace manager ("p" is the document's namespace).
        /// </summary>
        public static XmlDocument ReadSEPAFile(string path, out XmlNamespaceManager ns)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(path);
            ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("p", xml.DocumentElement.NamespaceURI);
            return xml;
        }
    }
}
