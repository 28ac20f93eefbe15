/*
 * Carries HMRC API failures as one exception type, built from a plain message, a parsed HMRC error
 * body or a raw HTTP response. Each constructor fills Status and Code in its own way. The message
 * form gives "Unauthorized" and 0. The error-body form copies the body's code string and keeps 0.
 * The response form maps the HTTP status to a short status label, a longer description used as
 * Message, and the numeric code. Entries from an error body's Errors list are copied into
 * AdditionalErrors, which ToString appends after the main message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using SolneTra.Hmrc.Domain.Interfaces;
using SolneTra.Hmrc.Domain.Models;

namespace SolneTra.Hmrc.Domain.Exceptions
{
    public class HmrcApiException : Exception
    {
        /// <summary>
        /// Leaves Status null, Code 0, IsFatal false and AdditionalErrors empty.
        /// </summary>
        public HmrcApiException()
        {
        }

        public HmrcApiException(string message) : this(message, false)
        {
        }

        /// <summary>
        /// Only this constructor sets IsFatal; the one-argument message constructor passes false.
        /// </summary>
        public HmrcApiException(string message, bool isFatal) : base(message)
        {
            Status = HttpStatusCode.Unauthorized.ToString();
            Code = 0;
            IsFatal = isFatal;
        }

        /// <summary>
        /// A null body gives a null Message and leaves Status null. Only Code and Message of each
        /// HmrcError are kept; Path is dropped.
        /// </summary>
        public HmrcApiException(IHmrcErrorResponse errorResponse) : base(errorResponse?.Message)
        {
            if (errorResponse != null)
            {
                Status = errorResponse.Code;
                Code = 0;
                if (errorResponse.Errors != null && errorResponse.Errors.Any())
                {
                    // AdditionalErrors is already a list here because property initialisers run
                    // before the constructor body.
                    foreach (var error in errorResponse.Errors)
                    {
                        AdditionalErrors.Add(new HmrcApiError(error.Code, error.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Example: a 429 response gives Message "The request has been rate - limited.", Status
        /// "Too many requests" and Code 429. A null response gives an empty Message and Status
        /// "N/A".
        /// </summary>
        public HmrcApiException(HttpResponseMessage response) : base(GetErrorMessageFromHttpResponse(response))
        {
            if (response != null)
            {
                Status = GetErrorStatusFromHttpResponse(response);
                Code = (int) response.StatusCode;
            }
            else
            {
                Status = "N/A";
                Code = 0;
            }
        }

        public string Status { get; }
        
        public int Code { get; }

        public bool IsFatal { get; private set; }

        public ICollection<HmrcApiError> AdditionalErrors { get; } = new List<HmrcApiError>();


        private static string GetErrorMessageFromHttpResponse(HttpResponseMessage response)
        {
            if (response == null)
                return string.Empty;

            switch (response.StatusCode)
            {
                case HttpStatusCode.BadRequest:
                    return "The request is not recognised by the API.";
                case HttpStatusCode.Unauthorized:
                    return "The request requires user authentication (i.e.the user is not logged in).";
                case HttpStatusCode.Forbidden:
                    return "Also used for unauthorised requests such as improper OAuth 2.0 scopes or permissions problems.";
                case HttpStatusCode.NotFound:
                    return "The requested resource does not exist.";
                case HttpStatusCode.MethodNotAllowed:
                    return "Request method is not GET, PUT, POST, DELETE or OPTIONS.";
                case HttpStatusCode.NotAcceptable:
                    return "The client sent an Accepts header for a content type(including version number) that does not exist.";
                case HttpStatusCode.Conflict:
                    return "The request could not be processed because of conflict in the request.";
                // 429 is matched by casting the number, so no named enum member is needed.
                case (HttpStatusCode)429:
                    return "The request has been rate - limited.";
                case HttpStatusCode.InternalServerError:
                    return "Something unexpected went wrong.";
                case HttpStatusCode.NotImplemented:
                    return "API not implemented/deployed.";
                case HttpStatusCode.ServiceUnavailable:
                    return "Service Unavailable or Scheduled maintenance.";
                case HttpStatusCode.GatewayTimeout:
                    return "Request timed out.";
                // Statuses not listed here, such as 200 or 502, fall through to this text; the
                // label lookup below uses the same case list.
                default:
                    return "Unrecognised status code.";
            }
        }

        private static string GetErrorStatusFromHttpResponse(HttpResponseMessage response)
        {
            if (response == null)
                return string.Empty;

            switch (response.StatusCode)
            {
                case HttpStatusCode.BadRequest:
                    return "Bad request";
                case HttpStatusCode.Unauthorized:
                    return "Unauthorized";
                case HttpStatusCode.Forbidden:
                    return "Forbidden";
                case HttpStatusCode.NotFound:
                    return "Not found";
                case HttpStatusCode.MethodNotAllowed:
                    return "Method Not Allowed";
                case HttpStatusCode.NotAcceptable:
                    return "Unacceptable content type";
                case HttpStatusCode.Conflict:
                    return "Conflict";
                case (HttpStatusCode)429:
                    return "Too many requests";
                case HttpStatusCode.InternalServerError:
                    return "Internal server error";
                case HttpStatusCode.NotImplemented:
                    return "Not Implemented";
                case HttpStatusCode.ServiceUnavailable:
                    return "Service Unavailable";
                case HttpStatusCode.GatewayTimeout:
                    return "Gateway Timeout";
                default:
                    return "Unrecognised status code";
            }
        }

        /// <summary>
        /// Replaces the default exception text, so the type name and stack trace are not included.
        /// The output is Message, a line break, then each additional error message on its own line.
        /// </summary>
        public override string ToString()
        {
            var  s = new StringBuilder();
            s.Append(Message);
            s.AppendLine();
            foreach (var error in AdditionalErrors)
            {
                s.AppendLine(error.Message);
            }
            return s.ToString();
        }
    }

    /// <summary>
    /// Keeps the code and message of one entry from an HMRC error body's list.
    /// </summary>
    public class HmrcApiError
    {
        public HmrcApiError(string code, string message)
        {
            Code = code;
            Message = message;
        }

        public string Code { get; }
        public string Message { get; }
    }
}
