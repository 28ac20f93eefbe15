using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;
using Microsoft.Office.Tools.Ribbon;
using SolneTra.Domain;
using SolneTra.ExcelVATBridge;
using Xunit;

namespace SolneTra.Tests.Excel
{
    /// <summary>
    /// Excel played here: a sheet holding a VAT registration number (B1), a period end (B2, kept as Excel keeps
    /// a date) and the nine box figures (B3:B11); the add-in loaded, the cells mapped in its pane and the
    /// ribbon pressed. WinForms needs an X display (xvfb-run). Display Client and the declaration's
    /// acceptance start SolneTra.Session's DomainSession, which Mono cannot build (its MefBootstrapper calls WPF).
    /// </summary>
    public class ExcelAddInTests
    {
        private static readonly string MappingFile = Path.Combine(SolneTraFunctions.GetDatabaseFolder(), "ExcelVatMapping.json");
        private readonly Worksheet sheet = new Worksheet();
        private ThisAddIn addIn;
        private SolneTraRibbon ribbon;

        public ExcelAddInTests()
        {
            Directory.CreateDirectory(SolneTraFunctions.GetDatabaseFolder());
            sheet.Range["B1"].Value2 = "123456789";
            sheet.Range["B2"].Value2 = new DateTime(2024, 3, 31).ToOADate();
            double[] figures = { 1000, 0, 1000, 250, 750, 5000, 1250, 0, 0 };
            for (var i = 0; i < 9; i++)
                sheet.Range["B" + (i + 3)].Value2 = figures[i];
        }

        private void StartExcel()
        {
            addIn = new ThisAddIn(new ApplicationFactory(), new Microsoft.Office.Interop.Excel.Application { ActiveSheet = sheet, Hwnd = 1 });
            addIn.OnStartup();
            ribbon = new SolneTraRibbon();
        }

        private void Press(string label) => ribbon.Tabs.Single().Groups.Single().Items.OfType<RibbonButton>().Single(x => x.Label == label).PerformClick();

        /// <summary>The user types the cells' addresses into the pane.</summary>
        private void Map()
        {
            var pane = addIn.TaskPane.Control;
            pane.Controls.Find("VRN", true)[0].Text = "B1";
            pane.Controls.Find("PeriodEnd", true)[0].Text = "B2";
            for (var box = 1; box <= 9; box++)
                pane.Controls.Find("Box" + box, true)[0].Text = "B" + (box + 2);
        }

        /// <summary>The user at the declaration that pressing Upload opens: reads it and cancels.</summary>
        private (string Text, bool CanAgree) UploadAndRead()
        {
            var seen = default((string, bool));
            var user = new Timer { Interval = 100 };
            user.Tick += (s, e) =>
            {
                var form = System.Windows.Forms.Application.OpenForms.OfType<FDeclaration>().SingleOrDefault();
                if (form == null) return;
                user.Stop();
                seen = (form.Controls.Find("Figures", true)[0].Text, form.Controls.Find("Agree", true)[0].Enabled);
                form.Close();
            };
            user.Start();
            Press("Upload to HMRC");
            return seen;
        }

        [Fact]
        public void ShowConfiguration_PaneMappingIsSavedAtShutdownAndLoadedAtStartup()
        {
            File.Delete(MappingFile);
            StartExcel();
            Press("Show configuration");
            Assert.True(addIn.TaskPane.Visible);
            Map();
            addIn.OnShutdown();

            StartExcel();
            var model = addIn.BoxConfigModel;
            Assert.Equal(("B1", "B2", "B3", "B11"), (model.VRN, model.PeriodEnd, model.Box1, model.Box9));
        }

        [Fact]
        public void Upload_DeclarationShowsTheMappedCellsFigures()
        {
            StartExcel();
            Map();
            sheet.Range["B10"].Value2 = null;

            var (text, canAgree) = UploadAndRead();
            Assert.Contains("VAT registration number: 123456789", text);
            Assert.Contains("Period ending: " + new DateTime(2024, 3, 31).ToLongDateString(), text);
            Assert.Contains("Box 5  Net VAT to pay to HMRC or reclaim: " + 750m.ToString("N2"), text);
            Assert.Contains("Box 8  Total value of all supplies of goods and related costs, excluding any VAT, to other EC Member States: " + 0m.ToString("N2"), text);
            Assert.True(canAgree);
        }

        [Fact]
        public void Upload_FiguresThatDoNotAddUpAreListedAndCannotBeDeclared()
        {
            StartExcel();
            Map();
            sheet.Range["B5"].Value2 = 900d;

            var (text, canAgree) = UploadAndRead();
            Assert.Contains("‘Total VAT due’ should be equal to the sum", text);
            Assert.False(canAgree);
        }
    }
}
