/*
 * Maps SystemUser rows holding an email and the last login time; the app sets Id rather than the
 * database generating it.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("SystemUser")]
    public class SystemUserEntity : ISolneTraEntity
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }
        public string Email { get; set; }
        public DateTime LoggedIn { get; set; }
    }
}
