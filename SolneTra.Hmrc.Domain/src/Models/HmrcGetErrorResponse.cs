/*
 * Models an HMRC error body for GET requests in which the JSON "message" field holds a code string
 * rather than readable text. That string lands in Code, and Message is looked up from it on each
 * read, so IHmrcErrorResponse consumers such as HmrcApiException see a readable description.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SolneTra.Hmrc.Domain.Interfaces;

namespace SolneTra.Hmrc.Domain.Models
{
   public class HmrcGetErrorResponse : IHmrcErrorResponse
    {
         /// <summary>
         /// Errors starts as an empty list, so it is not null when the JSON supplies no value for
         /// it.
         /// </summary>
         public HmrcGetErrorResponse()
        {
            Errors = new List<HmrcError>();
        }

        /// <summary>
        /// Maps the JSON "message" field into Code, not into Message; Message has no setter and is
        /// never bound.
        /// </summary>
        [JsonProperty(PropertyName = "message")]
        public string Code { get; set; }

        /// <summary>
        /// Example: a body {"message":"VRN_INVALID"} gives Code "VRN_INVALID" and Message "The
        /// request has an invalid vrn".
        /// </summary>
        public string Message => GetErrorMessageFromCode(Code);

        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft binds it by the property name.
        /// </summary>
        public IEnumerable<HmrcError> Errors { get; set; }

        private string GetErrorMessageFromCode(string code)
        {
            // A missing code yields an empty Message rather than the unrecognised-code text.
            if (code == null)
                return string.Empty;

            // Matching is exact and case-sensitive, so "vrn_invalid" falls to the default.
            switch (code)
            {
                case "NOT_FOUND":
                    return "No API could be found for the context.";
                case "MATCHING_RESOURCE_NOT_FOUND":
                    return "No endpoint could be found in the API for the request path.";
                case "UNAUTHORIZED":
                    return "Supplied OAuth token not authorised to access data for given tax identifier(s).";
                case "MISSING_CREDENTIALS":
                    return "No OAuth token supplied for user-restricted or application-restricted resource.";
                case "INVALID_CREDENTIALS":
                    return "Invalid OAuth token supplied for user-restricted or application-restricted resource (including expired token).";
                case "INCORRECT_ACCESS_TOKEN_TYPE":
                    return "User-restricted API is being accessed with a server token.";
                case "METHOD_NOT_ALLOWED":
                    return "Request method is not GET, PUT, POST, DELETE or OPTIONS.";
                case "ACCEPT_HEADER_INVALID":
                    return "Missing or invalid Accept header";
                case "MESSAGE_THROTTLED_OUT":
                    return "The application has reached its maximum rate limit";
                case "INTERNAL_SERVER_ERROR":
                    return "Internal server error";
                case "NOT_IMPLEMENTED":
                    return "API not implemented/deployed.";
                case "SERVER_ERROR":
                    return "Service unavailable.";
                case "SCHEDULED_MAINTENANCE":
                    return "Scheduled maintenance.";
                case "GATEWAY_TIMEOUT":
                    return "Request timed out.";
                case "SA_UTR_INVALID":
                    return "The request has an invalid UTR.";
                case "TAX_YEAR_INVALID":
                    return "The request has an invalid tax year.";
                case "MISSING_TAX_YEAR":
                    return "The request is missing tax year.";
                case "NINO_INVALID":
                    return "The request has an invalid NINO";
                case "DOB_INVALID":
                    return "The request has an invalid date of birth";
                case "VRN_INVALID":
                    return "The request has an invalid vrn";
                case "INVALID_DATE_FROM":
                    return "The request has an invalid 'From' date";
                case "INVALID_DATE_TO":
                    return "The request has an invalid 'To' date";
                case "INVALID_DATE_RANGE":
                    return "The requested date range is invalid";
                case "INVALID_STATUS":
                    return "The request has an invalid obligation status";
                case "INVALID_PERIOD_KEY":
                    return "The request has an invalid period key";
                case "INVALID_REQUEST":
                    return "Invalid request";
                // Any code not listed returns this fixed text; the original code is still
                // available in Code.
                default:
                    return "Unrecognised HMRC status code";
            }
        }
    }
}
