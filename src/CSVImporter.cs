/*
 * Guesses a delimited text file's format from its content: the separator, whether fields are
 * quoted, the number of columns, and whether the text is in a Windows ANSI code page rather than
 * UTF-8. analyse reads lines from the top until one gives a clear answer and stores it in the
 * public fields, which keep their defaults until then. isAnsiCodePage opens the file separately,
 * so the two calls can come in either order.
 */
using System;
using System.IO;
using System.Text;

namespace SEPAmacher
{
    class CSVImporter
    {
        private String filePath;
        public char separator;
        public bool quotes;
        public int columnCount;
        public CSVImporter(String filepath)
        {
            filePath = filepath;
        }
        /// <summary>
        /// Returns -1 at end of file, 0 when no single separator type is most frequent on the line,
        /// and 1 after storing its findings in the fields.
        /// </summary>
        private int analyseNextLine(StreamReader file)
        {
            String curLine = file.ReadLine();
            if (curLine == null)
            {
                return -1;
            }
            int quoteCount = 0;
            foreach (char c in curLine)
                if (c == '"') quoteCount++;
            // Quotes count only when they pair up; an odd count turns quote tracking off for the
            // line, so separators are not hidden inside an unclosed quote.
            bool bquotes = quoteCount > 0 && (quoteCount % 2) == 0;
            int semis = 0;
            int commas = 0;
            int tabs = 0;
            int puncts = 0;
            bool within_quotes = false;
            // Counts characters since the last separator outside quotes; quote characters
            // themselves are not counted.
            int lastSeparator = 0;
            foreach(var c in curLine)
            {
                if (bquotes && c == '"')
                {
                    within_quotes = !within_quotes;
                }
                else if (!within_quotes)
                {
                    if (c == ',') { commas++; lastSeparator = 0; }
                    else if (c == '\t') { tabs++; lastSeparator = 0; }
                    else if (c == ';') { semis++; lastSeparator = 0; }
                    else lastSeparator++;
                }
                else
                {
                    lastSeparator++;
                }
            }
            // Columns are the chosen separators plus one trailing field if it has content: "a;b;c"
            // gives 2 + 1 = 3, while "a;b;" gives 2.
            int colCount = (lastSeparator > 0 ? 1 : 0);
            char separator = '\0';
            // Strict comparisons make a tie, such as two commas and two semicolons, return 0 so
            // the next line decides; puncts stays zero, so a line without any separator also
            // returns 0.
            if (semis > commas && semis > tabs && semis > puncts)
            {
                separator = ';';
                colCount += semis;
            }
            else if (commas > semis && commas > tabs && commas > puncts)
            {
                separator = ',';
                colCount += commas;
            }
            else if (tabs > semis && tabs > commas && tabs > puncts)
            {
                separator = '\t';
                colCount += tabs;
            }
            else
                return 0;
            // The fields change only here, so a line that decides nothing leaves earlier values in
            // place.
            this.separator = separator;
            this.quotes = bquotes;
            this.columnCount = colCount;
            return 1;
        }
        public void analyse()
        {
            // Skips lines that return 0 and stops at the first clear result or at end of file; if
            // no line decides, the defaults remain.
            using (StreamReader file = new StreamReader(filePath))
            {
                while (analyseNextLine(file) == 0) ;
                file.Close();
            }
        }
        /// <summary>
        /// Decodes the file twice, once as code page 1250 and once with StreamReader's default
        /// UTF-8, and counts umlauts in each. A UTF-8 umlaut read as 1250 becomes two other
        /// characters, while a lone 1250 umlaut byte before a plain letter is not valid UTF-8. The
        /// decoding that yields more umlauts wins, and a tie, including none at all, gives false.
        /// </summary>
        public bool isAnsiCodePage ()
        {
            int umlautsReadAsAnsi = 0;
            // FileShare.Read lets the check open the file while others are only reading it.
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (StreamReader file = new StreamReader(fs, Encoding.GetEncoding(1250)))
                {
                    string curLine;
                    while ((curLine = file.ReadLine()) != null)
                    {
                        
                        foreach (char c in curLine)
                        {
                            switch (c)
                            {
                                case 'Ä':
                                case 'Ö':
                                case 'Ü':
                                case 'ä':
                                case 'ö':
                                case 'ü':
                                    {
                                        umlautsReadAsAnsi++;
                                        break;
                                    }
                            }
                        }
                    }
                    file.Close();
                }
            }
            int umlautsReadAsUTF8 = 0;
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (StreamReader file = new StreamReader(fs))
                {
                    string curLine;
                    while ((curLine = file.ReadLine()) != null)
                    {
                        foreach (char c in curLine)
                        {
                            switch (c)
                            {
                                case 'Ä':
                                case 'Ö':
                                case 'Ü':
                                case 'ä':
                                case 'ö':
                                case 'ü':
                                    {
                                        umlautsReadAsUTF8++;
                                        break;
                                    }
                            }
                        }
                    }
                    file.Close();
                }
            }
            return umlautsReadAsAnsi > umlautsReadAsUTF8;
        }
    }
}
