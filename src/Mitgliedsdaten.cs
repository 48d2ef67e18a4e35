using System;
using System.Xml.Serialization;
using System.Globalization;
using System.Text.RegularExpressions;


namespace SEPAmacher
{
    /// <summary>
    /// The member dataset managed in this module
    /// </summary>
    public class Mitgliedsdaten
    {
        /// <summary>
        /// The order of these values gives their integer codes, so reordering changes any stored or
        /// mapped numbers.
        /// </summary>
        public enum FIELD:int {NAME,VORNAME,IBAN,BIC,MANDAT,MANDATSDATUM,ERSTLASTSCHRIFT,LETZTLASTSCHRIFT,BETRAG,ZWECK,BLZ,KTO,
        E2E,TRANSAKTIONSTYP};


        /// <summary>
        /// Zahlungspflichtiger - Nachname
        /// </summary>
        public string Name;

        /// <summary>
        /// Zahlungspflichtiger - Vorname
        /// </summary>
        public string Vorname;

        /// <summary>
        /// Ende zu Ende Referenz
        /// </summary>
        public string E2E;

        /// <summary>
        /// IBAN des Zahlungspflichtigen
        /// </summary>
        public string IBAN;

        /// <summary>
        /// BIC des Zahlungspflichtigen
        /// </summary>
        public string BIC;

        private string mandat;

        /// <summary>
        /// Mandatsdatum der Form DD.MM.YYYY
        /// </summary>
        public string Mandatsdatum;

        /// <summary>
        /// Betrag in Cent des Betrags
        /// </summary>
        public string Betrag;

        /// <summary>
        /// Zahlungsgrund
        /// </summary>
        public string Zweck;

        /// <summary>
        /// Erstlastschriftsdatum der Form DD.MM.YYYY
        /// </summary>
        public string DatumErstLastschrift;

        /// <summary>
        /// Letztlastschriftsdatum der Form DD.MM.YYYY
        /// </summary>
        public string DatumLetztLastschrift;

        public string TransaktionsTyp;

        private bool deleted;

        /// <summary>
        /// Owning document whose mandate dictionary indexes this record by its mandate.
        /// </summary>
        private SEPAmacherMainDocument doc;

        private Boolean enabled = true;
 
        /// <summary>
        /// initialises all fields with empty values
        /// </summary>
        public Mitgliedsdaten()
        {
            Name = "";
            Vorname = "";
            E2E = "";
            IBAN = "";
            BIC = "";
            // Set through the property while doc is still null, so no dictionary update happens
            // during construction.
            Mandat = "";
            Mandatsdatum = "";
            DatumErstLastschrift = "";
            DatumLetztLastschrift = "";
            Betrag = "";
            Zweck = "";
            TransaktionsTyp = "";
        }

        /// <summary>
        /// The copy gets no document, so it is not registered in any mandate dictionary until
        /// setDoc is called.
        /// </summary>
        public Mitgliedsdaten(Mitgliedsdaten copyRec)
        {
            Mandat = copyRec.Mandat;
            Mandatsdatum = copyRec.Mandatsdatum;
            DatumErstLastschrift = copyRec.DatumErstLastschrift;
            DatumLetztLastschrift = copyRec.DatumLetztLastschrift;
            Betrag = copyRec.Betrag;
            IBAN = copyRec.IBAN;
            BIC = copyRec.BIC;
            Name = copyRec.Name;
            Vorname = copyRec.Vorname;
            E2E = copyRec.E2E;
            Zweck = copyRec.Zweck;
            Deleted = copyRec.Deleted;
            Enabled = copyRec.Enabled;
            TransaktionsTyp = copyRec.TransaktionsTyp;
        }

