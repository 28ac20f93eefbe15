/*
 * Kind of phone contact: personal, work or mobile, numbered 0 to 2.
 */
namespace SolneTra.Domain.Models
{
    public enum PhoneContactType
    {
        Personal,
        Work,
        Mobile
    }
}
