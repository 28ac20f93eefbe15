/*
 * Describes a person client sharing the Client table through ClientEntity. It adds a title,
 * required names and NINO, a gender and an optional date of birth.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SolneTra.Domain.Models
{
    public class IndividualEntity : ClientEntity
    {
        [MaxLength(10)]
        public string Title { get; set; }

        [Display(Name = "First name")]
        [Required]
        [MaxLength(28)]
        public string FirstName { get; set; }

        [Display(Name = "Surname")]
        [Required]
        [MaxLength(28)]
        public string LastName { get; set; }

        [MaxLength(10)]
        [Required]
        public string NINO { get; set; }

        public ClientGenders Gender { get; set; }

        public DateTime? DateOfBirth { get; set; }

        /// <summary>
        /// Joins the non-empty Title, FirstName and LastName with single spaces, so Title "Mr" with
        /// LastName "X" and no FirstName gives "Mr X". Unlike the model classes, there is no
        /// ClientName to prefer.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                var name = string.Empty;
                if (!string.IsNullOrEmpty(Title)) name += Title + " ";
                if (!string.IsNullOrEmpty(FirstName)) name += FirstName + " ";
                if (!string.IsNullOrEmpty(LastName)) name += LastName + " ";

                return name.Trim();
            }
        }
    }
}
