// The example: plays Excel for the add-in (SolneTra.ExcelVATBridge). A worksheet holds a VAT registration number, a period end
// and the nine box figures; the add-in is loaded, its pane maps those cells and the ribbon's three buttons
// are pressed. A timer plays the user at each dialog the add-in opens: prints it, agrees to the declaration
// and submits, then closes it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;
using Microsoft.Office.Tools.Ribbon;
using SolneTra.Domain;
using SolneTra.ExcelVATBridge;
using Timer = System.Windows.Forms.Timer;

namespace SolneTra.ExcelHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Directory.CreateDirectory(SolneTraFunctions.GetDatabaseFolder());
            var sheet = new Worksheet();
            sheet.Range["B1"].Value2 = "123456789";
            sheet.Range["B2"].Value2 = new DateTime(2024, 3, 31).ToOADate();
            double[] figures = { 1000, 0, 1000, 250, 750, 5000, 1250, 0, 0 };
            for (var i = 0; i < 9; i++)
                sheet.Range["B" + (i + 3)].Value2 = figures[i];

            // Excel loads the add-in and its ribbon; the ribbon's handlers run on Excel's UI thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var addIn = new ThisAddIn(new ApplicationFactory(), new Microsoft.Office.Interop.Excel.Application { ActiveSheet = sheet, Hwnd = 1 });
            addIn.OnStartup();
            var ribbon = new SolneTraRibbon();
            void Press(string label) => ribbon.Tabs[0].Groups[0].Items.OfType<RibbonButton>().Single(x => x.Label == label).PerformClick();

            Press("Show configuration");
            var pane = addIn.TaskPane.Control;
            pane.Controls.Find("VRN", true)[0].Text = "B1";
            pane.Controls.Find("PeriodEnd", true)[0].Text = "B2";
            for (var box = 1; box <= 9; box++)
                pane.Controls.Find("Box" + box, true)[0].Text = "B" + (box + 2);
            Console.WriteLine("Pane '{0}' shown: {1}; VRN in {2}, period end in {3}", addIn.TaskPane.Title, addIn.TaskPane.Visible, addIn.BoxConfigModel.VRN, addIn.BoxConfigModel.PeriodEnd);

            var user = new Timer { Interval = 300 };
            user.Tick += (s, e) => AnswerDialog();
            user.Start();
            Press("Display Client");
            Press("Upload to HMRC");
            // Display Client may still await the client look-up: let its message appear and be answered.
            var quiet = DateTime.Now.AddSeconds(5);
            while (DateTime.Now < quiet)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(50);
            }

            user.Stop();
            addIn.OnShutdown();
            Console.WriteLine("Mapping saved to " + Path.Combine(SolneTraFunctions.GetDatabaseFolder(), "ExcelVatMapping.json"));
        }

        /// <summary>The user at the open dialog: reads it and answers it.</summary>
        private static void AnswerDialog()
        {
            var dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal);
            if (dialog is FDeclaration)
            {
                var agree = (CheckBox)dialog.Controls.Find("Agree", true)[0];
                var text = dialog.Controls.Find("Figures", true)[0].Text;
                var submitting = agree.Checked && !agree.Enabled && !text.StartsWith("The VAT return was submitted");
                if (submitting)
                    return;
                Console.WriteLine("[{0}]{1}{2}", dialog.Text, Environment.NewLine, text);
                if (agree.Enabled && !agree.Checked)
                {
                    agree.Checked = true;
                    ((Button)dialog.Controls.Find("Accept", true)[0]).PerformClick();
                }
                else
                    dialog.Close();
            }
            else if (dialog != null)
            {
                // A message box: Mono keeps it in OpenForms, with its text in msgbox_text; on Windows the
                // native box waits for a click.
                var message = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dialog);
                Console.WriteLine("[{0}] {1}", dialog.Text, message);
                dialog.Close();
            }
        }
    }
}
