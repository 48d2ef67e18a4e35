/*
 * Builds a version-3 direct-debit batch from the document's members. Create resets the stored
 * order and makes a timestamp-based identifier. It then fills either one payment block of the
 * chosen type or, in automatic mode, one block each for first, recurring and final debits. Blocks
 * with at least one record are appended, and their counts and sums are added to the header.
 * fillCollection picks members by enabled flag, validity and debit dates, and writes the
 * collection date into members it first-debits. It does not touch the base rejected and inactive
 * counters.
 */
using System;
using System.Xml.Serialization;

namespace SEPAmacher
{
    public class SEPAFileLastSchrift3 : SEPAFile
    {
        /// <summary>
        /// Typed store read and written through sammelAuftrag; null until Create completes.
        /// </summary>
        new public SammelLastschrift3 sammelLastSchrift;

        [XmlIgnore]
        override public SammelAuftrag sammelAuftrag
        {
            get { return sammelLastSchrift; }
            set
            {
                // Only null or exactly SammelLastschrift3 is stored; any other value, subclasses
                // included, is silently dropped.
                if ((value == null) ||
                    (value.GetType() == typeof(SammelLastschrift3)))
                {
                    sammelLastSchrift = (SammelLastschrift3)value;
                }
            }
        }

        /// <summary>
        /// Builds one payment block for one debit type. nextid seeds the running number of
        /// generated end-to-end IDs, so calls from Create continue where the previous block
        /// stopped.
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

            // allow Business or Fast transactions
            if (SEPAmacherForm.SEPASettings.getLicense().AllowTransactionSelection)
            {
                // Fast is checked first, so a document flagged both fast and business gets only
                // the fast marking. Neither is applied without the license permission.
                if (doc.isFastTransaction())
                {
                    pii.setFastTransaction();
                }
                else if (doc.isBusinessTransaction())
                {
                    pii.setBusinessTransaction();
                }
            } // end if license transation mode

            // put debit transactions
            int numberRecords = 0;
            double controlSum = 0.0;

            foreach (Mitgliedsdaten md in doc.Mitglieder)
            {
                if (md.Enabled)
                {
                    // Disabled or invalid members are skipped without being counted anywhere in
                    // this version.
                    if (md.isValidSEPA(doc.isUeberweisungsMode(), doc))
                    {
                        bool includeThis = false;

                        if (ausfuehrArt == ELastSchriftType.Erstlastschrift)
                        {
                            // First debit applies when the member has no first-debit date or the
                            // date matches the collection day.
                            DateTime firstDate = new ISODate(md.DatumErstLastschrift);
                            if (md.DatumErstLastschrift.Length == 0 ||
                                firstDate.Date == pii.requestedCollectionDate.Date)
                            {
                                // Stamping the collection date into the member makes the later
                                // recurring and final passes of the same automatic run reject it,
                                // because their checks need a first date different from or before
                                // that day.
                                includeThis = true;
                                // set later date on same date as erstLastschrift
                                md.DatumErstLastschrift = pii.requestedCollectionDate.ToShortDateString();
                            }
                        }
                        else if (ausfuehrArt == ELastSchriftType.Letztlastschrift)
                        {
                            DateTime lastDate = new ISODate(md.DatumLetztLastschrift);
                            DateTime firstDate = new ISODate(md.DatumErstLastschrift);
                            // Final debit only when the stored last date equals the collection
                            // date exactly, and not for a member first debited on that date.
                            includeThis = lastDate.Date == pii.requestedCollectionDate.Date && firstDate.Date != pii.requestedCollectionDate.Date;
                        }
                        else if (ausfuehrArt == ELastSchriftType.Folgelastschrift)
                        {
                            // Recurring needs a non-empty first date strictly before collection
                            // day D, and a last date that is empty or strictly after D; a last
                            // date equal to D belongs to the final pass.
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
                            // Reached for Automatik when the license forbids splitting, and for
                            // any other type; every valid member is taken.
                            includeThis = true;
                        }

                        if (includeThis)
                        {
                            double amount = md.BetragInEuro;
                            EinzelLastschrift3 el = new EinzelLastschrift3(); // interal type 3 or different SEPA XML Versions
                            // Builds "Name, Vorname" or just Name, then applies
                            // Max70Text.makeValid for the document's SEPA file version.
                            el.debitorName = new Max70Text((md.Vorname.Length > 0) ? md.Name + ", " + md.Vorname : md.Name).makeValid(doc.SEPAFileVersion);
                            el.remittanceInfo = new Max140Text(md.Zweck).makeValid(doc.SEPAFileVersion);
                            el.mandatDate = new ISODate(md.Mandatsdatum);
                            el.debitorIBAN = md.IBAN;
                            el.debitorBIC = md.BIC;
                            el.instructedAmount = amount;
                            el.mandatId = md.Mandat;
                            // The generated ID pairs file id and running number at six digits
                            // each; file 7 with number 12 yields "000007:000012". A non-empty
                            // member E2E is used as is.
                            el.end2EndID = (md.E2E.Length > 0) ? md.E2E : String.Format("{0:000000}", this.id) + ":" + String.Format("{0:000000}", nextid); ;
                            pii.addEinzelLastschrift(el);
                            nextid++;
                            controlSum += amount;
                            numberRecords++;
                        }
                    }
                } // end if Is Mitglied Enabled
            } // end for each Mitglied

            pii.ControlSum = controlSum;
            pii.transactionCount = numberRecords;
        }

        override public void Create(SEPAmacherMainDocument doc)
        {
            // Nulling first means save throws until this build has completed and stored its
            // result.
            this.sammelAuftrag = null;
            this.id = doc.SEPACreationCounter;

            SammelLastschrift3 sl = new SammelLastschrift3();
            DateTime now = DateTime.Now;

            // The file id is padded to five digits here but to six in end-to-end IDs; id 7 gives
            // the suffix "-00007".
            String uniqueId = String.Format("{0:ddMMyy-HH:mm:ss}", now) + "-" + String.Format("{0:00000}", id);
            
            int nextid = 1;
            int numberRecords=0;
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

                // A single block with ID suffix ":1". Generated end-to-end numbers start at 0, the
                // current numberRecords.
                fillCollection(pii1, doc, doc.ausfuehrArt, uniqueId + ":" + nextid.ToString(), numberRecords);
                // only if we have some data ...
                if (pii1.transactionCount > 0)
                {
                    sl.AddPmntInstructionInfo(pii1);
                    // Only kept blocks advance nextid and the totals, so an empty block leaves no
                    // gap in block IDs.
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

                // The first-debit pass must run before the others, since it writes the first dates
                // that the recurring and final checks read.
                foreach (ELastSchriftType lastType in types)
                {
                    PaymentInstructionInformationLastschrift3 pii = new PaymentInstructionInformationLastschrift3();

                    // Passing the running record count keeps generated end-to-end numbers unique
                    // across all blocks of the file.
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

            // Header totals equal the sum over appended blocks; zero when no member qualified.
            sl.transactionCount = numberRecords;
            sl.controlSum = controlSum;

            this.sammelAuftrag = sl;
        }
    } // end class
} // end namespace
