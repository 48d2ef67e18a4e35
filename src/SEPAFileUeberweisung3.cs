using System;
using System.Xml.Serialization;

namespace SEPAmacher
{
    /// <summary>
    /// Builds a version-3 credit-transfer batch paying each enabled, valid member from the
    /// document's account. Create fills the header from the document, adds a four-character
    /// category purpose when one is given and the fast marking when license and document allow it,
    /// then adds one record per qualifying member in a single block. Disabled or invalid members
    /// are skipped without any count.
    /// </summary>
    public class SEPAFileUeberweisung3 : SEPAFile
    {
        /// <summary>
        /// Holds the built order; read and written through sammelAuftrag.
        /// </summary>
        new public SammelUeberweisung3 sammelUeberweisung;

        [XmlIgnore]
        override public SammelAuftrag sammelAuftrag
        {
            get { return sammelUeberweisung; }
            set
            {
                // Only null or exactly SammelUeberweisung3 is kept; other values are dropped
                // silently.
                if ((value == null) ||
                    (value.GetType() == typeof(SammelUeberweisung3)))
                {
                    sammelUeberweisung = (SammelUeberweisung3)value;
                }
            }
        }

        override public void Create(SEPAmacherMainDocument doc)
        {
            this.sammelAuftrag = null;
            this.id = doc.SEPACreationCounter;
            
            SammelUeberweisung3 su = new SammelUeberweisung3();
            DateTime now = DateTime.Now;

            String uniqueId = String.Format("{0:ddMMyy-HH:mm:ss}", now) + "-" + String.Format("{0:00000}", id);

            // setup header
            su.messageIdentification = "SEPAmacher:" + uniqueId;
            su.paymentInformationIdentification = "Pmnt:" + uniqueId;
            su.setCreationTimeNow();
            su.debitorIBAN = doc.IBAN;
            su.debitorBIC = doc.BIC;
            su.debitorName = doc.Name;
            su.requestedExecutionDate = doc.ausfuehrDatum;
            su.batchBooking = doc.BatchBooking;
            // Category purpose is added only for a code of exactly four characters.
            if (doc.CategoryPurpose.Length == 4)
            {
                // additional category field
                su.CstmrCdtTrfInitn.getPmtInstrInfo().PmtTpInf.CtgyPurp = new CategoryPurpose();
                // Relies on CtgyPurp having just been created on the line above.
                su.CstmrCdtTrfInitn.getPmtInstrInfo().PmtTpInf.CtgyPurp.Cd = doc.CategoryPurpose;
            }
            // allow fast transactions
            if (doc.isFastTransaction() &&
                SEPAmacherForm.SEPASettings.getLicense().AllowTransactionSelection)
            {
                // Fast marking requires both the document flag and the license permission. This
                // version has no instruction-priority step.
                su.setFastTransaction();
            }

            // put credit transactions
            int numberRecords = 0;
            double controlSum = 0.0;

            foreach (Mitgliedsdaten md in doc.Mitglieder)
            {
                if (md.Enabled)
                {
                    if (md.isValidSEPA(doc.isUeberweisungsMode(), doc))
                    {
                        double amount = md.BetragInEuro;
                        EinzelUeberweisung3 eu = new EinzelUeberweisung3();
                        eu.creditorName = new Max70Text((md.Vorname.Length > 0) ? md.Name + ", " + md.Vorname : md.Name).makeValid(doc.SEPAFileVersion);
                        eu.remittanceInfo = new Max140Text(md.Zweck).makeValid(doc.SEPAFileVersion);
                        eu.creditorIBAN = md.IBAN;
                        eu.creditorBIC = md.BIC;
                        eu.instructedAmount = amount;

                        // Numbering starts at 1; the fifth record of file 3 without its own E2E
                        // gets "000003:000005".
                        eu.end2EndID = (md.E2E.Length > 0) ? md.E2E : String.Format("{0:000000}", this.id) + ":" + String.Format("{0:000000}", numberRecords+1); ;
                        su.addEinzelUeberweisung(eu);
                        controlSum += amount;
                        numberRecords++;
                    }
                }
            }
            // Totals count added records only; with none, the batch is stored empty with a zero
            // sum.
            su.transactionCount = numberRecords;
            su.controlSum = controlSum;
            this.sammelAuftrag = su;
        }
    } // end class
} // end namespace
