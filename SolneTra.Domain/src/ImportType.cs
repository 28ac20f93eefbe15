/*
 * The kinds of data an import handles; only VAT is defined.
 */
namespace SolneTra.Domain
{
    public enum ImportType
    {
        VAT
    }
}
