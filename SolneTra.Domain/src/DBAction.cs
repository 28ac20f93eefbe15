/*
 * The kinds of database change: a record was created, updated or deleted.
 */
namespace SolneTra.Domain
{
    public enum DBAction
    {
        Created,
        Updated,
        Deleted
    }
}
