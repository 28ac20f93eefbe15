/*
 * The states a user account can be in; Pending is the default.
 */
namespace SolneTra.Domain
{
    public enum AccountStatus
    {
        Pending,
        Active,
        Locked,
        Deleted
    }
}