        /// <summary>
        /// converts BLZ and KTO to IBAN String
        /// </summary>
        /// <param name="blz">Bankleitzahl</param>
        /// <param name="kto">Kontonummer</param>
        /// <returns>IBAN-String</returns>
        public static string ConvertBLZKTO2IBAN(string blz, string kto)
        {
            try
            {
                decimal n;
                decimal check;

                // Builds BLZ(8) + account(10) + "131400", the digits for "DE00" moved to the end,
                // so mod 97 gives the check value. Negative or too long numbers or non-digits end
                // in the empty return.
                n = decimal.Parse(string.Format("{0:D8}{1:D10}131400", long.Parse(blz), long.Parse(kto)));

                // Check digits are 98 minus the remainder; a remainder of 96 gives 02, printed
                // with two digits.
                check = (98 - (n % 97));
                int checkForm = (int)check;

                return String.Format("DE{0:D2}{1:D8}{2:D10}", checkForm, long.Parse(blz), long.Parse(kto));

            }
            catch (Exception)
            {
                return ""; //couldn't convert
            }
        }

        /// <summary>
        /// Unregisters from the old document before registering with the new one, so a record is
        /// never indexed in two documents; null just detaches it.
        /// </summary>
        public void setDoc(SEPAmacherMainDocument doc)
        {
            if (this.doc != null)    
            {
              this.doc.removeFromMandatDictonary(this);
            }
            this.doc = doc;

            if (this.doc != null)    
            {
              this.doc.addToMandatDictonary(this);
            }
        }

        /// <summary>
        /// converts Blz and Kto to IBAN
        /// </summary>
        /// <param name="blz">Bankleitzahl</param>
        /// <param name="kto">Kontonummer</param>
        public void convertBLZKTO2IBAN(string blz,string kto)
        {
            IBAN = ConvertBLZKTO2IBAN(blz,kto);
        }

        /// <summary>
        /// Fails if mandat is null, which can only happen when the copied record had a null
        /// mandate.
        /// </summary>
        public string MandatUpper
        {
            get { return mandat.ToUpper(); }
        }
        public string Mandat
        {
            get { return mandat; }
            set 
            {
                // Removal must happen with the old value and adding with the new one, so the
                // dictionary key follows the mandate.
                if (doc != null) 
                    doc.removeFromMandatDictonary(this);
                mandat = value; 
                if (doc != null) 
                    doc.addToMandatDictonary(this);
               
            }
        }



        public Boolean Deleted
        {
            get {return deleted;}
            set {deleted = value;}
        }

