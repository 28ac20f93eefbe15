using System;

namespace SolneTra.Import.Models
{
    /// <summary>
    /// One clipboard row of a bulk import: VAT number, period end and the nine box values.
    /// </summary>
    internal class ImportPeriodItem
    {
        public string VATNumber { get; set; }
        public DateTime PeriodEnd { get; set; }
        public decimal Box1 { get; set; }
        public decimal Box2 { get; set; }
        public decimal Box3 { get; set; }
        public decimal Box4 { get; set; }
        public decimal Box5 { get; set; }
        public decimal Box6 { get; set; }
        public decimal Box7 { get; set; }
        public decimal Box8 { get; set; }
        public decimal Box9 { get; set; }
    }
}
