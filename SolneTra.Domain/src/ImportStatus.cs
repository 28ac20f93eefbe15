/*
 * The final outcome of an import run: completed or cancelled.
 */
namespace SolneTra.Domain
{
    public enum ImportStatus
    {
        Completed,
        Cancelled
    }
}
