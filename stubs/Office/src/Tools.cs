// Stand-in for the VSTO runtime's add-in types (Microsoft.Office.Tools, Microsoft.Office.Tools.Excel): the
// add-in base whose Startup and Shutdown the host raises, the custom task panes Excel docks beside the
// workbook (held, not drawn), and the factory that hands out the ribbon factory.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase
    {
        public event EventHandler Startup;

        public event EventHandler Shutdown;

        /// <summary>Raised by the host once the add-in is loaded.</summary>
        public void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);

        /// <summary>Raised by the host before it unloads the add-in.</summary>
        public void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);
    }

    public class CustomTaskPane : IDisposable
    {
        private readonly List<CustomTaskPane> owner;

        internal CustomTaskPane(List<CustomTaskPane> owner, UserControl control, string title)
        {
            this.owner = owner;
            Control = control;
            Title = title;
        }

        public UserControl Control { get; }

        public string Title { get; }

        public bool Visible { get; set; }

        public int Width { get; set; }

        /// <summary>Removes the pane from Excel; the control stays the caller's.</summary>
        public void Dispose() => owner.Remove(this);
    }

    public class CustomTaskPaneCollection : List<CustomTaskPane>
    {
        public CustomTaskPane Add(UserControl control, string title)
        {
            var pane = new CustomTaskPane(this, control, title);
            Add(pane);
            return pane;
        }
    }
}

namespace Microsoft.Office.Tools.Excel
{
    public class ApplicationFactory
    {
        private readonly RibbonFactory ribbonFactory = new RibbonFactory();

        public RibbonFactory GetRibbonFactory() => ribbonFactory;
    }
}
