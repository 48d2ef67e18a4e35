/*
 * Saves and loads the program's main document as an OPC package (System.IO.Packaging) and imports
 * legacy DTAUS ".dtam" files into that model. The package holds one main XML part and one XML part
 * per history entry. Each history entry is linked from the main part by a relationship, and its
 * part name ends in the CLR type name that readDoc later resolves through Type.GetType.
 * readDocSafe is the entry point for opening files: it picks between import and package read and
 * falls back from one to the other. writeDoc always rebuilds the package in a temporary file and
 * then swaps it into place.
 */
using System;
using System.IO.Packaging;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace SEPAmacher
{
    public class SEPAmacherDocumentFactory
    {
        const string PackageMainPath = @"content/sepam1.xml";
        const string PackageHistoryPath = @"history/";

        /// <summary>
        /// These relationship type strings are stored in the package and compared on read, so
        /// changing them makes existing files lose their history links.
        /// </summary>
        const string SEPAMRelationshipType = "http://www.talremex.net/SEPAmacher/sepam";
        const string SEPAHistoryRelationshipType = "http://www.talremex.net/SEPAmacher/history";

        // The doc must already exist -> here we can read the type SEPAmacherMainDocument as an instance and not only as the type descriptor
        private static SEPAmacherMainDocument readDoc(string path, SEPAmacherMainDocument doc)
        {
            // The path is set on the caller's instance, not on the deserialized result, so
            // readDocSafe sets docPath again on the document it gets back.
            doc.docPath = path;
            SEPAmacherMainDocument returnDoc = null;
            //Open package
            using (Package package = Package.Open(path, System.IO.FileMode.Open))
            {
                //Load the main part      
                Uri targetUri = PackUriHelper.CreatePartUri(new Uri(PackageMainPath, UriKind.Relative));
                PackagePart packagePart = package.GetPart(targetUri);
                try
                {
                    //Deserialize the part stream back to an object
                    XmlSerializer xmlPartDeserializer = new XmlSerializer(doc.GetType());
                    XmlReader xmlReader = new XmlTextReader(packagePart.GetStream()) { XmlResolver = null };
                    // If CanDeserialize rejects the root element, returnDoc stays null and no
                    // history is read.
                    if (xmlPartDeserializer.CanDeserialize(xmlReader))
                    {
                        returnDoc = (SEPAmacherMainDocument)xmlPartDeserializer.Deserialize(xmlReader);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                if (returnDoc != null) // main doc gelesen -> dann auch die History einlesen
                {
                    // Relationships belong to the main part and hold paths relative to "content/",
                    // so resolving them against "/" gives absolute part URIs such as
                    // "/history/3.SEPAmacher.X".
                    foreach (PackageRelationship packageRelationship in
                                    packagePart.GetRelationshipsByType(SEPAHistoryRelationshipType))
                    {
                        //The part consists of its relative URI, you reconstruct it with this helper method
                        Uri partUri = PackUriHelper.ResolvePartUri(
                            new Uri("/", UriKind.Relative), packageRelationship.TargetUri);
                        PackagePart documentPart = package.GetPart(partUri);

                        // The type name is taken as the last two dot-separated segments, which
                        // matches writeDoc's naming. For example, "/history/3.SEPAmacher.X" splits
                        // into ["/history/3", "SEPAmacher", "X"] and gives "SEPAmacher.X". Type
                        // names with more or fewer dots do not round-trip.
                        string[] urisegments = partUri.ToString().Split('.');
                        string partTypeName = "";
                        if (urisegments.Length > 0)
                        {
                            partTypeName = urisegments[urisegments.Length - 2] + "." + urisegments[urisegments.Length - 1];
                        }

                        //Deserialize the document part and add it to the history
                        try
                        {
                            // Type.GetType without an assembly name searches only the calling
                            // assembly and mscorlib. The SEPAFile check stops the part from
                            // choosing an arbitrary type to deserialize.
                            Type historyType = Type.GetType(partTypeName);
                            if (historyType == null || !typeof(SEPAFile).IsAssignableFrom(historyType))
                            {
                                throw new InvalidOperationException("Unsupported history part type: " + partTypeName);
                            }
                            XmlSerializer xmlHistoryDeserializer = new XmlSerializer(historyType);
                            XmlReader xmlHistoryReader = new XmlTextReader(documentPart.GetStream()) { XmlResolver = null };
                            SEPAFile file = (SEPAFile)xmlHistoryDeserializer.Deserialize(xmlHistoryReader);
                            returnDoc.SEPAFileList.Add(file);
                        }
                        catch (Exception ex)
                        {
                            // A failing history part is reported and skipped, and the loop carries
                            // on with the remaining parts.
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
            return returnDoc;
        }

        public static bool writeDoc(SEPAmacherMainDocument doc)
        {
            if (doc.docPath == null)
                return false;
            // Prepared records are removed from the document object itself before it is
            // serialized, so they are gone from memory as well as from the file.
            doc.deletePreparedRecords();
            try
            {
                string path = doc.docPath;
                // The package is rebuilt from scratch in a new file beside the document, which
                // replaces the document only once it is written completely; the PartExists check
                // below then never finds a part.
                System.IO.File.Delete(path + ".tmp");
                Uri mainPartUri = PackUriHelper.CreatePartUri(new Uri(PackageMainPath, UriKind.Relative));
                using (Package package = Package.Open(path + ".tmp", System.IO.FileMode.OpenOrCreate))
                {
                    if (package.PartExists(mainPartUri))
                    {
                        package.DeletePart(mainPartUri);
                    }
                    //Create the new main part
                    PackagePart mainPart = package.CreatePart(mainPartUri, System.Net.Mime.MediaTypeNames.Text.Xml, CompressionOption.SuperFast);
                    //Serialize the stream to disk
                    XmlSerializer xmlPartSerializer = new XmlSerializer(doc.GetType());
                    // The main part is written with the runtime type of doc, which readDoc matches
                    // by building its serializer from the instance it is given.
                    xmlPartSerializer.Serialize(mainPart.GetStream(), doc);
                   
                    //Relationship Main
                    package.CreateRelationship(mainPart.Uri, TargetMode.Internal, SEPAMRelationshipType);
                    // History table
                    for (int k = 0; k < doc.SEPAFileList.Count; k++)
                    {
                        SEPAFile sepaFile = doc.SEPAFileList[k];
                        //Create the document part name 
                        string documentPartName = sepaFile.id.ToString() + "." + sepaFile.GetType().FullName;
                        Uri documentDetailsUri = PackUriHelper.CreatePartUri(new Uri(PackageHistoryPath + documentPartName, UriKind.Relative));
                        PackagePart documentPart = package.CreatePart(documentDetailsUri, System.Net.Mime.MediaTypeNames.Text.Xml, CompressionOption.SuperFast);

                        //Serialize the document part and save it to disk
                        XmlSerializer xmlSerializerDocument = new XmlSerializer(sepaFile.GetType());
                        xmlSerializerDocument.Serialize(documentPart.GetStream(), sepaFile);
                        // The relationship URI is relative to the main part's folder "content/",
                        // so "../" points to the sibling "history/" folder.
                        mainPart.CreateRelationship(new Uri(@"../history/" + documentPartName, UriKind.Relative), TargetMode.Internal, SEPAHistoryRelationshipType);
                    }
                }
                // The original file is replaced only after the package has been disposed and
                // flushed. If any earlier step throws, the original stays untouched and the method
                // returns false.
                System.IO.File.Delete(path);
                System.IO.File.Move(path + ".tmp", path);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }

        private static SEPAmacherMainDocument importDTAUSFile(string path)
        {
            // A null result from the legacy reader means the file could not be read as DTAUS, and
            // the import gives up.
            DTAus.DTAUSDocument1 dtadoc = DTAus.DTAUSDocument1.readDoc(path, new DTAus.DTAUSDocument1());
            if (dtadoc == null)
                return null;
            SEPAmacherMainDocument returnDoc = new SEPAmacherMainDocument(true);
            returnDoc.ausfuehrDatum = dtadoc.ausfuehrDatum;
            returnDoc.Name = dtadoc.Name; 
            // The BIC for the ordering account is taken from the first bank-code entry. For
            // members it is set only when GetUniqueByBLZ returns an entry.
            returnDoc.IBAN = Mitgliedsdaten.ConvertBLZKTO2IBAN(dtadoc.BLZ, dtadoc.Kto);
            returnDoc.TransactionType = dtadoc.TransactionType;
            BLZChecker.BLZData bld = null;
            if (BLZChecker.ExistsBLZ(dtadoc.BLZ))
                bld = BLZChecker.GetByBLZ(dtadoc.BLZ).first();
            if (bld != null)
                returnDoc.BIC = bld.BIC;

            foreach (DTAus.Mitgliedsdaten md in dtadoc.Mitgliederliste)
            {
                SEPAmacher.Mitgliedsdaten mit = new SEPAmacher.Mitgliedsdaten();
                mit.Name = md.Name;
                mit.Vorname = md.Vorname;
                mit.Zweck = md.Zweck;
                mit.Betrag = md.Betrag;
                mit.convertBLZKTO2IBAN(md.BLZ, md.Konto);
                bld = BLZChecker.GetUniqueByBLZ(md.BLZ);
                if (bld != null)
                    mit.BIC = bld.BIC;

                returnDoc.addMitglied(mit);
            }
            // Swaps the ending "dtam" for "sepam", so saving an imported file writes a new .sepam
            // file beside the legacy file, e.g. "club.dtam" becomes "club.sepam".
            path = Regex.Replace(path, @"(?<=.)dtam$", "sepam");
            returnDoc.docPath = path;
            return returnDoc;
        }

        /// <summary>
        /// Returns 1 when a legacy file was imported and 2 otherwise, including after a failure, in
        /// which case sepadoc is null.
        /// </summary>
        public static int readDocSafe(string path, out SEPAmacherMainDocument sepadoc)
        {
            sepadoc = null;
            try
            {
                // The pattern is unanchored and case sensitive, so it matches "\.dtam" anywhere in
                // the path, including "a.dtam.bak".
                Regex rgx1 = new Regex(@".*\.dtam");
                if (rgx1.IsMatch(path))
                {
                    // If the import returns null, the file is still tried as a package below.
                    sepadoc = importDTAUSFile(path);
                    if (sepadoc != null)
                    {
                        return 1;
                    }
                }
                sepadoc = new SEPAmacherMainDocument();
                // Exceptions from Package.Open propagate out of readDoc into the catch below, so a
                // file that is not a package skips the second import attempt.
                sepadoc = SEPAmacherDocumentFactory.readDoc(path, sepadoc);
                if (sepadoc == null)
                {
                    // This covers legacy files that lack the ".dtam" ending but whose package read
                    // gave no document.
                    sepadoc = importDTAUSFile(path);
                    if (sepadoc != null)
                    {
                        return 1;
                    }
                }
                sepadoc.docPath = path;
                // afterRead runs only after docPath is set, and only on documents loaded from a
                // package, never on imported ones.
                sepadoc.afterRead();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                sepadoc = null;
            }
            return 2;
        }
 
    }

    /// <summary>
    /// Links one member field id to the header labels that can name it in a sample file.
    /// </summary>
    public class ColumnDescription
    {
       public string[] labels;
       public Mitgliedsdaten.FIELD id;
       /// <summary>
       /// Not set by any code in this class.
       /// </summary>
       public bool used;
        
        public ColumnDescription(Mitgliedsdaten.FIELD id, params string[] labels)
        {
            this.id = id;
            this.labels = labels;
        }
        /// <summary>
        /// bestimme den Index - welche Spalte haben wir in der Beispieldatei
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public int getIndex(string val)
        {
            // Only val is lowercased, so labels must already be lowercase to match. The result is
            // the position of the first matching label within labels, not a column number. For
            // example, labels ("name", "nachname") and val "Nachname" give 1. If nothing matches,
            // the method returns -1.
            val = val.ToLower();

            int i = -1;
            foreach (string lbl in labels)
            {
                i++;
                if (lbl == val)
                    return i;
            }
            return -1; // opps, something's wrong here!
        }
    } // end public class
}
