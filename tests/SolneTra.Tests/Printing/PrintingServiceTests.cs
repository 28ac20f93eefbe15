/*
 * Tests the printing service's reports and invoice by reading back the text of the PDFs they
 * produce. MEF composes the service together with ViewerCatcher, which keeps the viewer window the
 * service opens and throws on any other dialog call. Each test sets the culture to en-GB and
 * Dispose restores it, so dates and amounts print in one form. SavedPdfText renders the viewer's
 * document and saves it to memory. PdfText joins the raw content streams of every page, where PDF
 * shows text in parentheses, which is why expected strings are often wrapped in them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Caliburn.Micro;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using SolneTra.Common.UI.BaseClasses;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using SolneTra.Printing;
using SolneTra.Printing.Base;
using SolneTra.Printing.ViewModels;
using Xunit;

namespace SolneTra.Tests.Printing
{
    /// <summary>Takes the viewer window the printing service opens, in place of the WPF messaging service.</summary>
    [Export(typeof(IMessagingService))]
    public class ViewerCatcher : IMessagingService
    {
        /// <summary>
        /// The window last passed to DisplayWindow; a later one replaces it.
        /// </summary>
        public Screen Window;
        public bool? DisplayWindow(Screen window, bool isModal = false) { Window = window; return true; }
        /// <summary>
        /// Any message fails the test, and the exception carries the message text.
        /// </summary>
        public DialogResponse ShowMessage(string message, DialogType dialogueType, string header = null, bool displayLicence = false) => throw new NotSupportedException(message);
        public DialogResponse ShowFinalisePeriodDialog(bool fromBulkImport = false) => throw new NotSupportedException();
        public bool? DisplayDialog<T>(DialogBase<T> dialog) where T : class, new() => throw new NotSupportedException();
        public bool? DisplayDialog<T>(bool displayCaption = false) where T : Screen => throw new NotSupportedException();
        public bool? DisplayDialog(Screen dialog, bool displayCaption = true) => throw new NotSupportedException();
        /// <summary>
        /// Exceptions the service reports are rethrown, so the test fails with them.
        /// </summary>
        public void DisplayException(Exception ex) => throw ex;
        public void DisplayValidationErrors(IEnumerable<DataValidation> validations) => throw new NotSupportedException();
    }

    public class PrintingServiceTests : IDisposable
    {
        /// <summary>
        /// The culture is captured at construction so Dispose can put it back; xUnit builds a new
        /// instance for each test.
        /// </summary>
        private readonly CultureInfo culture = CultureInfo.CurrentCulture;
        private readonly ViewerCatcher viewer;
        private readonly IPrintingService printing;
        private readonly BusinessEntity client = new BusinessEntity { ClientName = "Acme Joinery Ltd", VATNumber = "GB123456789" };

        public PrintingServiceTests()
        {
            // en-GB fixes the formats asserted below, such as day-first dates and comma-grouped
            // amounts.
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            // ViewerCatcher's Export attribute makes it the IMessagingService this container gives
            // the printing service.
            var container = new CompositionContainer(new TypeCatalog(typeof(PrintingService), typeof(ViewerCatcher)));
            printing = container.GetExportedValue<IPrintingService>();
            // MEF shares parts by default, so this is the same instance the service imported.
            viewer = container.GetExportedValue<IMessagingService>() as ViewerCatcher;
        }

        public void Dispose() => CultureInfo.CurrentCulture = culture;

        /// <summary>What the viewer's "Save as PDF" writes (less its file dialog), read back as the text of its pages.</summary>
        private string SavedPdfText()
        {
            // Throws if the service opened no window or a window of another kind.
            var document = ((PdfViewerViewModel)viewer.Window).PrintDocument;
            document.RenderPage(false);
            var pdf = (PdfDocument)typeof(PrintingBase).GetField("pdfDoc", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(document);
            var stream = new MemoryStream();
            // Passing false leaves the stream open for PdfText to read.
            pdf.Save(stream, false);
            return PdfText(stream);
        }

        internal static string PdfText(Stream stream)
        {
            // Import mode opens the saved PDF so its pages can be read.
            var pages = PdfReader.Open(stream, PdfDocumentOpenMode.Import).Pages.Cast<PdfPage>();
            // Each page's content reference is resolved and its unfiltered stream is decoded one
            // byte per character, so the text operators can be searched as strings.
            return string.Concat(pages.SelectMany(p => p.Contents.Elements).Select(e => Encoding.GetEncoding(28591).GetString(((PdfDictionary)((PdfReference)e).Value).Stream.UnfilteredValue)));
        }

        [Fact]
        public void VatSummaryReport_PrintsTheNineBoxesAndSavesAgainAlike()
        {
            // Box 3 is Box 1 plus Box 2 (1234.56 + 10 = 1244.56), and Box 5 is Box 3 minus Box 4
            // (1244.56 - 244.06 = 1000.50).
            var summary = new VatSummaryEntity { VatDueSales = 1234.56m, VatDueAcquisitions = 10m, TotalVatDue = 1244.56m, VatReclaimedCurrPeriod = 244.06m, NetVatDue = 1000.50m, TotalValueSalesExVAT = 6172m, TotalValuePurchasesExVAT = 1220m, TotalValueGoodsSuppliedExVAT = 0m, TotalAcquisitionsExVAT = 50m };
            printing.PrintVATSummaryReport(client, summary, new DateTime(2024, 1, 1), new DateTime(2024, 3, 31));

            var text = SavedPdfText();
            Assert.Contains("(Acme Joinery Ltd - GB123456789)", text);
            Assert.Contains("(Period 01/01/2024 to 31/03/2024)", text);
            // Boxes 1 to 5 are expected with pence, and boxes 6 to 9 as whole pounds. The closing
            // parenthesis shows that nothing follows those figures.
            foreach (var figure in new[] { "£1,234.56", "£10.00", "£1,244.56", "£244.06", "£1,000.50", "£6,172)", "£1,220)", "£0)", "£50)" })
                Assert.Contains(figure, text);
            // A cancelled save renders too; the next save holds the pages once.
            ((PdfViewerViewModel)viewer.Window).PrintDocument.RenderPage(false);
            Assert.Equal(text, SavedPdfText());
        }

        [Fact]
        public void VatSubmissionReport_PrintsRequestAndHmrcReceipt()
        {
            // Request and Response are JSON with single quotes, and the report prints fields from
            // both.
            var submission = new SubmissionEntity
            {
                Status = SubmissionStatus.Accepted, DateStatusUpdated = new DateTime(2024, 5, 2, 9, 30, 0), CorrelationId = "c0ffee-42",
                Request = "{'periodKey':'24A1','vatDueSales':105.5,'netVatDue':80.25,'totalValueSalesExVAT':600,'finalised':true}",
                Response = "{'processingDate':'2024-05-02T09:30:00Z','formBundleNumber':'256660290587','chargeRefNumber':'XM002610011594'}",
            };
            printing.PrintVATSubmissionReport(client, submission, new DateTime(2024, 1, 1), new DateTime(2024, 3, 31));

            var text = SavedPdfText();
            // Under en-GB, DateStatusUpdated prints day first with the time.
            Assert.Contains("(Accepted by HMRC on 02/05/2024 09:30:00)", text);
            // Decimals in the request print with two places (105.5 as 105.50) and whole numbers
            // without (600); finalised prints as True.
            foreach (var figure in new[] { "(105.50)", "(80.25)", "(600)", "(True)", "(c0ffee-42)", "(256660290587)", "(XM002610011594)" })
                Assert.Contains(figure, text);
        }

        [Fact]
        public void VatSubmissionReport_RejectedWithoutAnErrorListPrintsHmrcsCodeAndMessage()
        {
            // Only Status and a Response holding just a code and a message are set.
            var submission = new SubmissionEntity { Status = SubmissionStatus.Rejected, Response = "{'code':'DUPLICATE_SUBMISSION','message':'The VAT return was already submitted.'}" };
            printing.PrintVATSubmissionReport(client, submission, new DateTime(2024, 1, 1), new DateTime(2024, 3, 31));

            var text = SavedPdfText();
            Assert.Contains("(DUPLICATE_SUBMISSION)", text);
            Assert.Contains("(The VAT return was already submitted.)", text);
        }

        [Fact]
        public void ClientStatusReport_ListsEveryClientWithItsStatus()
        {
            // The second row has no company name and no status set. Its name is expected from the
            // first and last names, and its status as Data entry.
            var rows = new List<ClientPeriodStatus>
            {
                new ClientPeriodStatus { ClientName = "Acme Joinery Ltd", ClientRef = "ACM01", Status = PeriodStatus.Accepted },
                new ClientPeriodStatus { FirstName = "Jo", LastName = "Bloggs", ClientRef = "BLO02" },
            };
            // The second argument is expected in the report's title.
            printing.PrintClientStatusReport(rows, "March 2024");

            var text = SavedPdfText();
            foreach (var cell in new[] { "(Client status for periods due March 2024)", "(Acme Joinery Ltd)", "(ACM01)", "(Accepted)", "(Jo Bloggs)", "(BLO02)", "(Data entry)" })
                Assert.Contains(cell, text);
        }

        [Fact]
        public void Invoice_IsWrittenOnTheTemplateAndItsFolderDeletedOnExit()
        {
            // Net 100 plus VAT 20 gives a gross of 120. The 0.1 rate is expected to print as 10%
            // and the discount as -£20.00.
            var details = new InvoiceDetailsEntity { InvoiceNumber = 1620, DateOfIssue = new DateTime(2024, 6, 3), Description = "MTD VAT licence", SubDescription = "12 months", LicenceKey = "KEY-123", ItemAmount = 120m, NetAmount = 100m, VATAmount = 20m, GrossAmount = 120m, DiscountAmount = 20m, DiscountRate = 0.1m, VATRate = 20m };
            var company = new CompanyDetailsModel { Title = "Mr", FirstName = "Jo", Surname = "Bloggs", CompanyName = "Bloggs & Co", Postcode = "ZZ9 9ZZ" };
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "FenroTor", "MTD SolneTra", "Invoices");

            printing.PrintInvoice(details, company, false);

            string text;
            // The file name is the invoice number with a CS prefix, and the file is read straight
            // from disk rather than through the viewer.
            using (var file = File.OpenRead(Path.Combine(folder, "Invoice CS1620.pdf"))) text = PdfText(file);
            foreach (var item in new[] { "(INVOICE No. CS1620)", "(03/06/2024)", "(Mr Jo Bloggs)", "(Bloggs & Co)", "(MTD VAT licence)", "(Licence Key: KEY-123)", "(10% Discount)", "(-£20.00)", "(VAT @ 20%)", "(£100.00)", "(£20.00)", "(£120.00)" })
                Assert.Contains(item, text);

            // DeleteInvoiceFolder is expected to remove the whole folder, not only the invoice
            // file.
            printing.DeleteInvoiceFolder();
            Assert.False(Directory.Exists(folder));
        }
    }
}
