/*
 * The routes an import can take; AddImportUsageAsync records each use.
 */
namespace SolneTra.Domain
{
    public enum ImportProcess
    {
        Clipboard,
        CSV,
        CSVBulk,
        Excel,
        ExcelAddin,
        OpenOffice,
        Sage,
        Solar
    }
}
