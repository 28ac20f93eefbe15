/*
 * Holds the JSON body returned when a test organisation is created; each property maps to one
 * camelCase JSON field through JsonProperty, and the organisation's name and address deserialize
 * into the nested OrganisationDetail and OrganisationAddress objects.
 */
namespace SolneTra.Hmrc.Api.Model
{
    using Newtonsoft.Json;

    public class CreateOrganisationResponse
    {
        /// <summary>
        /// These PropertyName values are also the names written when the object is serialized, so
        /// changing one changes the JSON field both read and written.
        /// </summary>
        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "userFullName")]
        public string UserFullName { get; set; }

        [JsonProperty(PropertyName = "emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty(PropertyName = "saUtr")]
        public string SaUtr { get; set; }

        /// <summary>
        /// NINO reads the "nino" field; the C# name differs from it only in case.
        /// </summary>
        [JsonProperty(PropertyName = "nino")]
        public string NINO { get; set; }

        [JsonProperty(PropertyName = "empRef")]
        public string EmpRef { get; set; }

        [JsonProperty(PropertyName = "ctUtr")]
        public string CtUtr { get; set; }

        [JsonProperty(PropertyName = "vrn")]
        public string Vrn { get; set; }

        [JsonProperty(PropertyName = "mtdItId")]
        public string MtdItId { get; set; }

        [JsonProperty(PropertyName = "lisaManagerReferenceNumber")]
        public string LisaManagerReferenceNumber { get; set; }

        [JsonProperty(PropertyName = "secureElectronicTransferReferenceNumber")]
        public string SecureElectronicTransferReferenceNumber { get; set; }

        [JsonProperty(PropertyName = "pensionSchemeAdministratorIdentifier")]
        public string PensionSchemeAdministratorIdentifier { get; set; }

        /// <summary>
        /// Stays null when the response has no organisationDetails field, since nothing here
        /// creates it.
        /// </summary>
        [JsonProperty(PropertyName = "organisationDetails")]
        public OrganisationDetail OrganisationDetails { get; set; }


    }



    public class OrganisationDetail
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "address")]
        public OrganisationAddress Address { get; set; }
    }

    /// <summary>
    /// Only two address lines and a postcode are kept; other address fields in the JSON are skipped
    /// under default deserialization settings.
    /// </summary>
    public class OrganisationAddress
    {
        [JsonProperty(PropertyName = "line1")]
        public string Line1 { get; set; }

        [JsonProperty(PropertyName = "line2")]
        public string Line2 { get; set; }

        [JsonProperty(PropertyName = "postcode")]
        public string Postcode { get; set; }

    }

}