        public Boolean Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public void set(Mitgliedsdaten.FIELD id, string val)
        {
            // Every whitespace character becomes a plain space before any field-specific cleanup.
            val = Regex.Replace(val, @"\s", " ");
            switch (id)
            {
                case Mitgliedsdaten.FIELD.NAME:

                    // Quotation marks and some symbols are dropped, and backquotes, accents and
                    // double quotes become an apostrophe.
                    val = Regex.Replace(val.Trim(), @"[„“^°#]", string.Empty); // gegen doppelte Anführungszeichen und a umkrängelt
                    Name = Regex.Replace(val, @"[`´""]", "'"); //wegen invalider Anführungszeichen
                    break;

                case Mitgliedsdaten.FIELD.VORNAME:

                    val = Regex.Replace(val.Trim(), @"[„“^°#]", string.Empty); // gegen doppelte Anführungszeichen und a umkrängelt
                    Vorname = Regex.Replace(val, @"[`´""]", "'"); //wegen invalider Anführungszeichen
                    break;

                case Mitgliedsdaten.FIELD.IBAN:
                    IBAN = Regex.Replace(val, @"\s", String.Empty);
                    IBAN = IBAN.ToUpper();
                    break;

                case Mitgliedsdaten.FIELD.BIC:
                    BIC = Regex.Replace(val, @"\s", String.Empty);
                    BIC = BIC.ToUpper();
                    break;

                case Mitgliedsdaten.FIELD.E2E:
                    E2E = val.Trim();
                    break;
                case Mitgliedsdaten.FIELD.TRANSAKTIONSTYP:
                    TransaktionsTyp = val.Trim();
                    break;


                case Mitgliedsdaten.FIELD.ZWECK:
                    Zweck = val.Trim();
                    break;

                case Mitgliedsdaten.FIELD.MANDAT:
                    Mandat = val.Trim();
                    break;

                case Mitgliedsdaten.FIELD.MANDATSDATUM:
                    setMandatsDatum(val);
                    break;

                case Mitgliedsdaten.FIELD.ERSTLASTSCHRIFT:
                    setErstLastSchriftDatum(val);
                    break;

                case Mitgliedsdaten.FIELD.LETZTLASTSCHRIFT:
                    setLetztLastSchriftDatum(val);
                    break;

                case Mitgliedsdaten.FIELD.BETRAG:
                    // Example: "1.234,56" drops the point to give 1234,56 which parses to 1234.56
                    // and stores "123456"; "1,234.56" drops the comma instead.
                    double d = 0;

                    //vorab Entfernung unerlaubter Delimiter
                    int point = val.IndexOf(".");
                    int comma = val.IndexOf(",");

                    if (point >= 0 && comma >= 0)
                    {
                        //point und comma
                        if (point > comma) //punkt als Dezimaltrennzeichen
                        {
                            while ((comma = val.IndexOf(',')) >= 0)
                                val = val.Remove(comma, 1); // a komma => komma nicht als 1000er Punkt deklariert
                        }
                        else //komma Dezimaltrennzeichen
                        {
                            while ((point = val.IndexOf('.')) >= 0)
                                val = val.Remove(point, 1); //emtfernen Tausendertrennzeichen 
                        }
                    }

                    val = val.Replace(".", ","); //im deutschen Sprachraum wird Dezimalkomma gebraucht
                    // Keeps only the leading digits (after spaces and currency signs) and at most two
                    // decimals, so "12,345" becomes 12,34 and text with no leading digits becomes empty.
                    val = Regex.Match(val, @"^[\s\p{Sc}]*([0-9]*(,[0-9]{0,2})?)").Groups[1].Value; //entferne alles was nach einem zuvielen Dezimaltrennzeichen kommt

                    NumberStyles style = NumberStyles.AllowDecimalPoint;
                    CultureInfo culture = CultureInfo.CreateSpecificCulture("de-DE"); //the culture for decimal comma
                    culture.NumberFormat.NumberDecimalSeparator = ",";
                    // An unparsable or empty value stores "0" cents, which isValidBetrag later
                    // rejects.
                    if (!double.TryParse(val, style, culture, out d))
                    {
                        d = 0;
                    }
                    Betrag = Math.Round(d * 100).ToString();
                    break;
                default:
                    break;
            }
        }
        

        /// <summary>
        /// converts the number of cents to a display format
        /// </summary>
        [XmlIgnore]
        public double BetragInEuro
        {
            get
            {
                double tmp = 0;
                // Parses with the current culture, unlike the de-DE parse in set; non-numeric text
                // gives 0.
                if (!double.TryParse(Betrag, out tmp))
                    return 0;

                return tmp/100;
            }
            set { Betrag = Math.Round(value * 100).ToString();}
        }

        /// <summary>
        /// converts the number of cents to a display format
        /// </summary>
        [XmlIgnore]
        public string StringBetragInEuro
        {
            get
            {
                double tmp = 0;
                // Non-numeric text such as a placeholder is shown unchanged instead of as 0.00.
                if (!double.TryParse(Betrag, out tmp))
                    return Betrag;

                return  (tmp / 100).ToString("0.00");
            }
        }

        /// <summary>
        /// True for an empty string, because no character fails the test.
        /// </summary>
        public static Boolean justContainsDigits(string text)
        {
            string valids = "0123456789";
            Boolean bValid = false;

            foreach (char c in text)
            {
                bValid = false;
                foreach (char valid in valids)
                    if (valid == c)
                    {
                        bValid = true;
                        break; //a valid char is found
                    }

                if (!bValid)
                    return false; //here one char is invalid
            } // foreach (char c in text)

            return true; //all chars are valid
        }

        /// <summary>
        /// False for an empty string or one made only of '0'.
        /// </summary>
        public static bool isNotZero(string text)
        {
            foreach (char c in text)
                if (c != '0')
                    return true;

            return false;
        }
       
