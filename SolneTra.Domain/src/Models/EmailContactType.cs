/*
 * Kind of email contact, personal or work, numbered 0 and 1.
 */
namespace SolneTra.Domain.Models
{
    public enum EmailContactType
    {
        Personal,
        Work
    }
}
