/*
 * Builds a direct-debit batch in the RB6 container, filled with version-3 payment blocks and
 * records. Create clears any previous order, then fills either one block for the document's debit
 * type or, in automatic mode, first, recurring and final blocks in turn. Only blocks with records
 * are added, and the header gets their total count and sum. fillCollection picks enabled, valid
 * members by their first and last debit dates and writes the collection date into members it
 * first-debits. It never sets a business or fast marking and never updates the rejected or
 * inactive counters.
 */
using System;
using System.Xml.Serialization;

namespace SEPAmacher
{
    public class SEPAFileLastSchriftRB6 : SEPAFile
    {
        /// <summary>
        /// Holds the built RB6 order; set and read through sammelAuftrag.
        /// </summary>
        new public SammelLastschriftRB6 sammelLastSchrift;

        [XmlIgnore]
        override public SammelAuftrag sammelAuftrag
        {
            get { return sammelLastSchrift; }
            set
            {
                // Null clears the store; any value that is not exactly SammelLastschriftRB6 is
                // ignored without error.
                if ((value == null) ||
                    (value.GetType() == typeof(SammelLastschriftRB6)))
                {
                    sammelLastSchrift = (SammelLastschriftRB6)value;
                }
            }
        }

        /// <summary>
        /// Same block type as the version-3 file but with no transaction-type selection; nextid
        /// starts the running number for generated end-to-end IDs.
        /// </summary>
        private void fillCollection(PaymentInstructionInformationLastschrift3 pii,
                                    SEPAmacherMainDocument doc,
                                    ELastSchriftType ausfuehrArt,
                                    String msgid,
                                    int nextid)
        {
            pii.lastSchriftTyp = ausfuehrArt;
            pii.PaymentInformationIdentification = msgid;
            pii.creditorName = doc.Name;
            pii.creditorIBAN = doc.IBAN;
            pii.creditorBIC = doc.BIC;
            pii.privatIdentification = doc.CreditorID;
            pii.requestedCollectionDate = doc.ausfuehrDatum;
            pii.batchBooking = doc.BatchBooking;

            // put debit transactions
            int numberRecords = 0;
            double controlSum = 0.0;

            foreach (Mitgliedsdaten md in doc.Mitglieder)
            {
                if (md.Enabled)
                {
                    if (md.isValidSEPA(doc.isUeberweisungsMode(), doc))
                    {
                        bool includeThis = false;

                        if (ausfuehrArt == ELastSchriftType.Erstlastschrift)
                        {
                            // Selected when no first date is stored yet or it equals the
                            // collection day.
                            DateTime firstDate = new ISODate(md.DatumErstLastschrift);
                            if (md.DatumErstLastschrift.Length == 0 ||
                                firstDate.Date == pii.requestedCollectionDate.Date)
                            {
                                // The stamped collection date stops the later recurring and final
                                // passes of an automatic run from taking this member again.
                                includeThis = true;
                                // set later date on same date as erstLastschrift
                                md.DatumErstLastschrift = pii.requestedCollectionDate.ToShortDateString();
                            }
                        }
                        else if (ausfuehrArt == ELastSchriftType.Letztlastschrift)
                        {
                            DateTime lastDate = new ISODate(md.DatumLetztLastschrift);
                            DateTime firstDate = new ISODate(md.DatumErstLastschrift);
                            // Final only on an exact date match, and not on the first debit's date.
                            includeThis = lastDate.Date == pii.requestedCollectionDate.Date && firstDate.Date != pii.requestedCollectionDate.Date;
                        }
                        else if (ausfuehrArt == ELastSchriftType.Folgelastschrift)
                        {
                            // Recurring means first date strictly before collection day D, and
                            // last date empty or strictly after D; last date equal to D is handled
                            // as final.
                            DateTime firstDate = new ISODate(md.DatumErstLastschrift);
                            DateTime lastDate = new ISODate(md.DatumLetztLastschrift);
                            includeThis = (md.DatumErstLastschrift.Length > 0 &&
                                firstDate.Date < pii.requestedCollectionDate.Date
                                &&
                                (md.DatumLetztLastschrift.Length == 0 ||
                                 lastDate.Date > pii.requestedCollectionDate.Date
                                )
                                );
                        }
                        else
                        {
                            // Any type other than the three above, such as Automatik without
                            // license permission, includes every valid member.
                            includeThis = true;
                        }

                        if (includeThis)
                        {
                            double amount = md.BetragInEuro;
                            EinzelLastschrift3 el = new EinzelLastschrift3(); // interal type 3 or different SEPA XML Versions
                            // Debtor name joins Name and Vorname with ", " when Vorname is set;
                            // makeValid is applied for the document's file version.
                            el.debitorName = new Max70Text((md.Vorname.Length > 0) ? md.Name + ", " + md.Vorname : md.Name).makeValid(doc.SEPAFileVersion);
                            el.remittanceInfo = new Max140Text(md.Zweck).makeValid(doc.SEPAFileVersion);
                            el.mandatDate = new ISODate(md.Mandatsdatum);
                            el.debitorIBAN = md.IBAN;
                            el.debitorBIC = md.BIC;
                            el.instructedAmount = amount;
                            el.mandatId = md.Mandat;
                            // Member E2E wins when non-empty; otherwise file id 5 with running
                            // number 2 gives "000005:000002".
                            el.end2EndID = (md.E2E.Length > 0) ? md.E2E : String.Format("{0:000000}", this.id) + ":" + String.Format("{0:000000}", nextid); ;
                            pii.addEinzelLastschrift(el);
                            nextid++;
                            controlSum += amount;
                            numberRecords++;
                        }
                    }
                } // end if
            } // end for each
            pii.ControlSum = controlSum;
            pii.transactionCount = numberRecords;
        }