        /// <summary>
        /// compares if two customers are same
        /// </summary>
        /// <param name="md">other Mitgliedsdaten</param>
        /// <returns>the results if same</returns>
        public bool isSame(Mitgliedsdaten md)
        {
            // Records with the same bank account count as the same payer; names are not compared.
            return  (md.BIC == this.BIC && md.IBAN == this.IBAN);
        }

        /// <summary>
        /// checks the name field if valid for a sepa transaction
        /// </summary>
        /// <returns>Is it Valid</returns>
        public bool isValidName()
        {
            Max70Text name = new Max70Text(Name);
            return name.isValid();
        }

        /// <summary>
        /// checks the vorname field if valid for a sepa transaction
        /// </summary>
        /// <returns>Is it Valid</returns>
        public bool isValidVorname()
        {
            Max70Text name = new Max70Text(Vorname);
            // An empty first name is allowed even if the text check would reject it.
            return ((Vorname.Length == 0) || name.isValid());
        }

        /// <summary>
        /// checks the e2e field if valid for a sepa transaction
        /// </summary>
        /// <returns>Is it Valid</returns>
        public bool isValidE2E()
        {
            RestrictedIdentificationSEPA1 e2e = new RestrictedIdentificationSEPA1(E2E);
            return ((E2E.Length == 0) || e2e.isValid());
        }

        public bool isValidTransaktionsTyp()
        {
            return (TransaktionsTyp== "CORE" || TransaktionsTyp == "COR1" || TransaktionsTyp == "B2B");
        }

        /// <summary>
        /// checks the zweck field if valid for a sepa transaction
        /// </summary>
        /// <returns>Is it Valid</returns>
        public bool isValidZweck()
        {
          Max140Text zweck = new Max140Text(Zweck);
          return zweck.isValid();
        }

        /// <summary>
        /// For a transfer the mandate checks are skipped; for a debit doc must not be null, because
        /// its unique-mandate setting is read.
        /// </summary>
        public bool isValidSEPA(Boolean ueberweisung, SEPAmacherMainDocument doc)
        {
            return 
            (
                isValidName() &&
                isValidVorname() &&
                isValidE2E() && 
                isValidIBAN() && 
                isValidBIC() && 
                isValidBetrag() &&
                isValidZweck() &&
                (ueberweisung || (isValidMandat(doc.checkUniqueMandat) && isValidMandatsdatum()))
            );
        }

        /// <summary>
        /// prüft ob die IBAN eine gültige IBAN ist und wenn doc.useOnlyGermanBankRecords aktiv ist, dann muss IBAN einer Deutschsprachigen Bank entsprechen
        /// </summary>
        /// <returns>Is it Valid</returns>
        public bool isValidIBAN()
        {
            if (!(new IBAN2007Identifier(IBAN).isValid()))
                return false;

            // IBAN and BIC checks read the record's own doc field and fail when no document is
            // set.
            if (!doc.useOnlyGermanBankRecords)
                return true;

            // Only German IBANs are checked against the bank code list; foreign ones pass once
            // well formed.
            if (!IBAN2007Identifier.isGerman(IBAN))
                return true;

            return BLZChecker.ExistsBLZ(this.BLZ); // deutsches Land, die BLZ muss gefunden werden
        }

        /// <summary>
        /// prüft ob die IBAN eine gültige BIC ist und wenn doc.useOnlyGermanBankRecords aktiv ist, dann muss BIC einer Deutschsprachigen Bank entsprechen
        /// </summary>
        /// <returns>Is it Valid</returns>
        public bool isValidBIC()
        {
            BICIdentifier bicChecker = new BICIdentifier(BIC);
            
            // An empty BIC passes the format check and is only rejected when German banks are
            // required.
            if ((BIC != "") && !bicChecker.isValid())
                return false;

            if (!doc.useOnlyGermanBankRecords)
                return true;

            if (BIC == "")
                return false; //der Anwender will da aber eine BIC dort drin haben.

            if (!BICIdentifier.isGerman(BIC))
                return true;


            return BLZChecker.ExistsBIC(this.BIC); //A deutschsprachige Bank muss in der Liste sein
        }

