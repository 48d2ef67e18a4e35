/*
 * Builds a 2016-layout direct-debit batch from a document's member list. Create clears the stored
 * order and derives a unique identifier. It then fills one payment block for the document's debit
 * type or, in automatic mode, calls fillCollection for the first, recurring and final types in
 * that order. Blocks that received records are added, and their counts and sums are rolled into
 * the header. fillCollection filters enabled, valid members by their first and last debit dates,
 * stamps the collection date into members it first-debits, and tallies rejected and disabled
 * members in the base counters.
 */
using System;
using System.Xml.Serialization;

namespace SEPAmacher
{
    public class SEPAFileLastSchrift2016 : SEPAFile
    {
        /// <summary>
        /// Typed backing store behind sammelAuftrag; it stays null until Create finishes.
        /// </summary>
        new public SammelLastschrift2016 sammelLastSchrift;

        [XmlIgnore]
        override public SammelAuftrag sammelAuftrag
        {
            get { return sammelLastSchrift; }
            set
            {
                // Accepts only null or an exact SammelLastschrift2016. A value of any other type,
                // including a subclass, is ignored without error and the stored order is left
                // unchanged.
                if ((value == null) ||
                    (value.GetType() == typeof(SammelLastschrift2016)))
                {
                    sammelLastSchrift = (SammelLastschrift2016)value;
                }
            }
        }

        /// <summary>
        /// Fills one payment block for a single debit type. nextid is the first running number used
        /// for generated end-to-end IDs, so each call continues the numbering that Create passes
        /// in.
        /// </summary>
        private void fillCollection(PaymentInstructionInformationLastschrift2016 pii,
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

            // allow Business transactions
            if (SEPAmacherForm.SEPASettings.getLicense().AllowTransactionSelection)
            {
                // Business marking applies only when the license permits transaction selection and
                // the document requests it; otherwise the block keeps its default type.
                if (doc.isBusinessTransaction())
                {
                    pii.setBusinessTransaction();
                }
            } // end if license transation mode

            // put debit transactions
            int numberRecords = 0;
            double controlSum = 0.0;
            // These counters are reset on every call, so after an automatic Create they hold the
            // counts from the last pass only.
            inactiveRecords = 0;
            rejectedRecords = 0;

            foreach (Mitgliedsdaten md in doc.Mitglieder)
            {
                if (md.Enabled)
                {
                    if (md.isValidSEPA(doc.isUeberweisungsMode(), doc))
                    {
                        bool includeThis = false;

                        if (ausfuehrArt == ELastSchriftType.Erstlastschrift)
                        {
                            // A member qualifies when it has no first-debit date yet, or when that
                            // date falls on the collection day; the time of day is ignored.
                            DateTime firstDate = new ISODate(md.DatumErstLastschrift);
                            if (md.DatumErstLastschrift.Length == 0 ||
                                firstDate.Date == pii.requestedCollectionDate.Date)
                            {
                                // The collection date is written back into the member. In an
                                // automatic run, the later recurring and final passes then find
                                // the first date equal to the collection day and skip this member,
                                // so it is debited once.
                                includeThis = true;
                                // set later date on same date as erstLastschrift
                                md.DatumErstLastschrift = pii.requestedCollectionDate.ToShortDateString();
                            }
                        }
                        else if (ausfuehrArt == ELastSchriftType.Letztlastschrift)
                        {
                            DateTime lastDate = new ISODate(md.DatumLetztLastschrift);
                            DateTime firstDate = new ISODate(md.DatumErstLastschrift);
                            // Final debit only when the last date equals the collection date and
                            // the member was not first debited on that date.
                            includeThis = lastDate.Date == pii.requestedCollectionDate.Date && firstDate.Date != pii.requestedCollectionDate.Date;
                        }
                        else if (ausfuehrArt == ELastSchriftType.Folgelastschrift)
                        {
                            // Needs a stored first date strictly before collection day D, plus
                            // either no last date or one strictly after D. A member whose last
                            // date is D is left to the final pass.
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
                            // Any other type, such as Automatik when the license forbids
                            // splitting, takes every valid member.
                            includeThis = true;
                        }

                        if (includeThis)
                        {
                            double amount = md.BetragInEuro;
                            EinzelLastschrift2016 el = new EinzelLastschrift2016(); // interal type 3 or different SEPA XML Versions
                            // "Name, Vorname" when a first name exists, otherwise just Name, then
                            // passed through Max70Text.makeValid for the document's file version.
                            el.debitorName = new Max70Text((md.Vorname.Length > 0) ? md.Name + ", " + md.Vorname : md.Name).makeValid(doc.SEPAFileVersion);
                            el.remittanceInfo = new Max140Text(md.Zweck).makeValid(doc.SEPAFileVersion);
                            el.mandatDate = new ISODate(md.Mandatsdatum);
                            el.debitorIBAN = md.IBAN;
                            el.debitorBIC = md.BIC;
                            el.instructedAmount = amount;
                            el.mandatId = md.Mandat;
                            // Without a member-supplied E2E, the ID is the file id and the running
                            // number, six digits each; id 42 and nextid 3 give "000042:000003".
                            el.end2EndID = (md.E2E.Length > 0) ? md.E2E : String.Format("{0:000000}", this.id) + ":" + String.Format("{0:000000}", nextid); ;
                            pii.addEinzelLastschrift(el);
                            nextid++;
                            controlSum += amount;
                            numberRecords++;
                        }
                    }
                    else
                    {
                        // include rejected Records from doc
                        rejectedRecords++;
                    }
                } // end if Is Mitglied Enabled
                else
                {
                    // count inactive records
                    inactiveRecords++;
                } // end disabled record
            } // end for each Mitglied

            pii.ControlSum = controlSum;
            pii.transactionCount = numberRecords;
        }

        override public void Create(SEPAmacherMainDocument doc)
        {
            // Cleared first, so an exception during the build leaves no earlier order behind; save
            // throws while this is null.
            this.sammelAuftrag = null;
            this.id = doc.SEPACreationCounter;
            
            SammelLastschrift2016 sl = new SammelLastschrift2016();
            DateTime now = DateTime.Now;

            // A timestamp to the second, then the file id padded to five digits (id 42 ends in
            // "-00042"). It prefixes the message ID and every block ID.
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
                PaymentInstructionInformationLastschrift2016 pii1 = new PaymentInstructionInformationLastschrift2016();

                // The block ID ends in ":1". numberRecords is still 0 here, so generated
                // end-to-end numbers start at 000000.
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

                // Order matters: the first-debit pass stamps first dates that keep those members
                // out of the recurring and final passes.
                foreach (ELastSchriftType lastType in types)
                {
                    PaymentInstructionInformationLastschrift2016 pii = new PaymentInstructionInformationLastschrift2016();

                    // numberRecords carries the records already added, so end-to-end numbers
                    // continue across blocks. A first block of 3 records makes the next block
                    // start at 3. nextid grows only for kept blocks, so block IDs stay
                    // consecutive.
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

            // Totals cover kept blocks only; with no qualifying members the batch has no blocks
            // and a count of 0.
            sl.transactionCount = numberRecords;
            sl.controlSum = controlSum;

            this.sammelAuftrag = sl;
        }
    } // end class
} // end namespace
