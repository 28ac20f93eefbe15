/*
 * Maps the Role table: a named role with an optional description, and ToString returns the name
 * for display.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("Role")]
    public class RoleEntity : ISolneTraEntity
    {
        public int Id { get; set; }

        /// <summary>
        /// Name must be present and at most 35 characters long.
        /// </summary>
        [Required]
        [MaxLength(35)]
        public string Name { get; set; }

        /// <summary>
        /// Description is optional, with a limit of 150 characters.
        /// </summary>
        [MaxLength(150)]
        public string Description { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