        /// <summary>
        /// checks the mandat field if valid for a sepa transaction
        /// </summary>
        /// <returns>Is it Valid</returns>
        public bool isValidMandat(Boolean checkForUnique)
        {
            if (!(new RestrictedIdentificationSEPA2(Mandat).isValid()))
                return false;

            if (!checkForUnique)
                return true;

            //or der Anwender will eine einzigartige Referenz
            if (doc == null) 
                return false;

            return doc.isUniqueMandat(this);
        }

        /// <summary>
        /// looks if it fits to yyyy-mm-dd and stores as dd.mm.yyyy
        /// </summary>
        /// <param name="newDate">eg: 2013-03-16</param>
        public void setMandatsDatum(String newDate)
        {
            int year, month, day;
            if (ISODate.isValidDate(newDate, out year, out month, out day))
            {
                Mandatsdatum = String.Format("{0:D2}.{1:D2}.{2:D4}", day, month, year);

            }
            else
            {
                // Text that is not an ISO date is kept as typed so the hint texts can report it.
                Mandatsdatum = newDate;
            }
        }

        /// <summary>
        /// checks the mandatsdatum field if valid for a sepa transaction
        /// </summary>
        /// <returns>Is it Valid</returns>
        public bool isValidMandatsdatum()
        {
            if (!ISODate.isValidDate(Mandatsdatum))
                return false;

            DateTime tmp = new DateTime();

            // The format check alone does not prove a real date; the stored date is day first, so it
            // is read as a German date whatever the culture.
            return DateTime.TryParse(Mandatsdatum, CultureInfo.GetCultureInfo("de-DE"), DateTimeStyles.None, out tmp);
        }

        /// <summary>
        /// checks the ErstLastSchriftDatum field if valid for a sepa transaction
        /// </summary>
        /// <returns>Is it Valid</returns>
        public bool isValidErstLastSchrift()
        {
            if (DatumErstLastschrift.Length == 0)
                return true; // OK - ist leer, alles bestens

            //Wenn das Feld nicht leer ist, muss die Form stimmen
            if (!ISODate.isValidDate(DatumErstLastschrift))
                return false;

            DateTime tmp = new DateTime();

            return DateTime.TryParse(DatumErstLastschrift, CultureInfo.GetCultureInfo("de-DE"), DateTimeStyles.None, out tmp);
        }


        /// <summary>
        /// checks the DatumLetztLastschrift field if valid for a sepa transaction
        /// </summary>
        /// <returns>Is it Valid</returns>
        public bool isValidLetztLastSchrift()
        {
            if (DatumLetztLastschrift.Length == 0)
                return true; // OK - ist leer, alles bestens

            //Wenn das Feld nicht leer ist, muss die Form stimmen
            if (!ISODate.isValidDate(DatumLetztLastschrift))
                return false;

            DateTime tmp = new DateTime();

            return DateTime.TryParse(DatumLetztLastschrift, CultureInfo.GetCultureInfo("de-DE"), DateTimeStyles.None, out tmp);
        }

        /// <summary>
        /// looks if it fits to yyyy-mm-dd and stores as dd.mm.yyyy
        /// </summary>
        /// <param name="newDate">eg: 2013-03-16</param>
        public void setErstLastSchriftDatum(String newDate)
        {
            int year, month, day;
            if (ISODate.isValidDate(newDate, out year, out month, out day))
            {
                DatumErstLastschrift = String.Format("{0:D2}.{1:D2}.{2:D4}", day, month, year);

            }
            else
            {
                DatumErstLastschrift = newDate;

            }
        }

        /// <summary>
        /// looks if it fits to yyyy-mm-dd and stores as dd.mm.yyyy
        /// </summary>
        /// <param name="newDate">eg: 2013-03-16</param>
        public void setLetztLastSchriftDatum(String newDate)
        {
            int year, month, day;
            if (ISODate.isValidDate(newDate, out year, out month, out day))
            {
                DatumLetztLastschrift = String.Format("{0:D2}.{1:D2}.{2:D4}", day, month, year);

            }
            else
            {
                DatumLetztLastschrift = newDate;

            }
        }


