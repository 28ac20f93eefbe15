/*
 * The minimal entity contract: a read-only integer Id.
 */
namespace SolneTra.Domain.Interfaces
{
    public interface ISolneTraEntity
    {
        int Id { get; }
    }
}
