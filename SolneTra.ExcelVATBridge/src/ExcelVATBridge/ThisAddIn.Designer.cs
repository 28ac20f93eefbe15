namespace SolneTra.ExcelVATBridge
{
    using Microsoft.Office.Tools;
    using Microsoft.Office.Tools.Excel;

    /// <summary>
    /// The Office tools' generated part of the add-in: what the host hands over (Excel, the task panes,
    /// the factory), reached by the add-in through <see cref="Globals"/>.
    /// </summary>
    public sealed partial class ThisAddIn : AddInBase
    {
        internal Microsoft.Office.Interop.Excel.Application Application;

        internal CustomTaskPaneCollection CustomTaskPanes;

        public ThisAddIn(ApplicationFactory factory, Microsoft.Office.Interop.Excel.Application application)
        {
            Globals.Factory = factory;
            Globals.ThisAddIn = this;
            this.Application = application;
            this.CustomTaskPanes = new CustomTaskPaneCollection();
            this.InternalStartup();
        }
    }

    internal sealed partial class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }

        internal static ApplicationFactory Factory { get; set; }
    }
}
