using System;
using System.IO;

namespace SEPAmacher
{
    /// <summary>
    /// Importer für ODS Dateien
    /// </summary>
    class ODSImporter
    {
        /// <summary>
        /// While this is false, createCSVFile always returns null, whatever the bootstrap did.
        /// </summary>
        private bool ooAvailable = false; //vorerst wird der Importer nicht benutzt

        private System.Collections.Generic.List<string> tempFiles = new System.Collections.Generic.List<string>();

        
        /// <summary>
        /// Konstruktor startet die OpenOffice Anbindung (UNO Bootstrap)
        /// </summary>
        public ODSImporter()
        {
            // Loads the UNO bridge by reflection; if the assembly or type is missing, construction
            // throws.
            object bootstrap = System.Reflection.Assembly
                               .Load("cli_cppuhelper")
                               .CreateInstance("uno.util.Bootstrap");
            Type[] noTypes = { };
            System.Reflection.MethodInfo bootstrapMethod = bootstrap.GetType().GetMethod("bootstrap", noTypes);
            object[] noArgs = { };
            bootstrapMethod.Invoke(bootstrap, noArgs);
        }

        /// <summary>
        /// clean the temporary directory
        /// </summary>
        ~ODSImporter()
        {
            deleteTempCSVFiles();
        }

        public void deleteTempCSVFiles()
        {
            foreach (string filename in tempFiles)
            {
                FileInfo fiCSV = new FileInfo(filename);
                if (fiCSV.Exists)
                    fiCSV.Delete();
            }
        }

        /// <summary>
        /// benutzt Openoffice???
        /// </summary>
        public Boolean available
        {
            get
            {
                return ooAvailable;
            }
        }

        private string generateUniqueTempFileName()
        {
            String folder;

            // Temp files go into the DTAUSmacher folder under the roaming application data
            // directory.
            folder = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\DTAUSmacher";
            System.IO.Directory.CreateDirectory(folder);

            int start = 1;
            string fileName;
            FileInfo fileInf;
            // Tries ~ooimp1.csv, ~ooimp2.csv and so on until one does not exist; the file is not
            // created, so two callers may get the same name.
            do
            {
                fileName = folder + @"/~ooimp" + start++ + ".csv";
                fileInf = new FileInfo(fileName);


            } while (fileInf.Exists);

            return fileName;
        }
        /// <summary>
        /// Erstellt eine CSV Datei aus einer ODS Datei
        /// </summary>
        /// <param name="srcFile">Der Dateiname der ODS Datei</param>
        /// <returns>Dateiname der CSV Datei</returns>
        public string createCSVFile(string srcFile)
        {
            if (!ooAvailable)
                return null;

            // Only a name is returned; the file is neither written nor added to the cleanup list.
            return generateUniqueTempFileName();
        }
    }
}
