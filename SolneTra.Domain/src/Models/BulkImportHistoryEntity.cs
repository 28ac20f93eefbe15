/*
 * Maps the BulkImportHistory table. Each row records an import run by a user: its type, date and
 * final status, and its total, ignored, accepted and rejected row counts.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("BulkImportHistory")]
    public class BulkImportHistoryEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public ImportType ImportType { get; set; }
        public DateTime ImportDate { get; set; }
        public int TotalRows { get; set; }
        public int TotalRowsIgnored { get; set; }
        public int TotalAccepted { get; set; }
        public int TotalRejected { get; set; }
        public ImportStatus ImportStatus { get; set; }
    }
}
