/*
 * Builds a credit-transfer batch in which the document's account pays each enabled, valid member.
 * Create clears the stored order and fills the header with the document's own account as debtor,
 * its execution date and a timestamp-based ID. It then adds one record per qualifying member to a
 * single payment block and sets the totals before storing the result. Disabled and invalid members
 * are skipped without being counted.
 */
using System;
using System.Xml.Serialization;

namespace SEPAmacher
{
    public class SEPAFileUeberweisung : SEPAFile
    {
        /// <summary>
        /// Backing store for sammelAuftrag; null until Create completes.
        /// </summary>
        new public SammelUeberweisung sammelUeberweisung;

        [XmlIgnore]
        override public SammelAuftrag sammelAuftrag
        {
            get { return sammelUeberweisung; }
            set
            {
                // Only null or an exact SammelUeberweisung is stored; other values are ignored.
                if ((value == null) ||
                    (value.GetType() == typeof(SammelUeberweisung)))
                {
                    sammelUeberweisung = (SammelUeberweisung)value;
                }
            }
        }

        override public void Create(SEPAmacherMainDocument doc)
        {
            this.sammelAuftrag = null;
            this.id = doc.SEPACreationCounter;

            SammelUeberweisung su = new SammelUeberweisung();
            DateTime now = DateTime.Now;

            String uniqueId = String.Format("{0:ddMMyy-HH:mm:ss}", now) + "-" + String.Format("{0:00000}", id);

            // setup header
            su.messageIdentification = "SEPAmacher:" + uniqueId;
            // The payment-block ID shares the message's unique suffix but uses the "Pmnt:" prefix.
            su.paymentInformationIdentification = "Pmnt:" + uniqueId;
            su.setCreationTimeNow();
            su.debitorIBAN = doc.IBAN;
            su.debitorBIC = doc.BIC;
            su.debitorName = doc.Name;
            su.requestedExecutionDate = doc.ausfuehrDatum;
            su.batchBooking = doc.BatchBooking;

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
                        EinzelUeberweisung eu = new EinzelUeberweisung();
                        // Here the member is the creditor; its name is "Name, Vorname" or just
                        // Name, made valid for the file version.
                        eu.creditorName = new Max70Text((md.Vorname.Length > 0) ? md.Name + ", " + md.Vorname : md.Name).makeValid(doc.SEPAFileVersion);
                        eu.remittanceInfo = new Max140Text(md.Zweck).makeValid(doc.SEPAFileVersion);
                        eu.creditorIBAN = md.IBAN;
                        eu.creditorBIC = md.BIC;
                        eu.instructedAmount = amount;

                        // Generated numbers start at 1 (numberRecords+1), so the third record of
                        // file 42 without its own E2E gets "000042:000003".
                        eu.end2EndID = (md.E2E.Length > 0) ? md.E2E : String.Format("{0:000000}", this.id) + ":" + String.Format("{0:000000}", numberRecords+1);
                        su.addEinzelUeberweisung(eu);
                        controlSum += amount;
                        numberRecords++;
                    } // end is member SEPA conform
                } // end if member is enabled
            }
            // Totals cover added records only; with no valid member the batch has none and a zero
            // sum.
            su.transactionCount = numberRecords;
            su.controlSum = controlSum;
            this.sammelAuftrag = su;
        }
    } // end class
} // end namespace
