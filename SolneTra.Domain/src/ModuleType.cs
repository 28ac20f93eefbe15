namespace SolneTra.Domain
{
    /// <summary>
    /// The type of feature the program has
    /// </summary>
    public enum ModuleType
    {
        SelfEmployment,
        UKProperty, 
        VAT,
        /// <summary>
        /// Stored and used for sync tracking; add new members at the end rather than reordering.
        /// </summary>
        Submission,
        /// <summary>
        /// A Blank module
        /// </summary>
        Blank,
        /// <summary>
        /// Payments and liabilities
        /// </summary>
        PyamentsAndLiabilities,
        /// <summary>
        /// Transactions
        /// </summary>
        Transactions,
        /// <summary>
        /// Corporate Tax
        /// </summary>
        CT,
        CIS,
        PAYE,
        Timesheet,
        None
    }
}
