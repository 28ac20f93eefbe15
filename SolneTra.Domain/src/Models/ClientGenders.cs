/*
 * Gender of a client, with implicit values 0 and 1.
 */
namespace SolneTra.Domain.Models
{
    public enum ClientGenders
    {
        Male,
        Female
    }
}
