using System;
using System.Collections.Generic;

namespace SolneTra.Import.Csv.Models
{
    /// <summary>
    /// One row of a bulk CSV import; ClientId stays -1 while the VAT number matches no client.
    /// </summary>
    internal class ImportPeriodData
    {
        public int RowIndex { get; set; }
        public string VatNumber { get; set; }
        public int ClientId { get; set; } = -1;
        public string ClientName { get; set; }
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
        public List<string> Errors { get; } = new List<string>();
    }
}
