/*
 * Maps a machine name to a user id; MachineName is the key, so each machine has at most one row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneTra.Domain.Models
{
    [Table("MachineToUserMap")]
    public class MachineToUserMapEntity
    {
        [Key]
        public string MachineName { get; set; }
        public int UserId { get; set; }
    }
}
