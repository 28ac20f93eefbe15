namespace SolneTra.ExcelVATBridge
{
    using System.Collections.Generic;
    using Microsoft.Office.Tools;

    /// <summary>
    /// Utilities relatyed to custom ui controls
    /// </summary>
    public class TaskPaneManager
    {
        private const string Title = "MTD SolneTra - VAT";
        private readonly Dictionary<string, ApplicationUiPane> createdPanes = new Dictionary<string, ApplicationUiPane>();

        private ApplicationUiPane GetApplicationUi()
        {
            // One pane per Excel window handle, so each window gets its own panel and mapping.
            var key = string.Format("TaskPane_({0})", Globals.ThisAddIn.Application.Hwnd);
            // Panes are created lazily on first access, which means any property read can add a
            // pane to Excel.
            if (!this.createdPanes.ContainsKey(key))
            {
                var appPane = new ApplicationUiPane
                              {
                                  Control = new SolneTraTaskPane(),
                                  Key = key
                              };
                // The pane must be registered with Excel before it is stored, so a failed Add
                // leaves no entry behind.
                appPane.TaskPane = Globals.ThisAddIn.CustomTaskPanes.Add(appPane.Control, Title);
                appPane.TaskPane.Width = 500;
                this.createdPanes[key] = appPane;
            }

            return this.createdPanes[key];
        }

        /// <summary>
        /// Gets the task pane.
        /// </summary>
        public CustomTaskPane TaskPane
        {
            get { return this.GetApplicationUi().TaskPane; }
        }

        /// <summary>
        /// Gets the task pane control.
        /// </summary>
        public SolneTraTaskPane TaskPaneControl
        {
            get { return this.GetApplicationUi().Control; }
        }

        /// <summary>
        /// Reads the current mapping from the control on each access, not a cached copy.
        /// </summary>
        public BoxConfigModel BoxConfigModel
        {
            get { return this.TaskPaneControl.GetModel(); }
        }

        public void Refresh()
        {
            this.TaskPaneControl.SetConfiguation(Functions.LoadBoxConfiguation());
        }

        /// <summary>
        /// Deletes the addin UI.
        /// </summary>
        public void DeleteAddinUI()
        {
            // GetApplicationUi never returns null; it creates a pane if none exists, so deleting
            // from a window without one first builds it.
            var addin = this.GetApplicationUi();
            if (addin != null)
            {
                // The mapping is saved before disposal, while the control can still report its
                // model.
                Functions.SaveBoxConfiguation(addin.Control.GetModel());
                this.createdPanes.Remove(addin.Key);
                addin.Dispose();
            }
        }
    }

    /// <summary>
    /// Holds a reference to an excel net window.
    /// </summary>
    internal class ApplicationUiPane
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the task pane.
        /// </summary>
        public CustomTaskPane TaskPane { get; set; }

        /// <summary>
        /// Gets or sets the control.
        /// </summary>
        public SolneTraTaskPane Control { get; set; }

        /// <summary>
        /// Calls dispose on the control
        /// </summary>
        public void Dispose()
        {
            // After disposal the object holds nulls, so it must not be reused or disposed twice.
            this.TaskPane.Dispose();
            this.Control.Dispose();
            this.TaskPane = null;
            this.Control = null;
        }
    }
}
