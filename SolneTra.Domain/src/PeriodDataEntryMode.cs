namespace SolneTra.Domain
{
    /// <summary>
    /// Picks whether period figures are entered as totals or built from transactions.
    /// </summary>
    public enum PeriodDataEntryMode
    {
        /// <summary>
        /// Data entry is via VAT summary
        /// </summary>
        Summary,
        /// <summary>
        /// Data entry is via VAT transactions
        /// </summary>
        Transaction
    }
}
