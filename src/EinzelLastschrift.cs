/*
 * Wraps one direct-debit transaction record and exposes its nested fields as flat properties, so
 * callers can set amount, IDs, mandate and debtor data without walking the object tree.
 */
using System;

namespace SEPAmacher
{
    /// <summary>
    /// defines one direct debit transaction with all information required
    /// </summary>
    public class EinzelLastschrift
    {
        /// <summary>
        /// Created together with the instance and never replaced by this class; every property
        /// below reads and writes straight into this object, so it alone holds the data.
        /// </summary>
        public DirectDebitTransactionInformation ddti = new DirectDebitTransactionInformation();

        #region getter & setter helper for easy access from external
        // Helper methods with corresponding property-types to make access easier
        public double instructedAmount
        {
            get { return ddti.InstdAmt; }
            set { ddti.InstdAmt = value; }
        }

        public String end2EndID
        {
            get { return ddti.PmtId.EndToEndIdentification; }
            set { ddti.PmtId.EndToEndIdentification = value; }
        }

        public String mandatId
        {
            // Nothing here creates DrctDbtTx or MndtRltdInf, so this path works only if both are
            // non-null once ddti has been constructed.
            get { return ddti.DrctDbtTx.MndtRltdInf.MandateIdentification; }
            set { ddti.DrctDbtTx.MndtRltdInf.MandateIdentification = value; }
        }

        public DateTime mandatDate
        {
            get { return ddti.DrctDbtTx.MndtRltdInf.DateOfSignature; }
            set { ddti.DrctDbtTx.MndtRltdInf.DateOfSignature = value; }
        }

        public String debitorName
        {
            get { return ddti.Dbtr.Name; }
            set { ddti.Dbtr.Name = value; }
        }

        public String debitorIBAN
        {
            get { return ddti.DbtrAcct.Identification.IBAN; }
            set { ddti.DbtrAcct.Identification.IBAN = value; }
        }

        public String debitorBIC
        {
            get { return ddti.DbtrAgt.FinInstnId.BIC; }
            set { ddti.DbtrAgt.FinInstnId.BIC = value; }
        }

        public String remittanceInfo
        {
            get { return ddti.RmtInf; }
            set { ddti.RmtInf = value; }
        }
        # endregion getter & setter helper
    }
}
