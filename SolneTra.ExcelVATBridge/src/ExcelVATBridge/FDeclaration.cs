/*
 * Reads the mapped cells of the active worksheet once, when the form is built, into a VAT
 * registration number, a period end and a VatSummaryEntity. It lists them with any validation
 * problems. The declaration checkbox is enabled only when the reading succeeded and validation
 * found nothing, and ticking it is the only way to enable the submit button. On submit the summary
 * is tied to the client's period and saved with its liability, then the period is finalised and
 * its submission sent. Any failure is shown in the figures box, and the controls are enabled again
 * for another try.
 */
namespace SolneTra.ExcelVATBridge
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Domain;
    using Domain.Models;
    using Microsoft.Office.Interop.Excel;
    using Session;

    /// <summary>
    /// Shows the figures the mapped cells of the active sheet hold and HMRC's declaration; on acceptance the
    /// figures become the summary of the client's period ending on the mapped date, which is finalised and
    /// submitted to HMRC.
    /// </summary>
    public class FDeclaration : Form
    {
        private const string Title = "MTD SolneTra - VAT return";

        /// <summary>
        /// Indexed by box number minus one, in the same order as the values array built in the
        /// constructor, so entry 0 labels box 1 and entry 8 labels box 9.
        /// </summary>
        private static readonly string[] BoxNames =
        {
            "VAT due on sales and other outputs",
            "VAT due on acquisitions from other EC Member States",
            "Total VAT due",
            "VAT reclaimed on purchases and other inputs",
            "Net VAT to pay to HMRC or reclaim",
            "Total value of sales and all other outputs excluding any VAT",
            "Total value of purchases and all other inputs excluding any VAT",
            "Total value of all supplies of goods and related costs, excluding any VAT, to other EC Member States",
            "Total value of acquisitions of goods and related costs, excluding any VAT, from other EC Member States"
        };

        /// <summary>
        /// These three are assigned only inside the constructor's try block. If reading fails they
        /// keep their defaults, but the checkbox then stays disabled, so AcceptClick never runs
        /// with them unset.
        /// </summary>
        private readonly string vrn;
        private readonly DateTime periodEnd;
        private readonly VatSummaryEntity summary;
        private readonly TextBox figures = new TextBox { Name = "Figures", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private readonly CheckBox agree = new CheckBox { Name = "Agree", Dock = DockStyle.Bottom, Height = 60, Enabled = false,
            Text = "When you submit this VAT information you are making a legal declaration that the information is true and complete. A false declaration can result in prosecution." };
        /// <summary>
        /// Starts disabled and is enabled only through the checkbox's CheckedChanged handler, so a
        /// submission always follows a ticked declaration.
        /// </summary>
        private readonly Button accept = new Button { Name = "Accept", Text = "Submit to HMRC", Dock = DockStyle.Right, Width = 140, Enabled = false };

        public FDeclaration(BoxConfigModel model)
        {
            this.Text = Title;
            this.Width = 640;
            this.Height = 520;
            var cancel = new Button { Text = "Cancel", Dock = DockStyle.Right, Width = 100, DialogResult = DialogResult.Cancel };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 32 };
            buttons.Controls.AddRange(new Control[] { this.accept, cancel });
            this.Controls.AddRange(new Control[] { this.figures, this.agree, buttons });
            this.CancelButton = cancel;
            this.agree.CheckedChanged += (s, e) => this.accept.Enabled = this.agree.Checked;
            this.accept.Click += this.AcceptClick;

            try
            {
                // An incomplete mapping ends here: the catch below puts this message in the
                // figures box and the checkbox stays disabled.
                if (!model.HasAllData())
                    throw new InvalidOperationException("Map the cells of the VAT registration number, the period end and the boxes in the configuration pane first.");

                // Reads from whichever sheet is active when the form is opened.
                var sheet = (Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
                // An empty box cell counts as 0; Excel holds a date as its OLE date number.
                decimal Box(string cell) => string.IsNullOrEmpty(cell) ? 0m : Convert.ToDecimal(sheet.Range[cell].Value2);
                var end = sheet.Range[model.PeriodEnd].Value2;
                // A date-formatted cell gives a double such as 45382.0, which FromOADate turns
                // into a DateTime. Any other value, such as text, goes through Convert.ToDateTime
                // and throws if it cannot be parsed.
                this.periodEnd = end is double oaDate ? DateTime.FromOADate(oaDate) : Convert.ToDateTime(end);
                // Trimmed before being shown and before AcceptClick looks the client up by it, so
                // spaces around the number in the cell take no part in the lookup.
                this.vrn = Convert.ToString(sheet.Range[model.VRN].Value2).Trim();
                this.summary = new VatSummaryEntity
                {
                    VatDueSales = Box(model.Box1),
                    VatDueAcquisitions = Box(model.Box2),
                    TotalVatDue = Box(model.Box3),
                    VatReclaimedCurrPeriod = Box(model.Box4),
                    NetVatDue = Box(model.Box5),
                    TotalValueSalesExVAT = Box(model.Box6),
                    TotalValuePurchasesExVAT = Box(model.Box7),
                    TotalValueGoodsSuppliedExVAT = Box(model.Box8),
                    TotalAcquisitionsExVAT = Box(model.Box9)
                };
                // Kept in box order so that index i pairs with BoxNames[i]. With N2 formatting in
                // an English culture, 1250 in box 5 reads 'Box 5  Net VAT to pay to HMRC or
                // reclaim: 1,250.00'.
                var values = new[] { this.summary.VatDueSales, this.summary.VatDueAcquisitions, this.summary.TotalVatDue, this.summary.VatReclaimedCurrPeriod, this.summary.NetVatDue,
                    this.summary.TotalValueSalesExVAT, this.summary.TotalValuePurchasesExVAT, this.summary.TotalValueGoodsSuppliedExVAT, this.summary.TotalAcquisitionsExVAT };
                // Validation messages go below the boxes after a blank line, and any message keeps
                // the declaration disabled.
                var problems = this.summary.Validate().ToList();
                this.figures.Lines = new[] { "VAT registration number: " + this.vrn, "Period ending: " + this.periodEnd.ToLongDateString(), string.Empty }
                    .Concat(values.Select((value, i) => "Box " + (i + 1) + "  " + BoxNames[i] + ": " + value.ToString("N2")))
                    .Concat(problems.Count > 0 ? new[] { string.Empty }.Concat(problems) : new string[0]).ToArray();
                this.agree.Enabled = problems.Count == 0;
            }
            catch (Exception ex)
            {
                // Covers a missing mapping, a non-numeric box cell and an unreadable date alike:
                // only the message is shown, in place of the figures.
                this.figures.Text = ex.Message;
            }
        }

        private async void AcceptClick(object sender, EventArgs e)
        {
            // Both controls are disabled before the first await, so a second click cannot start a
            // parallel submission. They are enabled again only on failure, so after a successful
            // submission the form offers no further submit.
            this.accept.Enabled = this.agree.Enabled = false;
            this.Cursor = Cursors.WaitCursor;
            try
            {
                var session = new DomainSession();
                // Each of these stops the submission before anything is written: no client with
                // the sheet's VAT number, no period ending on the sheet's date, a locked period,
                // or a period not in summary mode.
                var client = await session.DataRepository.Clients.GetClientFromVatNumberAsync(this.vrn)
                    ?? throw new InvalidOperationException("Unable to find a client with the VAT number ‘" + this.vrn + "’.");
                var period = await session.DataRepository.VAT.GetUpdatePeriodFromEndDateAsync(client.Id, this.periodEnd)
                    ?? throw new InvalidOperationException("The client has no VAT period ending " + this.periodEnd.ToShortDateString() + ".");
                if (period.IsUpdatePeriodLocked || period.DataEntryMode != PeriodDataEntryMode.Summary)
                    throw new InvalidOperationException("The VAT period ending " + this.periodEnd.ToShortDateString() + " is already finalised or takes its figures from transactions.");

                // Links the summary to the found period. The summary, its net VAT as the period
                // liability and the usage record are all written before the period is finalised.
                this.summary.VatPeriodId = period.Id;
                await session.DataRepository.VAT.UpdateVatSummaryAsync(this.summary);
                await session.DataRepository.VAT.UpdatePeriodLiabilityAsync(period.Id, this.summary.NetVatDue);
                await session.DataRepository.VAT.AddImportUsageAsync(ImportProcess.ExcelAddin);

                // The result of FinaliseVatPeriodAsync is the key passed to GetSubmissionAsync,
                // and a null submission is reported as a finalisation failure. That single
                // submission is then sent.
                var submission = await session.DataRepository.Submissions.GetSubmissionAsync(await session.DomainService.FinaliseVatPeriodAsync(period))
                    ?? throw new InvalidOperationException("The VAT period could not be finalised.");
                await session.DomainService.SubmitPendingSubmissionsAsync(new List<SubmissionEntity> { submission });

                this.figures.Text = "The VAT return was submitted to HMRC.";
            }
            catch (Exception ex)
            {
                // An AggregateException is flattened into one line per inner message, so several
                // failures are all listed.
                var messages = ex is AggregateException all ? all.InnerExceptions.Select(x => x.Message) : new[] { ex.Message };
                this.figures.Text = string.Join(Environment.NewLine, messages);
                this.accept.Enabled = this.agree.Enabled = true;
            }

            // Reached after success and failure alike, since neither path rethrows.
            this.Cursor = Cursors.Default;
        }
    }
}
