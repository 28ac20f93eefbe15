/*
 * Maps the Setting table, which stores string key–value pairs per user.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("Setting")]
    public class SettingEntity
    {
        /// <summary>
        /// SettingKey and UserId form the composite key, so the same key can hold a separate value
        /// for each user.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public string SettingKey { get; set; }
        public string SettingValue { get; set; }
        [Key]
        [Column(Order = 1)]
        public int UserId { get; set; }
    }
}
