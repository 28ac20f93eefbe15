/*
 * Permissions checked by IPermissionService.HasPermission. InvalidPermissionException puts the
 * member name into its message, so renaming a member changes that text.
 */
namespace SolneTra.Domain
{
    public enum SolneTraPermission
    {
        CanViewAccountPermissions,
        CanAccessSystemSettings,
        CanAccessGeneralSettings,
        CanAccessDataSettings,
        CanAccessPermissionSettings,
        CanAccessLicenceSettings,

        CanViewClientAuditLog,

        CanViewClients,
        CanCreateClient,
        CanEditClient,
        CanDeleteClient,
        CanHardDeleteClient,

        CanViewVatModule,
        CanFinaliseVatPeriod,
        CanPrintVatPeriod,
        CanImportVatPeriod,
        CanBulkImportVatPeriods
    }
}