        public void setVerifiedBetrag(string newBetrag)
        {
            double value = 0;
            if (double.TryParse(newBetrag, out value))
            {
                // Rounds to whole cents; values beyond the int range throw OverflowException.
                Betrag = Convert.ToInt32(value * 100).ToString();
            }
            else
            {
                Betrag = newBetrag; //valid eg Zulatung
            }
        }

        /// <summary>
        /// checks the betrag field if valid for a sepa transaction
        /// </summary>
        /// <returns>Is it Valid</returns>
        public bool isValidBetrag()
        {
            int i;
            bool isInt = int.TryParse(this.Betrag, out i);

            // Only a positive whole number of cents is valid, so a sign, decimals or "0" fail.
            return (justContainsDigits(Betrag) && (this.Betrag.Length > 0) && isInt && (i > 0));
        }

        /// <summary>
        /// gets the BLZ field from the IBAN field
        /// </summary>
        [XmlIgnore]
        public string BLZ
        {
            get
            {
                // Both BLZ and KTO are read from the IBAN; their setters do nothing and exist only
                // to name the members.
                return IBAN2007Identifier.GetBLZ(IBAN);
            }
            private set
            { }
        }

        /// <summary>
        /// gets the KTO field from the IBAN field
        /// </summary>
        [XmlIgnore]
        public string KTO
        {
            get
            {
                return  IBAN2007Identifier.GetKTO(IBAN);
            }
            private set
            { }
        }

        /// <summary>
        /// Gibt einen Hinweistext zum Feld Name aus
        /// </summary>
        /// <returns>Hinweistext</returns>
        public string getNameInfoString()
        {
            if (!isValidName())
                return "Für den Namen sind nur 70 Zeichen erlaubt:a-z A-Z äöüÄÖÜéèçÇß 0-9 +?/-:().,' %&$* und Leerzeichen!";
            else
                return "";
        }

        /// <summary>
        /// Gibt einen Hinweistext zum Feld Vorname aus
        /// </summary>
        /// <returns>Hinweistext</returns>
        public string getVornameInfoString()
        {
            if (!isValidVorname())
                return "Für den Vornamen sind nur 70 Zeichen erlaubt:a-z A-Z äöüÄÖÜéèçÇß 0-9 +?/-:().,' %&$* und Leerzeichen!";
            else
                return "";
        }

        /// <summary>
        /// Gibt einen Hinweistext zum Feld E2E aus
        /// </summary>
        /// <returns>Hinweistext</returns>
        public string getE2EInfoString()
        {
            if (!isValidE2E())
                return "Für den Ende zu Ende Identifikation sind nur 35 Zeichen erlaubt:A-Z a-z 0-9 + ?/-:.,'\\ und Leerzeichen!";
            else
                return "";
        }

        /// <summary>
        /// Gibt einen Hinweistext zum Feld Zweck aus
        /// </summary>
        /// <returns>Hinweistext</returns>
        public string getZweckInfoString()
        {
            if (!isValidZweck())
                return "Für den Verwendungszweck sind nur 140 Zeichen erlaubt:a-z A-Z äöüÄÖÜéèçÇß 0-9 +?/-:().,' %&$* und Leerzeichen!";
            else
                return "";
        }

        /// <summary>
        /// Gibt einen Hinweistext zum Feld Mandatsdatum aus
        /// </summary>
        /// <returns>Hinweistext</returns>
        public string getMandatsdatumInfoString()
        {
            if (!ISODate.isValidDate(Mandatsdatum))
                return "Das Mandatsdatum muss ein Datum der Form 01.03.2013 oder 2013-03-01 sein";
            else
                if (!isValidMandatsdatum())
                    return "Das Mandatsdatum ist kein gültiges Datum";
                

            return "";
        }

