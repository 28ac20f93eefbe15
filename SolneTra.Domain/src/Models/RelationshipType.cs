/*
 * Kind of relationship; its only member, HasTrade, has value 0.
 */
namespace SolneTra.Domain.Models
{
    public enum RelationshipType
    {
        HasTrade
    }
}
