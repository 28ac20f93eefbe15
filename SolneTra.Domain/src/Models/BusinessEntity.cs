/*
 * Describes a business client stored in the shared Client table through ClientEntity. It adds a
 * required name and VAT number, both length-limited, and shows the name as its display name.
 */
using System.ComponentModel.DataAnnotations;

namespace SolneTra.Domain.Models
{
    public class BusinessEntity : ClientEntity
    {
        [Display(Name = "Business name")]
        [Required]
        [MaxLength(56)]
        public string ClientName { get; set; }

        public BusinessType BusinessType { get; set; }

        [MaxLength(8)]
        public string CompanyNumber { get; set; }

        [Display(Name = "VAT Number")]
        [MaxLength(10)]
        [Required]
        public string VATNumber { get; set; }

        public override string DisplayName => ClientName;
    }
}
