/*
 * Maps the LicenceUser table; each row has its own Id and links one licence id to one user id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("LicenceUser")]
    public class LicenceUserEntity : ISolneTraEntity
    {
        public int Id { get; set; }

        public int LicenceId { get; set; }

        public int UserId { get; set; }


    }
}
