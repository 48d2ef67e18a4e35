using System;
using System.IO;
using System.Xml.Serialization;

namespace SEPAmacher
{
    /// <summary>
    /// Base Class encapsuling all common activities of all SEPA files, i.e. Save
    /// </summary>
    public abstract class SEPAFile
    {
        // indicates this SEPAFile is deleted
        private bool deleted = false;
        /// <summary>
        /// Only some subclasses fill these counters; others leave them at 0.
        /// </summary>
        protected int rejectedRecords = 0;
        protected int inactiveRecords = 0;

        // mandatory
        public int id = -1;

        // must be implemented in childs
        abstract public void Create(SEPAmacherMainDocument doc);

        [XmlIgnore]
        virtual public SammelAuftrag sammelAuftrag
        {
            // Base has no order; save refuses until a subclass has built one.
            get { return null; }
            set { }
        }

        public bool Deleted
        {
            get { return deleted; }
            set { deleted = value; }
        }

        public int RejectedRecords
        {
            get { return rejectedRecords; }
        }

        public int InactiveRecords
        {
            get { return inactiveRecords; }
        }

        /// <summary>
        /// Serializes with the concrete order type so its own XML layout is used; false when the
        /// file could not be written.
        /// </summary>
        public bool save(String path)
        {
            if (this.sammelAuftrag == null)
            {
                // Save before Create fails here rather than writing an empty file.
                throw new Exception("Please Create SEPAFile before storing it in file sytem!");
            }

            try
            {
                XmlSerializer sw = new XmlSerializer(this.sammelAuftrag.GetType());

                using (TextWriter textWriter = new StreamWriter(path))
                {
                    sw.Serialize(textWriter, this.sammelAuftrag);
                    textWriter.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        } // end save
    }
}
