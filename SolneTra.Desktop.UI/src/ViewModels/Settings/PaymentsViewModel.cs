/*
 * Lists the stored invoices as one of the settings tabs. Loading starts as soon as the tab is
 * constructed, and PaymentHistory exposes the pending result.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Helpers;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace SolneTra.Desktop.UI.ViewModels.Settings
{
    /// <summary>
    /// The payment history tab: the invoices of the licences bought, as stored with them.
    /// </summary>
    [Export(typeof(ISettingTab))]
    internal class PaymentsViewModel : Screen, ISettingTab
    {
        [ImportingConstructor]
        public PaymentsViewModel(ILicenceService licenceService)
        {
            DisplayName = "Payments";
            PaymentHistory = new NotifyTaskCompletion<IEnumerable<InvoiceDetailsEntity>>(licenceService.GetInvoiceDetailsAsync());
        }

        public NotifyTaskCompletion<IEnumerable<InvoiceDetailsEntity>> PaymentHistory { get; }

        /// <summary>
        /// Nothing here is editable, so the save the container runs before leaving a tab completes
        /// at once.
        /// </summary>
        public Task SaveDetailsAsync() => Task.CompletedTask;

        /// <summary>
        /// The container finds this tab by TabId 4 and checks the licence-settings permission at
        /// that position of TabPermissions.
        /// </summary>
        public int TabId => 4;
    }
}
