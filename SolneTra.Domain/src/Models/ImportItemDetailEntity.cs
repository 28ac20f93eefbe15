/*
 * Maps ImportItemDetail rows, each linking a bulk import id to a client and a period along with a
 * recorded period status.
 */
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("ImportItemDetail")]
    public class ImportItemDetailEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int BulkImportHistoryId { get; set; }
        public int ClientId { get; set; }
        public int PeriodId { get; set; }
        public PeriodStatus PeriodStatus { get; set; }
    }
}
