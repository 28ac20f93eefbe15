using SolneTra.Domain.Models;
using System;
using System.Collections.Generic;

namespace SolneTra.Domain.Interfaces.Services
{
    /// <summary>
    /// A service for printing and displaying printing templates
    /// </summary>
    public interface IPrintingService
    {
        /// <summary>
        /// Print VAT summary report
        /// </summary>
        void PrintVATSummaryReport(BusinessEntity client, VatSummaryEntity vatSummary, DateTime from, DateTime to);
        /// <summary>
        /// Prints the VAT submission report for the client over the given date range.
        /// </summary>
        void PrintVATSubmissionReport(BusinessEntity client, SubmissionEntity submission, DateTime from, DateTime to);
        void PrintClientStatusReport(List<ClientPeriodStatus> rows, string monthAndYear);
        /// <summary>
        /// Prints an invoice; displayPdf defaults to false, so callers must opt in to show the PDF.
        /// </summary>
        void PrintInvoice(InvoiceDetailsEntity details, CompanyDetailsModel company, bool displayPdf = false);

        /// <summary>
        /// Deletes the invoice folder.
        /// </summary>
        void DeleteInvoiceFolder();
    }
}
