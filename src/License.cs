/*
 * Derives the licence tier, the per-document entry limit, the licensed bank BIC and the feature
 * flags from a SEPASettings object. update() first resets to the free tier. It then splits
 * settings.LicenseString on ':' and accepts its fields only when the last field equals the hex
 * SHA-512 of the institution, a constant string, the installed version and the remaining fields.
 * The tier name then selects the limit and the flags. SEPASettings calls update() when
 * institution, licence string or cookie change and after reading, so the getters follow those
 * values.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace SEPAmacher
{
    public class License
    {
        /// <summary>
        /// Bit flags combined with | into allowedFeatures; each Allow* property tests one bit.
        /// </summary>
        enum Features { 
            Lastschrift = 1,
                Ueberweisung = 2,
                TransactionSelection = 4,
                AutomatikLastschrift =8,
                InstructionPriority =0x10,
                BatchMode = 0x20,
                AnyCreditorBIC = 0x40
        };

        /// <summary>
        /// Holds a reference to the settings object, so every update() reads its current
        /// LicenseString, AssociatedBIC, Institution and InstalledVersion.
        /// </summary>
        SEPASettings settings = null;

        string    version;         // Version der Lizenz
        int      maxMitgliedCount = 0; // max. Lastschriften pro Dokument
        string    licensedBIC;     // BIC der Bank Institution
        string customizedCSS = "";     // Anzeige angepasst an die jeweilige Bank
        Features allowedFeatures;  // Enthält alle Flags welche in der aktuellen Lizenz zur verfügung stehen


        public License(SEPASettings val)
        {
            version = "S1";
            settings = val;
            reset();
            update();
        }

        /// <summary>
        /// Restores the free state: tier "S1", 10 entries, Lastschrift, and AnyCreditorBIC when
        /// licensedBIC is the empty string. Returns this.
        /// </summary>
        private License reset()
        {
            version = "S1";
            maxMitgliedCount = 10;
            allowedFeatures = Features.Lastschrift;

            if (licensedBIC == "")
            { 
                allowedFeatures |= Features.AnyCreditorBIC;
            }

            return this;
        }

        public string getLicenseDescription()
        {
            // Unknown tier names fall through to the free-licence text.
            switch (version)
            {
                case "M1":
                    return "<p>SEPAmacher M Lizenz - Günstige Einstiegslizenz mit Begrenzung auf maximal 50 gleichzeitg verarbeitbare Lastschriften</p>";
                case "L1":
                    return "<p>SEPAmacher L Lizenz - Unbegrenzte Anzahl an verarbeitbaren Lastschriften und Überweisungen</p>";
                case "XL1":
                    return "<p>SEPAmacher XL Lizenz - Unbegrenzte gemischt verarbeitbare Anzahl an verarbeitbaren Lastschriften und Überweisungen in einer Sammeldatei</p>";
                case "XLB1":
                    return "<p>SEPAmacher XL-Batch Lizenz - Unbegrenzte gemischt verarbeitbare Anzahl an verarbeitbaren Lastschriften und Überweisungen in einer Sammeldatei und Batchverarbeitung</p>";
                case "VLBIC":
                    return "<p>SEPAmacher Bank Volumenlizenz - Unbegrenzte Anzahl an verarbeitbaren Lastschriften und Überweisungen mit festlegter Gläubigerbank</p>";
                case "S1":
                default:
                    return "<p>Kostenlose SEPAmacher S Lizenz - Begrenzung auf maximal 10 gleichzeitg verarbeitbare Lastschriften</p>";
            }
        }

        public string getShortName()
        {
            if (licensedBIC != "")
            {
                return version + ":" + licensedBIC;
            }

            return version;
        }

        /// <summary>
        /// With version "L1" and licensedBIC "X", the result is "SEPAmacher L-X". An unknown
        /// version returns its raw name plus the BIC suffix.
        /// </summary>
        public string getFamiliarName()
        {
            string osurs = "";
            if (licensedBIC != "") osurs = "-" +licensedBIC;


            switch (version)
            {
                case "M1":
                    return "SEPAmacher M" + osurs;
                case "L1":
                    return "SEPAmacher L" + osurs;
                case "XL1":
                    return "SEPAmacher XL" + osurs;
                case "XLB1":
                    return "SEPAmacher XL Batch" + osurs;
                case "VLBIC":
                    return "SEPAmacher Bank Volumenlizenz" + osurs;
                case "S1":
                    return "SEPAmacher S" + osurs;
                default:
                    return (version + osurs);
            }
        }

        public void update()
        {
            reset();
            
            // Behalte den gesetzen bic bei
            licensedBIC = settings.AssociatedBIC;

            // Expected layout is tier[:BIC]:hash. Fewer than two fields skips verification and
            // keeps the reset values.
            string[] licensestring = settings.LicenseString.Split(new char[] { ':' });

            if (licensestring.Length >= 2)
            {
                SHA512 sha = new SHA512Managed();
                // Because the hash covers the institution and installed version, a string valid
                // for one institution or program version fails for another.
                String txtvalid = settings.Institution + "LICENSE_SALT_PLACEHOLDER" + settings.InstalledVersion;

                String seperator = "";
                // Rejoins every field except the last with ':', so the hash covers the tier and
                // BIC exactly as written.
                for (int i = 0; i < (licensestring.Length - 1); i++)
                {
                    txtvalid += (seperator + licensestring[i]);
                    seperator = ":";
                }

                byte[] sg = sha.ComputeHash(Encoding.UTF8.GetBytes(txtvalid));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < sg.Length; i++)
                {
                    // Lowercase two-digit hex gives 128 characters for 64 bytes. Equals is
                    // case-sensitive, so an uppercase hash field does not match.
                    sb.Append(sg[i].ToString("x2"));
                }

                customizedCSS = "";
                String licPassedHash = sb.ToString();
                if (licensestring[licensestring.Length - 1].Equals(licPassedHash) == true)
                {
                    this.version = licensestring[0];

                    // A verified two-field string clears the BIC taken from AssociatedBIC. A
                    // three-field string replaces it with the second field.
                    licensedBIC = "";

                    if (licensestring.Length > 2)
                    {
                        licensedBIC = licensestring[1];
                    }

                }
            }

            // One specific BIC selects an alternative stylesheet name for the display.
            if (licensedBIC == "GENODEF1NOP")
            {
                customizedCSS = "formate_vr";
            }

            // Each case replaces the flags from reset() entirely rather than adding to them. An
            // unknown tier keeps the reset values.
            switch (version)
            {
                case "S1":
                    maxMitgliedCount = 10;
                    allowedFeatures = Features.AnyCreditorBIC;
                    break;
                case "M1":
                    maxMitgliedCount = 50;
                    allowedFeatures = Features.Lastschrift | Features.AnyCreditorBIC;
                    break;
                case "L1":
                    // int.MaxValue serves as "no limit" for the entry count.
                    maxMitgliedCount = int.MaxValue;
                    allowedFeatures = Features.Lastschrift | Features.Ueberweisung | Features.TransactionSelection | Features.InstructionPriority | Features.AnyCreditorBIC;
                    break;
                case "XL1":   // Lizenz ohne Batch modus
                    maxMitgliedCount = int.MaxValue;
                    allowedFeatures = Features.Lastschrift | Features.Ueberweisung | Features.AutomatikLastschrift | Features.TransactionSelection | Features.InstructionPriority | Features.AnyCreditorBIC;
                    break;
                case "XLB1": // Lizenz mit Batch modus
                    maxMitgliedCount = int.MaxValue;
                    allowedFeatures = Features.Lastschrift | Features.Ueberweisung | Features.AutomatikLastschrift | Features.TransactionSelection | Features.InstructionPriority | Features.BatchMode | Features.AnyCreditorBIC;
                    break;
                case "VLBIC": //Volumenlizenz
                    maxMitgliedCount = int.MaxValue;
                    allowedFeatures = Features.Lastschrift | Features.Ueberweisung | Features.TransactionSelection | Features.InstructionPriority;
                    break;
            }

            // Restrict any bic feature if licensed BIC was used.
            if (licensedBIC != "")
            {
                // Any non-empty licensed BIC removes AnyCreditorBIC whatever the tier.
                allowedFeatures = allowedFeatures & ~Features.AnyCreditorBIC;
            }
        }

        /// <summary>
        /// Maximum number of Lastschriften per document for the current tier.
        /// </summary>
        public int MaxMitgliedCount
        {
            get
            { return maxMitgliedCount; }
        }


        public string LicensedBIC
        {
            get
            { return licensedBIC; }
        }

        public string CustomizedCSS
        {
            get
            { return customizedCSS; }
        }

        public bool AllowUeberweisung
        {
            get { return (allowedFeatures & Features.Ueberweisung) != 0;  }
        }

        public bool AllowLastschrift
        {
            get { return (allowedFeatures & Features.Lastschrift) != 0;  }
        }

        public bool AllowTransactionSelection
        {
            get { return (allowedFeatures & Features.TransactionSelection) != 0;  }
        }

        public bool AllowAutomatikLastschrift
        {
            get { return (allowedFeatures & Features.AutomatikLastschrift) != 0;  }
        }

        public bool AllowInstructionPriority
        {
            get { return (allowedFeatures & Features.InstructionPriority) != 0; }
        }

        public bool AllowBatchMode
        {
            get { return (allowedFeatures & Features.BatchMode) != 0;  }
        }

        public bool AllowAnyCreditorBIC
        {
            get { return (allowedFeatures & Features.AnyCreditorBIC) != 0; }
        }
    }
}
