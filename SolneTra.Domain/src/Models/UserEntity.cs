/*
 * Maps the User table and carries the AuditableTable marker. A row holds a global id, a display
 * name, an email, password bytes, an account status, a verification code, an optional role, a
 * profile image with two earlier images, and a colour theme.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Attributes;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("User")]
    [AuditableTable]
    public class UserEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public Guid GlobalId { get; set; }
        /// <summary>
        /// Validation rejects a missing display name with this message.
        /// </summary>
        [Required(ErrorMessage = "The Display name field is required")]
        public string DisplayName { get; set; }
        /// <summary>
        /// Email must be present and pass email-address format validation.
        /// </summary>
        [Required,
        EmailAddress(ErrorMessage = "Invalid email address format")]
        public string Email { get; set; }
        public byte[] Password { get; set; }
        public AccountStatus AccountStatus { get; set; }
        public string VerificationCode { get; set; }
        /// <summary>
        /// Null when no role is assigned.
        /// </summary>
        public int? RoleId { get; set; }

        public byte[] ProfileImage { get; set; }

        public byte[] PreviousImage1 { get; set; }

        public byte[] PreviousImage2 { get; set; }

        /// <summary>
        /// New instances start with the "Blue" theme unless it is set otherwise.
        /// </summary>
        public string ColourTheme { get; set; } = "Blue";
    }
}