        /// <summary>
        /// Gibt einen Hinweistext zum Feld ErstLastSchrifts Datum aus
        /// </summary>
        /// <returns>Hinweistext</returns>
        public string getErstLastSchriftInfoString()
        {
            if (DatumErstLastschrift.Length==0)
              return "Zu diesem Datensatz wurde noch kein Einzug getätigt.Der Datensatz wird nur in die Auführungssart \"Erstlastschrift\" oder \"Einzellastschrift\" einbezogen.";
            else if (!ISODate.isValidDate(DatumErstLastschrift))
              return "Das Erstlastschriftsdatum muss ein Datum der Form 01.03.2013 oder 2013-03-01 sein.";
            else if (!isValidErstLastSchrift())
                return "Das Erstlastschriftsdatum ist kein gültiges Datum.";

            return "";
        }

        /// <summary>
        /// Gibt einen Hinweistext zum Feld Letzt LastSchrifts Datum aus
        /// </summary>
        /// <returns>Hinweistext</returns>
        public string getLetztLastSchriftInfoString()
        {
            if (DatumLetztLastschrift.Length == 0)
                return "Ist hier ein Datum gegeben, wird der Datensatz nur in der Auführungssart \"Letztlastschrift\" wenn das Datum mit dem Ausführungsdatum übereinstimmt";
            else if (!ISODate.isValidDate(DatumLetztLastschrift))
                return "Das Letztlastschriftsdatum muss ein Datum der Form 01.03.2013 oder 2013-03-01 sein.";
            else if (!isValidLetztLastSchrift())
                return "Das Letztlastschriftsdatum ist kein gültiges Datum.";

            return "";
        }

        /// <summary>
        /// Gibt einen Hinweistext zum Feld Mandat aus
        /// </summary>
        /// <returns>Hinweistext</returns>
        public string getMandatInfoString()
        {
            // The uniqueness hint comes first, so a duplicate mandate shows that message even if
            // its format is also wrong.
            if (doc.checkUniqueMandat && !doc.isUniqueMandat(this))                  
            {
                return "Das Mandat muss eine eindeutige Kennzeichnung sein!";
            }

            if (!isValidMandat(false))
                return "Für das Mandat sind nur 35 Zeichen erlaubt:a-z A-Z 0-9 +?/-:().,' keine Leerzeichen!";
            else
                return "";
        }

        /// <summary>
        /// Gibt einen Hinweistext zum Feld der IBAN aus
        /// </summary>
        /// <returns>Hinweistext</returns>
        public string getBankInfoStringByIBAN()
        {
            IBAN2007Identifier checkIBAN = new IBAN2007Identifier(IBAN);
            if (!checkIBAN.isValid())
                return "Unbekannte Bank - Prüfen Sie die Schreibweise";

            string country;

            if (!IBAN2007Identifier.isGerman(IBAN))
            {
                country = CountryInfo.SafeNameByIBAN(IBAN);
                return "Bank aus " + country;
            }
            else
            {
                if (!BLZChecker.ExistsBLZ(BLZ))
                return "Unbekannte Bank - Prüfen Sie die IBAN";
            }

            // Reached only for a German IBAN whose bank code exists, so the lookup finds an entry.
            return BLZChecker.GetByBLZ(BLZ).KurzBez;
        }

        /// <summary>
        /// Gibt einen Hinweistext zum Feld BIC aus
        /// </summary>
        /// <returns>Hinweistext</returns>
        public string getBankInfoStringByBIC()
        {
            BICIdentifier bicIdentifier = new BICIdentifier(BIC);
            if (!bicIdentifier.isValid())
                return "Ungültige BIC - Prüfen Sie die Schreibweise";


            string country;

            if (!BICIdentifier.isGerman(BIC))
            {
                country = CountryInfo.SafeNameByBIC(BIC);
                return "Bank aus " + country;
            }
            else
            {
                if (!BLZChecker.ExistsBIC(BIC))
                    return "Unbekannte Bank - Prüfen Sie die BIC";
            }

            // Reached only for a German BIC found in the list, so the lookup finds an entry.
            return BLZChecker.GetByBIC(BIC).KurzBez;
        }




    }


}
