// Stand-in for the VSTO ribbon (Microsoft.Office.Tools.Ribbon) and office's RibbonControlSize
// (Microsoft.Office.Core): a ribbon holds tabs, groups and buttons with their settings, draws nothing;
// a host presses a button with PerformClick, as Excel does on a click.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Microsoft.Office.Core
{
    public enum RibbonControlSize
    {
        RibbonControlSizeRegular,
        RibbonControlSizeLarge
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    using Microsoft.Office.Core;

    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
    }

    public class RibbonUIEventArgs : EventArgs
    {
    }

    /// <summary>Creates the ribbon's parts and keeps the ribbons built with it.</summary>
    public class RibbonFactory
    {
        internal readonly List<RibbonBase> Ribbons = new List<RibbonBase>();

        public RibbonTab CreateRibbonTab() => new RibbonTab();

        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();

        public RibbonButton CreateRibbonButton() => new RibbonButton();

        public RibbonSeparator CreateRibbonSeparator() => new RibbonSeparator();
    }

    public abstract class RibbonComponent : Component
    {
        public string Name { get; set; }

        public string Label { get; set; }

        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformLayout()
        {
        }
    }

    public class RibbonBase : RibbonComponent
    {
        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            factory.Ribbons.Add(this);
        }

        public RibbonFactory Factory { get; }

        public string RibbonType { get; set; }

        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();

        public event RibbonUIEventHandler Load;
    }

    public class RibbonTab : RibbonComponent
    {
        public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup : RibbonComponent
    {
        public List<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public class RibbonControl : RibbonComponent
    {
    }

    public class RibbonSeparator : RibbonControl
    {
    }

    public class RibbonButton : RibbonControl
    {
        public RibbonControlSize ControlSize { get; set; }

        public Image Image { get; set; }

        public bool ShowImage { get; set; }

        public event RibbonControlEventHandler Click;

        /// <summary>What Excel does when the user clicks the button.</summary>
        public void PerformClick() => Click?.Invoke(this, new RibbonControlEventArgs());
    }

    /// <summary>The add-in's ribbons by type, as the VSTO-generated ThisRibbonCollection reads them.</summary>
    public abstract class RibbonCollectionBase
    {
        private readonly RibbonFactory factory;

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            this.factory = factory;
        }

        protected T GetRibbon<T>() where T : RibbonBase => factory.Ribbons.OfType<T>().FirstOrDefault();
    }
}
