/*
 * Maps DeletedClient rows keyed by a client id that the app supplies rather than the database.
 * Each row records who deleted the client and when, with nullable fields for a hard delete.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneTra.Domain.Models
{
    [Table("DeletedClient")]
    public class DeletedClientEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ClientId { get; set; }
        public DateTime DateDeleted { get; set; }
        public int DeletedBy { get; set; }
        public DateTime? DateHardDeleted { get; set; }
        public int? HardDeletedBy { get; set; }
    }
}
