/*
 * Holds session, user and client identifiers, each starting at -1 until set.
 */
namespace SolneTra.Data
{
    internal class AuditDetails
    {
        public int SessionId { get; set; } = -1;

        public int UserId { get; set; } = -1;

        public int ClientId { get; set; } = -1;
    }
}
