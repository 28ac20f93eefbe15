/*
 * Parses a rejected submission's stored response JSON to show its errors. Text containing
 * "statusCode" is read as HmrcGetErrorResponse and any other text as HmrcPostErrorResponse. Both
 * are used through IHmrcErrorResponse.
 */
using System.Linq;
using Caliburn.Micro;
using Newtonsoft.Json;
using SolneTra.Hmrc.Domain.Interfaces;
using SolneTra.Hmrc.Domain.Models;
using SolneTra.Hmrc.Domain.Models.VAT;

namespace SolneTra.Submissions.ViewModels
{
    internal class RejectedResponseViewModel : Screen
    {
        public RejectedResponseViewModel(string response)
        {
            // A null or empty response leaves HmrcErrors, Code and Message all null.
            if (!string.IsNullOrEmpty(response))
            {
                if (response.Contains("statusCode"))
                {
                    this.errorResponse = JsonConvert.DeserializeObject<HmrcGetErrorResponse>(response);
                }
                else
                {
                    this.errorResponse = JsonConvert.DeserializeObject<HmrcPostErrorResponse>(response);
                }
            }

            if (this.errorResponse != null)
            {
                // When the error list has items, only the list is shown and Code and Message stay
                // null. Otherwise the single code and message are shown instead.
                if (this.errorResponse.Errors.Any())
                {
                    this.HmrcErrors = new BindableCollection<HmrcError>(this.errorResponse.Errors);
                }
                else
                {
                    this.Code = this.errorResponse.Code;
                    this.Message = this.errorResponse.Message;
                }
            }
        }

        public BindableCollection<HmrcError> HmrcErrors { get; }

        public string Code { get; }

        public string Message { get; }

        private readonly IHmrcErrorResponse errorResponse;
    }
}
