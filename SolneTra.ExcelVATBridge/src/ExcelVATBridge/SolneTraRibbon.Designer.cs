namespace SolneTra.ExcelVATBridge
{
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.Office.Tools.Ribbon;

    public partial class SolneTraRibbon : RibbonBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public SolneTraRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SolneTra = this.Factory.CreateRibbonTab();
            this.group1 = this.Factory.CreateRibbonGroup();
            this.Upload = this.Factory.CreateRibbonButton();
            this.separator1 = this.Factory.CreateRibbonSeparator();
            this.DisplayClient = this.Factory.CreateRibbonButton();
            this.ShowPane = this.Factory.CreateRibbonButton();
            this.SolneTra.SuspendLayout();
            this.group1.SuspendLayout();
            this.SuspendLayout();
            // 
            // SolneTra
            // 
            this.SolneTra.Groups.Add(this.group1);
            this.SolneTra.Label = "MTD SolneTra";
            this.SolneTra.Name = "SolneTra";
            // 
            // group1
            // 
            this.group1.Items.Add(this.Upload);
            this.group1.Items.Add(this.separator1);
            this.group1.Items.Add(this.DisplayClient);
            this.group1.Items.Add(this.ShowPane);
            this.group1.Label = "MTD SolneTra - VAT";
            this.group1.Name = "group1";
            // 
            // Upload
            // 
            this.Upload.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.Upload.Image = global::SolneTra.ExcelVATBridge.Properties.Resources.Upload32;
            this.Upload.Label = "Upload to HMRC";
            this.Upload.Name = "Upload";
            this.Upload.ShowImage = true;
            this.Upload.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.UploadClick);
            // 
            // separator1
            // 
            this.separator1.Name = "separator1";
            // 
            // DisplayClient
            // 
            this.DisplayClient.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.DisplayClient.Image = global::SolneTra.ExcelVATBridge.Properties.Resources.support;
            this.DisplayClient.Label = "Display Client";
            this.DisplayClient.Name = "DisplayClient";
            this.DisplayClient.ShowImage = true;
            this.DisplayClient.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.DisplayClientClick);
            // 
            // ShowPane
            // 
            this.ShowPane.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.ShowPane.Image = global::SolneTra.ExcelVATBridge.Properties.Resources.product;
            this.ShowPane.Label = "Show configuration";
            this.ShowPane.Name = "ShowPane";
            this.ShowPane.ShowImage = true;
            this.ShowPane.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.ShowPaneClick);
            // 
            // SolneTraRibbon
            // 
            this.Name = "SolneTraRibbon";
            this.RibbonType = "Microsoft.Excel.Workbook";
            this.Tabs.Add(this.SolneTra);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.SolneTraRibbon_Load);
            this.SolneTra.ResumeLayout(false);
            this.SolneTra.PerformLayout();
            this.group1.ResumeLayout(false);
            this.group1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        internal RibbonTab SolneTra;
        internal RibbonGroup group1;
        internal RibbonButton Upload;
        internal RibbonSeparator separator1;
        internal RibbonButton DisplayClient;
        internal RibbonButton ShowPane;
    }

    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
    internal sealed class ThisRibbonCollection : RibbonCollectionBase
    {
        internal ThisRibbonCollection(RibbonFactory factory)
            : base(factory)
        {
        }

        internal SolneTraRibbon SolneTraRibbon
        {
            get { return this.GetRibbon<SolneTraRibbon>(); }
        }
    }
}
