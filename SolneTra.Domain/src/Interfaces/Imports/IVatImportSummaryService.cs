/*
 * A pluggable importer that builds a VatSummaryEntity for the VAT period with the given id.
 */
using SolneTra.Domain.Models;

namespace SolneTra.Domain.Interfaces.Imports
{
    public interface IVatImportSummaryService
    {
        string Name { get; }
        string IconKind { get; }
        VatSummaryEntity Import(int periodId);
    }
}
