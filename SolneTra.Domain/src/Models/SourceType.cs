/*
 * Kind of income source, self-employment or property, valued 0 and 1.
 */
namespace SolneTra.Domain.Models
{
    public enum SourceType
    {
        SelfEmployment,
        Property
    }
}
