/*
 * Appends a text line to a log file on the desktop, only while the static flag is set.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace SEPAmacher
{
    class LogFile
    {
        public static bool enableLog = false; //set this true to debug the program output is to Desktop\sepamacher.log

        public static void logDataToDesktop(string name)
        {
            if (enableLog)
            {
                // Append mode creates the file if it is missing; each call opens and closes it
                // again.
                using (FileStream file = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\sepamacher.log", FileMode.Append))
                {
                    StreamWriter sw = new StreamWriter(file);
                    sw.WriteLine(name);
                    sw.Close();
                }
            }
        }
    }
}