        override public void Create(SEPAmacherMainDocument doc)
        {
            // Save refuses to write until this is set again at the end of Create.
            this.sammelAuftrag = null;
            this.id = doc.SEPACreationCounter;
            
            SammelLastschriftRB6 sl = new SammelLastschriftRB6();
            DateTime now = DateTime.Now;

            // Timestamp to the second plus the five-digit file id; it is shared by the message ID
            // and every block ID.
            String uniqueId = String.Format("{0:ddMMyy-HH:mm:ss}", now) + "-" + String.Format("{0:00000}", id);
            int nextid = 1;
            int numberRecords = 0;
            double controlSum = 0.0;

            // setup header
            sl.messageIdentification = "SEPAmacher:" + uniqueId;
            sl.setCreationTimeNow();
            sl.InitiatorName = doc.Name;
            // plain one
            if ((! SEPAmacherForm.SEPASettings.getLicense().AllowAutomatikLastschrift) || 
                (doc.ausfuehrArt != ELastSchriftType.Automatik))
            {
                // plain transfer mode
                PaymentInstructionInformationLastschrift3 pii1 = new PaymentInstructionInformationLastschrift3();

                // The first block ID ends in ":1", and its generated end-to-end numbers start at
                // 0.
                fillCollection(pii1, doc, doc.ausfuehrArt, uniqueId + ":" + nextid.ToString(), numberRecords);
                // only if we have some data ...
                if (pii1.transactionCount > 0)
                {
                    sl.AddPmntInstructionInfo(pii1);
                    nextid++;
                    numberRecords +=  pii1.transactionCount;
                    controlSum  +=  pii1.ControlSum;
                }
            } // end automatic Lastschrift
            else
            {
                // do automatic Lastschrift
                ELastSchriftType[] types = new ELastSchriftType[] {
                    ELastSchriftType.Erstlastschrift,
                    ELastSchriftType.Folgelastschrift,
                    ELastSchriftType.Letztlastschrift
                };

                // First, recurring, final: the first pass must precede the others because it
                // rewrites members' first dates.
                foreach (ELastSchriftType lastType in types)
                {
                    PaymentInstructionInformationLastschrift3 pii = new PaymentInstructionInformationLastschrift3();

                    // numberRecords continues the end-to-end numbering, and nextid numbers only
                    // the blocks actually kept.
                    fillCollection(pii, doc, lastType, uniqueId + ":" + nextid.ToString(), numberRecords);
                    // only if we have some data ...
                    if (pii.transactionCount > 0)
                    {
                        sl.AddPmntInstructionInfo(pii);
                        nextid++;
                        numberRecords +=  pii.transactionCount;
                        controlSum  +=  pii.ControlSum;
                    }
                } // end for each Lastschrift Type
            } // end Automatik Lastschrift

            // With no qualifying member the batch has no blocks and a zero count and sum.
            sl.transactionCount = numberRecords;
            sl.controlSum = controlSum;

            this.sammelAuftrag = sl;
        }
    } // end class
} // end namespace
