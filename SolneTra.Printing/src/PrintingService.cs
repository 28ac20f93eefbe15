/*
 * Exported through MEF as the IPrintingService implementation. Each report method builds its own
 * PrintingBase-derived document from the given data, wraps it in a PdfViewerViewModel and asks the
 * messaging service to show it, so rendering waits until the viewer window loads. Invoices go a
 * separate way, straight to PDFCreator with no viewer model. The constructor registers the font
 * resolver before any print method can run on the instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using SolneTra.Printing.Base;
using SolneTra.Printing.Services;
using SolneTra.Printing.ViewModels;
using SolneTra.Printing.Views;

namespace SolneTra.Printing
{
	[Export(typeof(IPrintingService))]
	internal class PrintingService : IPrintingService
	{
	    private readonly IMessagingService messagingService;

	    /// <summary>
	    /// MEF calls this constructor and supplies the IMessagingService. The service is kept for
	    /// opening viewer windows and for the summary report.
	    /// </summary>
	    [ImportingConstructor]
        public PrintingService(IMessagingService messagingService)
        {
		    this.messagingService = messagingService;
		    Helpers.FontConfigResolver.Register();
        }

		public void PrintInvoice(InvoiceDetailsEntity details, CompanyDetailsModel company, bool displayPdf = false)
		{
			var pdfCreator = new Helpers.PDFCreator();
		    // displayPdf is passed through unchanged, so the caller's default of false reaches
		    // CreatePDF.
		    pdfCreator.CreatePDF(details, company, displayPdf);
		}

	    public void DeleteInvoiceFolder()
	    {
	        try
	        {
	            // Builds CommonApplicationData\FenroTor\MTD SolneTra\Invoices, the folder this
	            // method removes.
	            string tempPath = Path.Combine(
	                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "FenroTor", "MTD SolneTra", "Invoices");

	            if (Directory.Exists(tempPath))
	            {
	                // The true flag deletes the folder with all its files and subfolders. Any
	                // exception, such as a file still in use, is swallowed, so the method returns
	                // normally even when the folder remains.
	                Directory.Delete(tempPath, true);
	            }
	        }
	        catch 
	        {
	        }
	    }

        public void PrintVATSummaryReport(BusinessEntity client, VatSummaryEntity vatSummary, DateTime from, DateTime to)
        {
            // Only the summary report receives messagingService for its base class; the other two
            // reports are built without it.
            var printing = new VatSummaryPrinting(this.messagingService, client, vatSummary, from, to);
            messagingService.DisplayWindow(new PdfViewerViewModel(printing), true);
        }

        public void PrintVATSubmissionReport(BusinessEntity client, SubmissionEntity submission, DateTime from, DateTime to)
        {
            var printing = new VatSubmissionPrinting(client, submission, from, to);
            messagingService.DisplayWindow(new PdfViewerViewModel(printing), true);
        }

        public void PrintClientStatusReport(List<ClientPeriodStatus> rows, string monthAndYear)
        {
            var printing = new ClientPeriodStatusPrinting(rows, monthAndYear);
            messagingService.DisplayWindow(new PdfViewerViewModel(printing), true);
        }
    }
}
