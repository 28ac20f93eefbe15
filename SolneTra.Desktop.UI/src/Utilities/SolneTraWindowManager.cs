/*
 * Caliburn.Micro window manager that centres dialogs over their owner and supplies the
 * application's main window as the owner it infers, or no owner when no Application exists.
 */
using System.Windows;
using Caliburn.Micro;

namespace SolneTra.Desktop.UI.Utilities
{
    class SolneTraWindowManager : WindowManager
    {
        #region Overrides

        protected override Window EnsureWindow(object model, object view, bool isDialog)
        {
            var window = base.EnsureWindow(model, view, isDialog);

            if (isDialog)
            {
                // CenterOwner relies on the owner that InferOwnerOf provides.
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            return window;
        }

        protected override Window InferOwnerOf(Window window)
        {
            var application = Application.Current;

            if (application == null)
            {
                return null;
            }

            // Assumption, the owner will most always be the MainView
            return application.MainWindow;
        }

        #endregion
    }
}
