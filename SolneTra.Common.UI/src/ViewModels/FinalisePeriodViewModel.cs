/*
 * Asks the user to confirm finalising a period and offers a process-immediately toggle that starts
 * switched on. Continue closes the screen with true and Cancel with false, while
 * ProcessImmediately and FromBulkImport stay readable on the screen.
 */
using Caliburn.Micro;

namespace SolneTra.Common.UI.ViewModels
{
    internal class FinalisePeriodViewModel : Screen
    {
        public FinalisePeriodViewModel(bool fromBulkImport)
        {
            DisplayName = "Finalise period";
            ProcessImmediately = true;
            FromBulkImport = fromBulkImport;
        }

        public bool FromBulkImport { get; }

        public bool ProcessImmediately { get; set; }

        public void NegateProcessImmediately()
        {
            ProcessImmediately = !ProcessImmediately;
            // Notified explicitly because the auto-property raises no change event of its own.
            NotifyOfPropertyChange(() => ProcessImmediately);
        }

        public void Cancel()
        {
            TryClose(false);
        }

        public void Continue()
        {
            TryClose(true);
        }
    }
}
