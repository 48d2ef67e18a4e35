namespace SEPAmacher
{
    /// <summary>
    /// Sequence types for direct debits. The numeric values may be stored, so do not renumber them.
    /// </summary>
    public enum ELastSchriftType
    {
        Erstlastschrift = 0,
        Folgelastschrift = 1,
        Einmallastschrift = 2,
        Letztlastschrift = 3,
        /// <summary>
        /// Automatik and Unbekannt are not sequence types that appear in the XML and must be
        /// resolved first.
        /// </summary>
        Automatik = 4,
        Unbekannt = 5
    };
}
