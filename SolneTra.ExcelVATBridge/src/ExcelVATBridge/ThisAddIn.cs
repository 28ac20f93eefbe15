namespace SolneTra.ExcelVATBridge
{
    using System;
    using Microsoft.Office.Tools;

    public partial class ThisAddIn
    {
        private TaskPaneManager taskPaneManager;

        /// <summary>
        /// The mapping pane of the active Excel window.
        /// </summary>
        public CustomTaskPane TaskPane => this.taskPaneManager.TaskPane;

        /// <summary>
        /// The cells mapped in that pane.
        /// </summary>
        public BoxConfigModel BoxConfigModel => this.taskPaneManager.BoxConfigModel;

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // Fills the pane from ExcelVatMapping.json.
            this.taskPaneManager = new TaskPaneManager();
            this.taskPaneManager.Refresh();
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            // Saves the pane's mapping and removes the pane.
            this.taskPaneManager.DeleteAddinUI();
        }

        private void InternalStartup()
        {
            this.Startup += this.ThisAddIn_Startup;
            this.Shutdown += this.ThisAddIn_Shutdown;
        }
    }
}
