/*
 * The two business kinds: self-employment or UK property.
 */
namespace SolneTra.Domain
{
    public enum TypeOfBusiness
    {
        SelfEmployment,
        UKProperty
    }
}
