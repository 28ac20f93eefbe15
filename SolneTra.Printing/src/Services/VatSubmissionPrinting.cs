/*
 * Prints one stored VAT submission: a header, the HMRC status line, the request figures and HMRC's
 * response. All JSON is parsed once in the constructor. The request becomes an HmrcVatPeriod. The
 * response becomes either key/value pairs (accepted) or an error list (rejected). RenderDocument
 * reads only these parsed fields, so rendering again does not parse again. A section whose field
 * stayed null is left out of the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PdfSharp.Charting;
using SolneTra.Domain.Models;
using SolneTra.Hmrc.Domain.Interfaces;
using SolneTra.Hmrc.Domain.Models;
using SolneTra.Printing.Base;
using SolneTra.Printing.Interfaces;
using SolneTra.Printing.Models;

namespace SolneTra.Printing.Services
{
    internal class VatSubmissionPrinting : PrintingBase, IPrintDocument
    {
        /// <summary>
        /// Two decimals for VAT amounts, e.g. 1234.56m prints as "1234.56".
        /// </summary>
        private const string MoneyFormat = "0.00";
        /// <summary>
        /// Whole-number format for the ExVAT totals, e.g. 1234.56m prints as "1235".
        /// </summary>
        private const string MoneyPoundFormat = "0";
        private readonly BusinessEntity client;
        /// <summary>
        /// Stays null when the submission is null or its Request text is null or empty; the request
        /// table is then skipped.
        /// </summary>
        private readonly HmrcVatPeriod request;
        /// <summary>
        /// Set only for an Accepted submission with a non-empty response. rejectedResponse is set
        /// only for a Rejected one. At most one of the two is non-null.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> acceptedResponse;
        private readonly List<HmrcError> rejectedResponse;
        private readonly SubmissionEntity submission;
        private readonly DateTime @from;
        private readonly DateTime to;

        public VatSubmissionPrinting(BusinessEntity client, SubmissionEntity submission, DateTime @from, DateTime to)
        {
            this.client = client;
            this.submission = submission;
            this.@from = @from;
            this.to = to;

            if (submission != null)
            {
                if (!string.IsNullOrEmpty(submission.Request))
                {
                    request = JsonConvert.DeserializeObject<HmrcVatPeriod>(submission.Request);
                }

                if (!string.IsNullOrEmpty(submission.Response))
                {
                    if (submission.Status == SubmissionStatus.Accepted)
                    {
                        // The accepted response is read as a flat dictionary of string values and
                        // copied into a list of pairs that is printed row by row.
                        acceptedResponse = new List<KeyValuePair<string, string>>(JsonConvert.DeserializeObject<Dictionary<string, string>>(submission.Response));
                    }
                    else if (submission.Status == SubmissionStatus.Rejected)
                    {
                        IHmrcErrorResponse errorResponse;
                        // A plain text search picks the error shape: any response containing
                        // "statusCode" is read as HmrcGetErrorResponse, anything else as
                        // HmrcPostErrorResponse. Both are then used through IHmrcErrorResponse.
                        if (submission.Response.Contains("statusCode"))
                        {
                            errorResponse = JsonConvert.DeserializeObject<HmrcGetErrorResponse>(submission.Response);
                        }
                        else
                        {
                            errorResponse = JsonConvert.DeserializeObject<HmrcPostErrorResponse>(submission.Response);
                        }

                        // An error list that is empty is printed as HMRC's top-level code and
                        // message, as the submissions screen shows it.
                        if (errorResponse != null)
                        {
                            rejectedResponse = new List<HmrcError>(errorResponse.Errors.Any() ? errorResponse.Errors : new[] { new HmrcError { Code = errorResponse.Code, Message = errorResponse.Message } });
                        }
                    }
                }
            }

            RenderPage = s => RenderDocument(s);
        }

        /// <summary>
        /// Reads client.DisplayName, so client must be non-null whenever Title is used.
        /// </summary>
        public override string Title => string.Format("{0} - VAT Submission details", client.DisplayName);

        public Action<bool> RenderPage { get; }

        public override void RenderDocument(bool forScreen = false)
        {
            // A null submission renders nothing, although the constructor accepts it.
            if (submission == null)
            {
                return;
            }

            BeginPrinting(forScreen);

            PrintTitle("VAT Submission details");
            AddBlankRow();
            PrintSubTitle(client.DisplayName + " - " + client.VATNumber, false);
            AddBlankRow(.3);
            PrintSmallTitle(string.Format("Period {0} to {1}", from.ToShortDateString(), to.ToShortDateString()), false);
            // Set after the headings, so only the lines that follow are indented.
            LeftOffset = 50;

            AddBlankRow(5);
            // Status prints as its enum name, e.g. "Accepted by HMRC on ...". A null
            // DateStatusUpdated falls back to DateTime.MinValue, printed as 01/01/0001 00:00:00.
            // In the format, "/" and ":" take the current culture's separators.
            PrintLine($"{submission.Status} by HMRC on {submission.DateStatusUpdated.GetValueOrDefault().ToString("dd/MM/yyyy HH:mm:ss")}", false);

            AddBlankRow(2);
            // Set even when there is no request, because the response layouts below set their own
            // columns.
            SetColumns(100, 280);
            if (request != null)
            {

	            SetColumnsAlignment(HorizontalAlignment.Left, HorizontalAlignment.Center);
	            SetColumnTextWidths(300, 110);
                PrintLine("Request details", true);
                HorizontalLine(50);
                AddBlankRow();

                // The wider line spacing applies only to the request rows. It is reset to 1 right
                // after, so the gap before the response section uses normal spacing.
                LineHeight = 1.3;
                PrintTextColumns("vatDueSales", request.VatDueSales.ToString(MoneyFormat));
                PrintTextColumns("vatDueAcquisitions", request.VatDueAcquisitions.ToString(MoneyFormat));
                PrintTextColumns("totalVatDue", request.TotalVatDue.ToString(MoneyFormat));
                PrintTextColumns("vatReclaimedCurrPeriod", request.VatReclaimedCurrPeriod.ToString(MoneyFormat));
                PrintTextColumns("netVatDue", request.NetVatDue.ToString(MoneyFormat));
                PrintTextColumns("totalValueSalesExVAT", request.TotalValueSalesExVAT.ToString(MoneyPoundFormat));
                PrintTextColumns("totalValuePurchasesExVAT", request.TotalValuePurchasesExVAT.ToString(MoneyPoundFormat));
                PrintTextColumns("totalValueGoodsSuppliedExVAT", request.TotalValueGoodsSuppliedExVAT.ToString(MoneyPoundFormat));
                PrintTextColumns("totalAcquisitionsExVAT", request.TotalAcquisitionsExVAT.ToString(MoneyPoundFormat));
                // A bool prints as "True" or "False".
                PrintTextColumns("finalised", request.Finalised.ToString());
	        }

            LineHeight = 1;
            // Neither list exists for other statuses or an empty response, and then the whole
            // response section is omitted.
            var haveResponse = acceptedResponse != null || rejectedResponse != null;
            if (haveResponse)
            {
                AddBlankRow(3);
                PrintLine("Response details", true);
                HorizontalLine(50);
                AddBlankRow();

                LineHeight = 1.3;

                if (acceptedResponse != null)
                {
                    // The accepted layout gives the value column a 300 text width, wide enough for
                    // the values HMRC returns.
                    SetColumns(100, 280);
                    SetColumnTextWidths(300, 300);
                    SetColumnsAlignment(HorizontalAlignment.Left, HorizontalAlignment.Left);

                    // The correlation id comes from the stored submission, not the response JSON,
                    // and is printed before the response pairs.
                    PrintTextColumns("Correlation Id", submission.CorrelationId);
                    foreach (var keyValuePair in acceptedResponse)
                    {
                        PrintTextColumns(keyValuePair.Key, keyValuePair.Value);
                    }
                }

                if (rejectedResponse != null)
                {
                    // Error blocks use single spacing and narrower column positions. Each error
                    // gets a blank row, then Code, Path and Message rows.
                    LineHeight = 1;
                    SetColumns(100, 170);
                    SetColumnTextWidths(300, 400);
                    SetColumnsAlignment(HorizontalAlignment.Left, HorizontalAlignment.Left);

                    foreach (var error in rejectedResponse)
                    {
                        AddBlankRow();
                        PrintTextColumns("Code", error.Code);
                        PrintTextColumns("Path", error.Path);
                        PrintTextColumns("Message", error.Message);
                    }
                }
            }

            EndPrinting();
        }
    }
}
