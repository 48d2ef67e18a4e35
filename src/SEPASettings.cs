/*
 * Holds the user's persisted settings, such as recent files, saved applicant defaults, licence
 * data and print margins, as XML in settings.dat under the local application-data folder. read()
 * deserializes with the static reading flag set, so setters that call save() during
 * deserialization write nothing. afterRead() then fills the installed version from the kernel
 * executable and re-evaluates the licence. Most setters and list edits save immediately, and the
 * institution, licence-string and cookie setters also call License.update() so the owned License
 * follows them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace SEPAmacher
{
    /// <summary>
    /// One recent-file entry. remove() passes its id to BackupManager to find the backups for that
    /// file.
    /// </summary>
    public class RecentFileData
    {
        public string path;
        public DateTime lastUsed;
        public string id;

        public RecentFileData()
        {
        }

        public RecentFileData(DateTime date, string path, string id)
        {
            this.path = path;
            this.lastUsed = date;
            this.id = id;

        }

    }

    public class DefaultValue
    {
        /// <summary>
        /// Not serialized. getDefaultValueByApplicantHint sets it to the entry's position in
        /// DefaultValues so a caller can pass it to removeDefaultValue.
        /// </summary>
        [XmlIgnore]
        public int index = 0;

        public string Applicant;

        public string BIC;

        public string IBAN;

        public string CreditorID;

        public DefaultValue() { }

        /// <summary>
        /// Compares the four data fields and ignores index, so updateDefaultValue detects
        /// duplicates by content.
        /// </summary>
        public override bool Equals(object obj)
        {
            DefaultValue comp = obj as DefaultValue;
            if (comp == null) return false;

            return ((this.Applicant == comp.Applicant)
                && (this.BIC == comp.BIC)
                && (this.CreditorID == comp.CreditorID)
                && (this.IBAN == comp.IBAN));
        }

        public bool isValid()
        {
            // Needs an Applicant of at least three characters and a non-empty BIC and IBAN.
            // CreditorID may be empty.
            return (Applicant.Length > 2 && BIC.Length > 0 && IBAN.Length > 0);
        }

    }


    public class SEPASettings
    {

        /// <summary>
        /// Private fields are not written by XmlSerializer. Only the public properties that wrap
        /// them, such as EULA, are persisted.
        /// </summary>
        bool NutzungsBedingungen = false;

        public List<RecentFileData> recFiles = new List<RecentFileData>();

        string cookie = "";

        string installedVersion = "";

        string licenseString = "";

        string associatedBIC = "";

        /// <summary>
        /// Static because the deserializer creates the new instance itself, before read() can reach
        /// it.
        /// </summary>
        static bool reading = false;

        public List<DefaultValue> DefaultValues;

        string NewServerVersion = "";

        string ServerNews = "";

        License license = null;

        string _Institution = "";

        public SEPASettings()
        {
            // The License constructor immediately reads LicenseString, AssociatedBIC and
            // Institution. Their field initializers have already run, so it sees empty strings and
            // gets the free tier.
            license = new License(this);
            ProcessedServerInfo = false;
            LoggedIn = false;
            ServerLoginResponse = "";
            InstitutionValidated = false;

            // A new GUID for each process. It is not serialized.
            SessionCookie = Guid.NewGuid().ToString();

            print_margin_top = "0.6";
            print_margin_bottom = "0.6";
            print_margin_left = "0.8";
            print_margin_right = "0.6";
            print_Shrink_To_Fit = "yes";
            print_footer = "&w&bSeite &p von &P";
            print_header = "";

            DefaultValues = new List<DefaultValue>();
        }


        /// <summary>
        /// index must be a position in DefaultValues, for example DefaultValue.index; List.RemoveAt
        /// throws ArgumentOutOfRangeException otherwise.
        /// </summary>
        public void removeDefaultValue(int index)
        {
            DefaultValues.RemoveAt(index);
            this.save();
        }


        /// <summary>
        /// Silently ignores invalid entries and entries equal to an existing one. Only a new entry
        /// is appended and saved.
        /// </summary>
        public void updateDefaultValue(DefaultValue value)
        {
            if (value.isValid() == false)
            {
                return;
            }

            foreach (DefaultValue dv in this.DefaultValues)
            {
                if (dv.Equals(value))
                {
                    return;
                }
            }

            DefaultValues.Add(value);
            this.save();
        }

        /// <summary>
        /// Case-insensitive substring match, where an empty hint matches all. With entries
        /// [Schmidt, Meier] and hint "mei", it returns Meier with index 1.
        /// </summary>
        public List<DefaultValue> getDefaultValueByApplicantHint(string hint)
        {
            List<DefaultValue> val = new List<DefaultValue>();

            hint = hint.ToLower();

            int count = 0;

            foreach (DefaultValue def in this.DefaultValues)
            {
                if (def.Applicant.ToLower().Contains(hint))
                {
                    def.index = count;
                    val.Add(def);
                }
                count++;
            }

            return val;
        }

        public string Institution
        {
            get { return _Institution; }
            // The licence hash includes the institution, so a change re-runs License.update().
            set
            {
                _Institution = value;
                 license.update();
            }
        }

        /// <summary>
        /// The personal, address and login fields are XmlIgnore and stay in memory only.
        /// </summary>
        [XmlIgnore]
        public string FirstName { get; set; }
        [XmlIgnore]
        public string LastName { get; set; }
        [XmlIgnore]
        public string Title { get; set; }
        [XmlIgnore]
        public string Email { get; set; }

        [XmlIgnore]
        public string Street { get; set; }
        [XmlIgnore]
        public string PLZ { get; set; }
        [XmlIgnore]
        public string City { get; set; }

        [XmlIgnore]
        public bool LoggedIn { get; set; }
        [XmlIgnore]
        public string ServerLoginResponse { get; set; }
        [XmlIgnore]
        public string Password { get; set; }
        [XmlIgnore]
        public string SessionCookie { get; set; }


        public bool InstitutionValidated { get; set; }


        public string print_margin_top { get; set; }
        public string print_margin_bottom { get; set; }
        public string print_margin_left { get; set; }
        public string print_margin_right { get; set; }
        public string print_Shrink_To_Fit { get; set; }
        public string print_footer { get; set; }
        public string print_header { get; set; }

        public void update(SEPAmacherMainDocument doc)
        {
            // Normalizing slashes and trimming lets the same file compare equal in use(). Unknown
            // paths are inserted at the front and saved.
            string docPath = doc.docPath.Replace('/', '\\');
            docPath = docPath.Trim();

            if (use(docPath, doc.ID) == false)
            {
                recFiles.Insert(0, new RecentFileData(DateTime.Now, docPath, doc.ID));
                this.save();
            }

        }

        /// <summary>
        /// Moves the matching entry to the front, stamps it and fills a missing id. It returns
        /// right after changing the list, so the foreach never continues over a modified
        /// collection.
        /// </summary>
        private bool use(string path, string id)
        {

            foreach (RecentFileData rec in recFiles)
            {
                if (path == rec.path)
                {
                    rec.lastUsed = DateTime.Now;
                    if (rec.id == null)
                    {
                        rec.id = id;
                    }
                    recFiles.Remove(rec);
                    recFiles.Insert(0, rec);

                    this.save();

                    return true;
                }
            }


            return false;
        }

        /// <summary>
        /// Compares the trimmed stored path with path exactly as given. It clears that entry's
        /// backups before dropping it, and saves even when nothing matched.
        /// </summary>
        public void remove(string path)
        {
            foreach (RecentFileData rec in recFiles)
            {
                if (rec.path.Trim() == path)
                {
                    BackupManager bm = new BackupManager(rec.id);

                    bm.clearAll();

                    recFiles.Remove(rec);
                    // Leaving the loop after Remove keeps the foreach from continuing over a
                    // modified list.
                    break;
                }
            }
            this.save();
        }

        public string getRecentFileDocPathByID(string id)
        {
            foreach (RecentFileData rec in recFiles)
            {
                // string.CompareTo(null) returns a positive value, so entries without an id never
                // match. The method returns null when nothing matches.
                if (id.CompareTo(rec.id) == 0) return rec.path;
            }
            return null;
        }

        public bool EULA
        {
            set
            {
                NutzungsBedingungen = value;
                this.save();
            }
            get
            {
                return NutzungsBedingungen;

            }

        }
        /// <summary>
        /// Getter only, so XmlSerializer skips it; afterRead() recomputes it on every start.
        /// </summary>
        public string InstalledVersion
        {
            get
            {
                return installedVersion;
            }
        }


        public string LicenseString
        {
            get
            {  
                return licenseString;
           }
            set
            {
                    // The new string is saved before License.update() evaluates it.
                    this.licenseString = value;
                    this.save();

                license.update();
            }
        }

        public License getLicense()
        {
            return license;
        }

        public string Cookie
        {
            get
            { return cookie; }
            set
            {
                cookie = value;
                this.save();
                license.update();
            }
        }

        public string AssociatedBIC
        {
            get
            { return associatedBIC; }
            // Unlike the licence string, this setter does not call License.update(). The new BIC
            // takes effect at the next update.
            set
            {
                associatedBIC = value;
                this.save();
            }
        }

        /// <summary>
        /// Creates the temp folder on demand before returning its path.
        /// </summary>
        public static string GetTempPathSafe()
        {
            if (!Directory.Exists(TempPath))
            {
                Directory.CreateDirectory(TempPath);
            }

            return TempPath;
        }

        public static string TempPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SEPAmacher\temp";
            }
        }

        public static string BAKPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SEPAmacher\bak\";
            }
        }

        public static string TempInstallPath
        {
            get
            {
                return InstallFolder + @"\SEPAmacherSetup.zwipk";
            }
        }

        public static string KernelInstallFolder
        {
            get
            {
                string basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SEPAmacher\bin";
                return basePath;
            }
        }


        public static string KernelInstallPath
        {
            get
            {
                return KernelInstallFolder + @"\SEPAmacherKrn.exe";
            }
        }

        public static string StarterInstallPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SEPAmacher\SEPAmacher.exe";
            }
        }

        public static string InstallFolder
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SEPAmacher";
            }
        }

        [XmlIgnore]
        public bool ProcessedServerInfo { get; set; }

        [XmlIgnore]
        public string serverVersion
        {
            set { NewServerVersion = value; }
            get
            {
                return NewServerVersion;
            }
        }

        [XmlIgnore]
        public string serverNews
        {
            set { ServerNews = value; }
            get
            {
                return ServerNews;
            }
        }

        public void afterRead()
        {

            if (isValidInstallation() == false)
            {
                installedVersion = "0.0.0.0";
            }
            else
            {
                FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(KernelInstallPath);
                installedVersion = fvi.FileVersion;

            }

            license.update();

        }




        public bool isValidInstallation()
        {
            return File.Exists(StarterInstallPath) && File.Exists(KernelInstallPath);
        }



        private static string getPath()
        {
            string appDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SEPAmacher";
            // Directory.CreateDirectory does nothing when the folder exists, so this is safe to
            // call on every save and read.
            Directory.CreateDirectory(appDir);
            return (appDir + @"\settings.dat");
        }


        /// <summary>
        /// Skipped while read() is running. Any error is swallowed, so a failed write leaves no
        /// trace.
        /// </summary>
        public void save()
        {
            if (reading == true) return;

            string path = getPath();

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SEPASettings));
                TextWriter writer = new StreamWriter(path);
                serializer.Serialize(writer, this);
                writer.Close();

            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// If the file is missing or unreadable, the fresh default instance is kept.
        /// </summary>
        public static SEPASettings read()
        {
            reading = true;

            string path = getPath();
            SEPASettings settings = new SEPASettings();
            XmlSerializer serializer = new XmlSerializer(settings.GetType());

            try
            {
                StreamReader reader = new StreamReader(path);

                // Use the Deserialize method to restore the object's state.
                settings = (SEPASettings)serializer.Deserialize(reader);
                reader.Close();

            }
            catch (Exception ex)
            {
            }

            // The Cookie setter calls save() and License.update(). save() is still suppressed
            // here, because reading is only cleared afterwards.
            if (settings.Cookie.Length == 0)
            {
                settings.Cookie = Guid.NewGuid().ToString();
            }

            reading = false;

            settings.afterRead();

            return settings;
        }

    }
}
