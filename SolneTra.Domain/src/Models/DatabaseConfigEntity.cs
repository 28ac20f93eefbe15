/*
 * Maps the DatabaseConfig table holding a database id, keyed by RowId, which defaults to 1.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneTra.Domain.Models
{
    [Table("DatabaseConfig")]
    public class DatabaseConfigEntity
    {
        public string DatabaseId { get; set; }

        [Key]
        public int RowId { get; set; } = 1;
    }
}
