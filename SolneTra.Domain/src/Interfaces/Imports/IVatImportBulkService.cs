/*
 * A pluggable bulk VAT importer with a name and icon; Import reports success.
 */
using SolneTra.Domain.Models;

namespace SolneTra.Domain.Interfaces.Imports
{
    public interface IVatImportBulkService
    {
        string Name { get; }
        string IconKind { get; }
        bool Import();
    }
}
