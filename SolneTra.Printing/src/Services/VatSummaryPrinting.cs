/*
 * Prints a VAT return's nine boxes for one client and period from a VatSummaryEntity. The layout
 * is fixed: boxes 1 to 3 fit their label and amount on one line. Boxes 4 to 9 print the box number
 * with the first half of the label, then the rest of the label with the amount. The last argument
 * of each money call is false for boxes 1 to 5 and true for boxes 6 to 9.
 */
using System;
using PdfSharp.Charting;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Models;
using SolneTra.Printing.Base;
using SolneTra.Printing.Interfaces;

namespace SolneTra.Printing.Services
{
    /// <summary>
    /// Class for creating report for business entity
    /// </summary>
    /// <seealso cref="SolneTra.Printing.Base.PrintingBase" />
    /// <seealso cref="SolneTra.Printing.Interfaces.IPrintDocument" />
    internal class VatSummaryPrinting : PrintingBase, IPrintDocument
    {
        private readonly BusinessEntity client;
        private readonly VatSummaryEntity vatSummary;
        private readonly DateTime @from;
        private readonly DateTime to;

        /// <summary>
        /// Unlike the other report types, this one passes the messaging service to its PrintingBase
        /// constructor.
        /// </summary>
        public VatSummaryPrinting(IMessagingService messagingService, BusinessEntity client, VatSummaryEntity vatSummary, DateTime from, DateTime to)
            : base(messagingService)
        {
            this.client = client;
            this.vatSummary = vatSummary;
            this.@from = @from;
            this.to = to;

            RenderPage = s => RenderDocument(s);
        }

        public Action<bool> RenderPage { get; }

        /// <summary>
        /// The period end date uses a fixed day-month-year format with dashes, independent of
        /// culture.
        /// </summary>
        public override string Title => string.Format("{0} - VAT Return (period ending {1})", client.DisplayName, to.ToString("dd-MM-yyyy")); 

        public override void RenderDocument(bool forScreen = false)
        {
            // There is no null guard: client and vatSummary must both be non-null before
            // rendering.
            BeginPrinting(forScreen);

            PrintTitle("VAT Period Summary");
            AddBlankRow();
            PrintSubTitle(client.DisplayName + " - " + client.VATNumber, false);
            AddBlankRow(.3);
            PrintSmallTitle(string.Format("Period {0} to {1}", from.ToShortDateString(), to.ToShortDateString()), false);
            AddBlankRow(4);
            // Set after the headings, so only the box lines are indented.
            LeftOffset = 45;
           
            PrintBoxNumberLineAndMoney("1.", "VAT due on sales and other outputs", vatSummary.VatDueSales, false);
            AddBlankRow();
            PrintBoxNumberLineAndMoney("2.", "VAT due on acquisitions from other EC Member States", vatSummary.VatDueAcquisitions, false);
            AddBlankRow();
            PrintBoxNumberLineAndMoney("3.", "Total VAT due (the sum of boxes 1 and 2)", vatSummary.TotalVatDue, false);
            AddBlankRow();
            // The label is split over two calls so the amount lines up with the second line of
            // text.
            PrintBoxNumberAndLine("4.", "VAT reclaimed on purchases and other");
            PrintLineAndMoney("inputs (including acquisitions from the EC)", vatSummary.VatReclaimedCurrPeriod, false);
            AddBlankRow();
            PrintBoxNumberAndLine("5.", "Net VAT to be paid to HMRC or reclaimed by you");
            PrintLineAndMoney("(Difference between boxes 3 and 4)", vatSummary.NetVatDue, false);
            AddBlankRow();
            PrintBoxNumberAndLine("6.", "Total value of sales and all other outputs excluding any");
            // From box 6 onward the final argument switches to true.
            PrintLineAndMoney("VAT. Include your box 8 figure", vatSummary.TotalValueSalesExVAT, true);
            AddBlankRow();
            PrintBoxNumberAndLine("7.", "Total value of purchases and all other inputs excluding");
            PrintLineAndMoney("any VAT (including exempt purchases)", vatSummary.TotalValuePurchasesExVAT, true);
            AddBlankRow();
            PrintBoxNumberAndLine("8.", "Total value of all supplies of goods and related costs");
            PrintLineAndMoney("excluding any VAT, to other EC member states", vatSummary.TotalValueGoodsSuppliedExVAT, true);
            AddBlankRow();
            PrintBoxNumberAndLine("9.", "Total value of acquisitions of goods and related costs");
            PrintLineAndMoney("excluding any VAT, from other EC member states", vatSummary.TotalAcquisitionsExVAT, true);
            AddBlankRow();

            EndPrinting();
        }
    }
}
