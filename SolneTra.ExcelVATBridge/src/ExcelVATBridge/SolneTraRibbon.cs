/*
 * Handles the clicks wired up by the ribbon's designer code: one shows the add-in's task pane, one
 * opens the declaration form as a modal dialog over the box configuration, and one reads a VAT
 * number from the active sheet, looks up its client and loads it into a new domain session. Errors
 * in the lookup path appear in a message box.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using System;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace SolneTra.ExcelVATBridge
{
    public partial class SolneTraRibbon
    {
        /// <summary>
        /// Caption for the error message boxes.
        /// </summary>
        private const string Title = "MTD SolneTra";

        private void SolneTraRibbon_Load(object sender, RibbonUIEventArgs e)
        {
        }

        private void ShowPaneClick(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.TaskPane.Visible = true;
        }

        private void UploadClick(object sender, RibbonControlEventArgs e)
        {
            using (var form = new FDeclaration(Globals.ThisAddIn.BoxConfigModel))
                form.ShowDialog();
        }

        private async void DisplayClientClick(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // The wait cursor is reset on the error path and again after the try block.
                Cursor.Current = Cursors.WaitCursor;

                var session = new Session.DomainSession();
                var activeSheet = (Worksheet) Globals.ThisAddIn.Application.ActiveSheet;
                var vatNumber = string.Empty;

                // Any failure reading the cell leaves vatNumber empty, so the check below reports
                // it as an invalid VAT number.
                try
                {
                    vatNumber = GetVATNumber(activeSheet, Globals.ThisAddIn.BoxConfigModel.VRN);
                }
                catch
                {
                }

                if (string.IsNullOrEmpty(vatNumber))
                    throw new InvalidOperationException("Unable to set a valid VAT number.");

                var client = await session.DataRepository.Clients.GetClientFromVatNumberAsync(vatNumber);

                if (client == null)
                    throw new InvalidOperationException("Unable to find a client with the VAT number ‘" + vatNumber + "’.");

                // Runs only after the lookup has found a client for this number.
                session.LoadVATClient(vatNumber);
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(ex.Message, Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// cell is the address held in the configuration's VRN; a cell value of " 123 " returns
        /// "123", and a blank cell returns an empty string.
        /// </summary>
        private string GetVATNumber(Worksheet activeSheet, string cell)
        {
            var result = string.Empty;

            var range = activeSheet.Range[cell];

            if (range == null)
                throw new InvalidCastException();

            if (range.Value2 != null)
                result = range.Value2.ToString().Trim();

            return result;
        }
    }
}
