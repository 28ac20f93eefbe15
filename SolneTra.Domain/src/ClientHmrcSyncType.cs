/*
 * The kinds of HMRC sync whose last run time is tracked per client.
 */
namespace SolneTra.Domain
{
    public enum ClientHmrcSyncType
    {
        VatUpdatePeriod,
        VatLiabilities,
        VatPayments
    }
}
