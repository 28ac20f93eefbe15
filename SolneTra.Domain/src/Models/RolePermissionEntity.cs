/*
 * Maps the RolePermission table, which joins role ids to permission values.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("RolePermission")]
    public class RolePermissionEntity
    {
        /// <summary>
        /// RoleId then PermissionId form the composite key, so a role can hold each permission only
        /// once.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public int RoleId { get; set; }

        [Key]
        [Column(Order = 1)]
        public SolneTraPermission PermissionId { get; set; }
    }
}
