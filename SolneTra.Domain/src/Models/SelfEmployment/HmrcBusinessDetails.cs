/*
 * Carries a pair of business id and trading name; no table is mapped here.
 */
namespace SolneTra.Domain.Models.SelfEmployment
{
    public class HmrcBusinessDetails
    {
        public string BusinessId { get; set; }
        public string TradingName { get; set; }
    }
}
