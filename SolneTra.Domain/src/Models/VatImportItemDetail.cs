/*
 * Row model for one item of a VAT import. Missing names and VAT numbers read as "Not Found!",
 * while the raw fields stay available for IsDeletedClient.
 */
using System;

namespace SolneTra.Domain.Models
{
    public class VatImportItemDetail
    {
        private const string NotFound = "Not Found!";

        private string clientName;
        private string vatNumber;

        public int Id { get; set; }
        public int BulkImportHistoryId { get; set; }
        public int ClientId { get; set; }
        public int PeriodId { get; set; }
        /// <summary>
        /// The getter returns NotFound when the stored value is null or empty, so readers never see
        /// a blank name.
        /// </summary>
        public string ClientName
        {
            get
            {
                return string.IsNullOrEmpty(clientName) ? NotFound : clientName;
            }
            set
            {
                clientName = value;
            }
        }
        public string VATNumber
        {
            get
            {
                return string.IsNullOrEmpty(vatNumber) ? NotFound : vatNumber;
            }
            set
            {
                vatNumber = value;
            }
        }
        public DateTime? PeriodEnd { get; set; }
        public PeriodStatus PeriodStatus { get; set; }

        /// <summary>
        /// This reads the raw fields because the properties never return empty; it is true only
        /// when both the name and the VAT number are missing.
        /// </summary>
        public bool IsDeletedClient { get { return string.IsNullOrEmpty(clientName) && string.IsNullOrEmpty(vatNumber); } }
    }
}
