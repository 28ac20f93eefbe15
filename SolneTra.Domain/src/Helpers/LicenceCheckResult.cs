/*
 * Carries the yes/no outcome of a licence check and a text reason for failure.
 */
namespace SolneTra.Domain.Helpers
{
    public class LicenceCheckResult
    {
        public bool CanFulfilRequest { get; set; }

        public string FailedReason { get; set; }
    }
}
