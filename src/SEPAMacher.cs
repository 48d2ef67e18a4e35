/*
 * Builds SEPA direct-debit batches and checks finished XML files against a schema.
 * SEPAFileLastSchrift.Create reads the creditor settings and member list from the main document
 * and keeps only the members that fit the chosen debit type and collection date. It wraps each
 * kept member in an EinzelLastschrift, adds it to a new SammelLastschrift and then fills in the
 * count and control sum. Validator reports any load or schema error in a message box and returns
 * false.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace SEPAmacher
{
  /// <summary>
  /// Base for a bulk order: header values come back as strings, isLastschrift is false unless
  /// overridden, and writeLogFile only writes a notice unless overridden.
  /// </summary>
  public abstract class SammelAuftrag
  {
    public abstract string getTypeName();

    public abstract string getCreationTime();
    public abstract string getInitiationDate();
    public abstract string getInitiatorName();
    public abstract string getInitiatorBIC();
    public abstract string getInitiatorIBAN();
    public abstract string getControlSum();
    public abstract string getTransactionCount();

    public virtual bool isLastschrift() {
      return false;
    }

    public virtual void writeLogFile(TextWriter writer, SEPAFile file) {
      writer.WriteLine("Keine Logfile Routine für diese Verfahrensart implementiert! Wenden Sie sich an talremex!");
    }
  }


  public class Validator {

    /// <summary>
    /// Diese Routine zum Validieren des XML-Dokuments benutzt als Parameter den Pfad zum XML-Schema.
    /// </summary>
    /// <param name="XSD">Pfad zum gewünschen XML Schema.</param>
    /// <param name="XML">Pfad zu dem zu analysierenden XML-Dokument.</param>
    public static bool validate(string XSD, string XML)
    {
      Console.WriteLine("XML Dokument validierung gegen ein Schema gestartet...");
      Console.WriteLine("XML Schema: " + XSD);
      Console.WriteLine("XML Dokument: " + XML);
      XmlReaderSettings settings = new XmlReaderSettings();
      // Passing null as the namespace makes the schema set use the schema's own target namespace.
      settings.Schemas.Add(null, XSD);
      settings.ValidationType = ValidationType.Schema;
      
      XmlDocument document = new XmlDocument();
      try
      {
        // No ValidationEventHandler is set, so the first schema error during Load is thrown as
        // XmlSchemaValidationException and lands in the first catch.
        using (XmlReader reader = XmlReader.Create(XML, settings))
          document.Load(reader);
        
      }
      catch (System.Xml.Schema.XmlSchemaValidationException ex)
      {
        MessageBox.Show(ex.Message);
        return false;
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
        return false;
      }
      return true;
    }

  } //Validator


  public class SEPAFileLastSchrift : SEPAFile
  {
    public SammelLastschrift sammelLastSchrift;

    [XmlIgnore]
    public override SammelAuftrag sammelAuftrag
    {
      get
      {
        return sammelLastSchrift;
      }
      set
      {
        // The test compares exact types, so null or a plain SammelLastschrift is stored, while any
        // other type, including a subclass, is silently ignored.
        if ((value == null) || (value.GetType() == typeof(SammelLastschrift)))
          sammelLastSchrift = (SammelLastschrift)value;
      }
    }

    public override void Create(SEPAmacherMainDocument doc)
    {
      // Clears the previous batch first, so if building throws, the property stays null rather
      // than holding an old batch.
      sammelAuftrag = null;

      id = doc.SEPACreationCounter;
      SammelLastschrift lastSchrift = new SammelLastschrift();

      DateTime now = DateTime.Now;
      // The counter is padded to five digits, so id 42 makes the identifiers end in "-00042".
      string shortnow = string.Format("{0:ddMMyy-HH:mm:ss}", now) + "-" + string.Format("{0:00000}", id);
      lastSchrift.messageIdentification = "SEPAmacher:" + shortnow;
      lastSchrift.paymentInformationIdentification = "Pmnt:" + shortnow;
      lastSchrift.lastSchriftTyp = doc.ausfuehrArt;
      lastSchrift.setCreationTimeNow();
      lastSchrift.creditorIBAN = doc.IBAN;
      lastSchrift.creditorBIC = doc.BIC;
      lastSchrift.creditorName = doc.Name;
      lastSchrift.privatIdentification = doc.CreditorID;
      lastSchrift.requestedCollectionDate = doc.ausfuehrDatum;
      lastSchrift.batchBooking = doc.BatchBooking;

      int n = 0;
      double sum = 0;
      // Only members that are enabled and pass isValidSEPA for the current mode are checked
      // against the debit type.
      foreach (Mitgliedsdaten dat in doc.Mitglieder)
      {
        if (dat.Enabled && dat.isValidSEPA(doc.isUeberweisungsMode(), doc))
        {
          bool anmelden = false;
          if (doc.ausfuehrArt == ELastSchriftType.Erstlastschrift)
          {
            DateTime ELS;
            ELS = (DateTime)new ISODate(dat.DatumErstLastschrift);
            // A first debit takes members with no first-debit date or with one on the collection
            // date, then writes the collection date back into the member record.
            if ((dat.DatumErstLastschrift.Length == 0) || (ELS.Date == lastSchrift.requestedCollectionDate.Date))
            {
              anmelden = true;
              // Indem der Datensatz hier in die aktuell zu bearbeitende SEPA Datei gelegt wird, muss das erste
              // Lastschriftdatum schon mal anpasst werden:
              dat.DatumErstLastschrift = lastSchrift.requestedCollectionDate.ToShortDateString();
            }
          }
          else if (doc.ausfuehrArt == ELastSchriftType.Letztlastschrift)
          {
            DateTime LLS;
            LLS = (DateTime)new ISODate(dat.DatumLetztLastschrift);
            anmelden = LLS.Date == lastSchrift.requestedCollectionDate.Date;
          }
          else if (doc.ausfuehrArt == ELastSchriftType.Folgelastschrift)
          {
            DateTime ELS;
            DateTime LLS;
            ELS = (DateTime)new ISODate(dat.DatumErstLastschrift);
            LLS = (DateTime)new ISODate(dat.DatumLetztLastschrift);
            // A recurring debit needs a first-debit date before the collection date and either no
            // last-debit date or one after it, so a member starting on the 1st with no end date is
            // taken on the 15th.
            anmelden = ((dat.DatumErstLastschrift.Length > 0) && (ELS.Date < lastSchrift.requestedCollectionDate.Date) &&
              ((dat.DatumLetztLastschrift.Length == 0) || (LLS.Date > lastSchrift.requestedCollectionDate.Date)));
          }
          else
          {
            //Einmallastschrift => immer einziehen
            anmelden = true;
          }

          if (anmelden)
          {
            double betrag = dat.BetragInEuro;
            EinzelLastschrift es = new EinzelLastschrift();
            es.debitorName = new Max70Text((dat.Vorname.Length > 0) ? dat.Name + ", " + dat.Vorname : dat.Name).makeValid(doc.SEPAFileVersion);
            es.remittanceInfo = new Max140Text(dat.Zweck).makeValid(doc.SEPAFileVersion);
            es.mandatDate = (DateTime)new ISODate(dat.Mandatsdatum);
            es.debitorIBAN = dat.IBAN;
            es.debitorBIC = dat.BIC;
            es.instructedAmount = betrag;
            es.mandatId = dat.Mandat;
            // Without its own E2E value, the third member taken with id 42 gets "000042:000003",
            // because n counts only members taken.
            es.end2EndID = (dat.E2E.Length > 0) ? dat.E2E : (string.Format("{0:000000}", id) + ":" + string.Format("{0:000000}", n + 1));
            lastSchrift.addEinzelLastschrift(es);
            sum += betrag;
            n++;
          }
        }
      }
      // Count and control sum cover only the members actually added, never the skipped ones.
      lastSchrift.transactionCount = n;
      lastSchrift.controlSum = sum;

      // Assigned through the property, whose setter accepts a SammelLastschrift.
      sammelAuftrag = lastSchrift;
    }
	}
}
