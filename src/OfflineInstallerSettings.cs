/*
 * Holds the licence and institution data that goes into the installer package, serialized as XML
 * under the root element SEPASettings.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace SEPAmacher
{
    [XmlRoot("SEPASettings")]
    public class OfflineInstallerSettings
    {
        public String LicenseString;
        public String Cookie;
        public String Institution;
        public String AssociatedBIC;
        public bool InstitutionValidated;

        /// <summary>
        /// Any error while writing is swallowed, so a failed save leaves no file or a partial one
        /// without notice.
        /// </summary>
        public void saveTo(String dest)
        {
            try
            {
                XmlSerializer xmls = new XmlSerializer(typeof(OfflineInstallerSettings));
                TextWriter fileStrm = new StreamWriter(dest);
                xmls.Serialize(fileStrm, this);
                fileStrm.Close();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
