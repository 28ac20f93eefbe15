// Stand-in for HMRC's Making Tax Digital API as SolneTra.Hmrc.Api's ApiCore/VatApi/AuthorisationViewModel call it:
// OAuth 2.0 (oauth/authorize, oauth/token with the authorization_code and refresh_token grants), VAT (MTD) 1.0
// obligations, liabilities, payments, view and submit return, and the Test Fraud Prevention Headers API;
// answers and error bodies in HMRC's shapes ({"code","message","errors":[{"code","message","path"}]}).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolneTra.StandIn
{
    public sealed class HmrcStandIn
    {
        private const string Day = "yyyy-MM-dd";
        private static readonly string[] Boxes = { "vatDueSales", "vatDueAcquisitions", "totalVatDue", "vatReclaimedCurrPeriod", "netVatDue", "totalValueSalesExVAT", "totalValuePurchasesExVAT", "totalValueGoodsSuppliedExVAT", "totalAcquisitionsExVAT" };
        private readonly object gate = new object();
        private readonly string clientId, clientSecret;
        private readonly Dictionary<string, (string Scope, string RedirectUri)> codes = new Dictionary<string, (string, string)>();
        private readonly Dictionary<string, (string Scope, DateTime Expires)> accessTokens = new Dictionary<string, (string, DateTime)>();
        private readonly Dictionary<string, (string Scope, string AccessToken)> refreshTokens = new Dictionary<string, (string, string)>();
        private readonly List<Obligation> obligations = new List<Obligation>();
        private readonly List<Liability> liabilities = new List<Liability>();
        private readonly List<(string Vrn, decimal Amount, DateTime? Received)> payments = new List<(string, decimal, DateTime?)>();
        private readonly Dictionary<string, JObject> returns = new Dictionary<string, JObject>();
        private readonly Random random = new Random();

        public HmrcStandIn(string clientId, string clientSecret)
        {
            this.clientId = clientId;
            this.clientSecret = clientSecret;
        }

        /// <summary>How long an access token lives (HMRC: 4 hours).</summary>
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(4);

        /// <summary>Fraud-prevention headers of the last API call (lower-case names).</summary>
        public Dictionary<string, string> LastFraudHeaders { get; private set; } = new Dictionary<string, string>();

        private sealed class Obligation
        {
            public string Vrn, PeriodKey;
            public DateTime Start, End, Due;
            public DateTime? Received;
        }

        private sealed class Liability
        {
            public string Vrn, Type;
            public DateTime From, To;
            public DateTime? Due;
            public decimal Original, Outstanding;
        }

        #region Seeding (what HMRC holds for a business)
        public void AddObligation(string vrn, string periodKey, DateTime start, DateTime end, DateTime due)
        {
            lock (gate) obligations.Add(new Obligation { Vrn = vrn, PeriodKey = periodKey, Start = start.Date, End = end.Date, Due = due.Date });
        }

        public void AddLiability(string vrn, DateTime from, DateTime to, decimal originalAmount, decimal outstandingAmount, DateTime? due, string type = "VAT Return Debit Charge")
        {
            lock (gate) liabilities.Add(new Liability { Vrn = vrn, From = from.Date, To = to.Date, Original = originalAmount, Outstanding = outstandingAmount, Due = due, Type = type });
        }

        public void AddPayment(string vrn, decimal amount, DateTime? received)
        {
            lock (gate) payments.Add((vrn, amount, received));
        }

        /// <summary>What the consent page does once the user signs in and grants scope: an authorization code.</summary>
        public string Authorise(string scope, string redirectUri = "http://localhost:9999")
        {
            var code = NewId();
            // Authorization codes here stay valid until they are exchanged, however long that
            // takes, whereas HMRC's expire a short time after they are issued.
            lock (gate) codes[code] = (scope, redirectUri);
            return code;
        }

        /// <summary>Lets every access token run out (as after 4 hours); refresh tokens stay valid.</summary>
        public void ExpireAccessTokens()
        {
            lock (gate) foreach (var key in accessTokens.Keys.ToList()) accessTokens[key] = (accessTokens[key].Scope, DateTime.UtcNow.AddSeconds(-1));
        }

        /// <summary>Files a return as if submitted by other software; null when accepted, else HMRC's error body.</summary>
        public string FileReturn(string vrn, string json)
        {
            var reply = SubmitReturn(vrn, json);
            return reply.Status == 201 ? null : reply.Body;
        }

        /// <summary>The return HMRC holds for a period, or null.</summary>
        public JObject GetReturn(string vrn, string periodKey)
        {
            lock (gate) return returns.TryGetValue(vrn + "/" + periodKey, out var r) ? (JObject)r.DeepClone() : null;
        }
        #endregion

        internal Reply Handle(HttpListenerRequest request, string path, string body)
        {
            var query = StandInServer.ParseForm(request.Url.Query);
            if (path == "/oauth/authorize" && request.HttpMethod == "GET") return Authorize(query);
            if (path == "/oauth/token" && request.HttpMethod == "POST") return Token(StandInServer.ParseForm(body));

            if (request.Headers["Accept"] != "application/vnd.hmrc.1.0+json")
                return Error(406, "ACCEPT_HEADER_INVALID", "The accept header is missing or invalid");
            var auth = request.Headers["Authorization"];
            if (string.IsNullOrEmpty(auth) || !auth.StartsWith("Bearer "))
                return Error(401, "MISSING_CREDENTIALS", "Authentication information is not provided");
            string scope;
            lock (gate)
            {
                if (!accessTokens.TryGetValue(auth.Substring(7), out var token) || token.Expires < DateTime.UtcNow)
                    return Error(401, "INVALID_CREDENTIALS", "Invalid Authentication information provided");
                scope = token.Scope;
                LastFraudHeaders = request.Headers.AllKeys.Where(k => k.StartsWith("Gov-", StringComparison.OrdinalIgnoreCase))
                    .ToDictionary(k => k.ToLowerInvariant(), k => request.Headers[k]);
            }

            if (path == "/test/fraud-prevention-headers/validate" && request.HttpMethod == "GET") return ValidateFraudHeaders(request.Headers);

            var m = Regex.Match(path, "^/organisations/vat/([^/]+)/(obligations|liabilities|payments|returns)(?:/([^/]+))?$");
            if (!m.Success) return Error(404, "MATCHING_RESOURCE_NOT_FOUND", "A resource with the name in the request can not be found in the API");
            var vrn = m.Groups[1].Value;
            var resource = m.Groups[2].Value;
            var write = request.HttpMethod == "POST";
            if (!scope.Split(' ').Contains(write ? "write:vat" : "read:vat"))
                return Error(401, "INSUFFICIENT_SCOPE", "Cannot access the requested resource with the specified scope");
            if (!Regex.IsMatch(vrn, "^[0-9]{9}$")) return Error(400, "VRN_INVALID", "The provided VRN is invalid");

            if (resource == "returns" && write && !m.Groups[3].Success) return SubmitReturn(vrn, body);
            if (resource == "returns" && !write && m.Groups[3].Success) return ViewReturn(vrn, StandInServer.Decode(m.Groups[3].Value));
            if (write || m.Groups[3].Success) return Error(405, "METHOD_NOT_ALLOWED", "The request method is not allowed");
            return resource == "obligations" ? Obligations(vrn, query) : resource == "liabilities" ? Liabilities(vrn, query) : Payments(vrn, query);
        }

        #region OAuth
        private Reply Authorize(System.Collections.Specialized.NameValueCollection query)
        {
            var redirect = query["redirect_uri"];
            if (query["client_id"] != clientId || string.IsNullOrEmpty(redirect))
                return new Reply(400, "<html><body>Invalid client_id or redirect_uri</body></html>", "text/html");
            string outcome;
            var scopes = (query["scope"] ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (query["response_type"] != "code") outcome = "error=unsupported_response_type";
            else if (scopes.Length == 0 || scopes.Any(s => s != "read:vat" && s != "write:vat")) outcome = "error=invalid_scope";
            else outcome = "code=" + Authorise(string.Join(" ", scopes), redirect);
            var reply = new Reply(303);
            reply.Headers["Location"] = redirect + (redirect.Contains("?") ? "&" : "/?") + outcome;
            return reply;
        }

        private Reply Token(System.Collections.Specialized.NameValueCollection form)
        {
            if (form["client_id"] != clientId || form["client_secret"] != clientSecret)
                return OAuthError(401, "invalid_client", "invalid client id or secret");
            lock (gate)
            {
                string scope;
                switch (form["grant_type"])
                {
                    case "authorization_code":
                        var code = form["code"] ?? "";
                        if (!codes.TryGetValue(code, out var grant)) return OAuthError(400, "invalid_grant", "code is invalid");
                        codes.Remove(code);
                        if (grant.RedirectUri != form["redirect_uri"]) return OAuthError(400, "invalid_request", "redirect_uri does not match the one authorised");
                        scope = grant.Scope;
                        break;
                    case "refresh_token":
                        var refresh = form["refresh_token"] ?? "";
                        if (!refreshTokens.TryGetValue(refresh, out var previous)) return OAuthError(400, "invalid_grant", "refresh_token is invalid");
                        refreshTokens.Remove(refresh);
                        accessTokens.Remove(previous.AccessToken);
                        scope = previous.Scope;
                        break;
                    default:
                        return OAuthError(400, "unsupported_grant_type", "grant_type is not supported");
                }

                var access = NewId();
                var newRefresh = NewId();
                accessTokens[access] = (scope, DateTime.UtcNow + TokenLifetime);
                // Refresh tokens here never lapse on their own and end only when they are used,
                // whereas HMRC's expire after 18 months.
                refreshTokens[newRefresh] = (scope, access);
                return new Reply(200, JsonConvert.SerializeObject(new { access_token = access, refresh_token = newRefresh, expires_in = (int)TokenLifetime.TotalSeconds, scope, token_type = "bearer" }));
            }
        }

        private static Reply OAuthError(int status, string error, string description) =>
            new Reply(status, JsonConvert.SerializeObject(new { error, error_description = description }));
        #endregion

        #region VAT
        private Reply Obligations(string vrn, System.Collections.Specialized.NameValueCollection query)
        {
            var status = query["status"];
            if (status != null && status != "O" && status != "F") return Error(400, "INVALID_STATUS", "Invalid status");
            DateTime from = DateTime.MinValue, to = DateTime.MaxValue;
            if (status != "O" || query["from"] != null || query["to"] != null)
            {
                var invalid = DateRange(query, out from, out to);
                if (invalid != null) return invalid;
            }
            lock (gate)
            {
                var found = obligations.Where(o => o.Vrn == vrn && o.Start <= to && o.End >= from && (status == null || (status == "F") == o.Received.HasValue))
                    .OrderBy(o => o.Start)
                    .Select(o => new JObject { ["start"] = o.Start.ToString(Day), ["end"] = o.End.ToString(Day), ["due"] = o.Due.ToString(Day), ["status"] = o.Received.HasValue ? "F" : "O", ["periodKey"] = o.PeriodKey, ["received"] = o.Received?.ToString(Day) })
                    .ToList();
                foreach (var o in found) if (o["received"].Type == JTokenType.Null) o.Remove("received");
                return found.Any() ? new Reply(200, new JObject { ["obligations"] = new JArray(found) }.ToString()) : NotFound();
            }
        }

        private Reply Liabilities(string vrn, System.Collections.Specialized.NameValueCollection query)
        {
            var invalid = DateRange(query, out var from, out var to);
            if (invalid != null) return invalid;
            lock (gate)
            {
                var found = liabilities.Where(l => l.Vrn == vrn && l.To >= from && l.To <= to)
                    .Select(l => new JObject { ["taxPeriod"] = new JObject { ["from"] = l.From.ToString(Day), ["to"] = l.To.ToString(Day) }, ["type"] = l.Type, ["originalAmount"] = l.Original, ["outstandingAmount"] = l.Outstanding, ["due"] = l.Due?.ToString(Day) })
                    .ToList();
                return found.Any() ? new Reply(200, new JObject { ["liabilities"] = new JArray(found) }.ToString()) : NotFound();
            }
        }

        private Reply Payments(string vrn, System.Collections.Specialized.NameValueCollection query)
        {
            var invalid = DateRange(query, out var from, out var to);
            if (invalid != null) return invalid;
            lock (gate)
            {
                var found = payments.Where(p => p.Vrn == vrn && p.Received >= from && p.Received <= to)
                    .Select(p => new JObject { ["amount"] = p.Amount, ["received"] = p.Received?.ToString(Day) }).ToList();
                return found.Any() ? new Reply(200, new JObject { ["payments"] = new JArray(found) }.ToString()) : NotFound();
            }
        }

        private static Reply DateRange(System.Collections.Specialized.NameValueCollection query, out DateTime from, out DateTime to)
        {
            to = DateTime.MaxValue;
            if (!DateTime.TryParseExact(query["from"], Day, CultureInfo.InvariantCulture, DateTimeStyles.None, out from))
                return Error(400, "INVALID_DATE_FROM", "Invalid date from");
            if (!DateTime.TryParseExact(query["to"], Day, CultureInfo.InvariantCulture, DateTimeStyles.None, out to))
                return Error(400, "INVALID_DATE_TO", "Invalid date to");
            if (to < from || (to - from).TotalDays > 366) return Error(400, "INVALID_DATE_RANGE", "Invalid date range, it must be 366 days or less");
            return null;
        }

        private Reply ViewReturn(string vrn, string periodKey)
        {
            if (!Regex.IsMatch(periodKey, "^[A-Za-z0-9#]{4}$")) return Error(400, "PERIOD_KEY_INVALID", "Invalid period key");
            var filed = GetReturn(vrn, periodKey);
            if (filed == null) return NotFound();
            filed.Remove("finalised");
            return new Reply(200, filed.ToString(Formatting.None));
        }

        private Reply SubmitReturn(string vrn, string body)
        {
            JObject vatReturn;
            try { vatReturn = JObject.Parse(body); }
            catch (JsonException) { return Error(400, "INVALID_REQUEST", "Invalid request"); }

            var errors = new JArray();
            void Fail(string code, string message, string field) => errors.Add(new JObject { ["code"] = code, ["message"] = message, ["path"] = "/" + field });
            var periodKey = vatReturn["periodKey"];
            if (periodKey?.Type != JTokenType.String || !Regex.IsMatch((string)periodKey, "^[A-Za-z0-9#]{4}$"))
                Fail("PERIOD_KEY_INVALID", "period key should be a 4 character string", "periodKey");
            var amounts = new Dictionary<string, decimal>();
            for (var i = 0; i < Boxes.Length; i++)
            {
                var token = vatReturn[Boxes[i]];
                if (token == null) { Fail("MISSING_FIELD", "field is missing", Boxes[i]); continue; }
                if (token.Type != JTokenType.Float && token.Type != JTokenType.Integer) { Fail("INVALID_NUMERIC_VALUE", "please provide a numeric field", Boxes[i]); continue; }
                var value = token.Value<decimal>();
                var max = i == 4 ? 99999999999.99m : i < 5 ? 9999999999999.99m : 9999999999999m;
                var min = i == 4 ? 0 : -max;
                var places = i < 5 ? 100 : 1;
                if (value < min || value > max || value * places != decimal.Truncate(value * places))
                    Fail("INVALID_MONETARY_AMOUNT", i < 5 ? $"amount should be a monetary value (to 2 decimal places), between {min} and {max}" : $"amount should be a whole monetary value, between {min} and {max}", Boxes[i]);
                amounts[Boxes[i]] = value;
            }
            if (vatReturn["finalised"]?.Type != JTokenType.Boolean) Fail("INVALID_BOOLEAN_VALUE", "please provide a boolean field", "finalised");
            if (amounts.Count == Boxes.Length)
            {
                if (amounts["totalVatDue"] != amounts["vatDueSales"] + amounts["vatDueAcquisitions"])
                    Fail("VAT_TOTAL_VALUE", "totalVatDue should be equal to vatDueSales + vatDueAcquisitions", "totalVatDue");
                if (amounts["netVatDue"] != Math.Abs(amounts["totalVatDue"] - amounts["vatReclaimedCurrPeriod"]))
                    Fail("VAT_NET_VALUE", "netVatDue should be the difference between the largest and the smallest values among totalVatDue and vatReclaimedCurrPeriod", "netVatDue");
            }
            if (errors.Count > 0)
                return new Reply(400, new JObject { ["code"] = "INVALID_REQUEST", ["message"] = "Invalid request", ["errors"] = errors }.ToString());
            if (!(bool)vatReturn["finalised"]) return Error(403, "NOT_FINALISED", "User has not declared VAT return as final");

            lock (gate)
            {
                var obligation = obligations.FirstOrDefault(o => o.Vrn == vrn && o.PeriodKey == (string)periodKey);
                if (obligation == null) return Error(403, "PERIOD_KEY_INVALID", "period key does not match an obligation of this business");
                if (obligation.Received.HasValue)
                    return new Reply(403, new JObject { ["code"] = "BUSINESS_ERROR", ["message"] = "Business validation error", ["errors"] = new JArray(new JObject { ["code"] = "DUPLICATE_SUBMISSION", ["message"] = "The VAT return was already submitted for the given period." }) }.ToString());

                obligation.Received = DateTime.Today;
                returns[vrn + "/" + obligation.PeriodKey] = vatReturn;
                var net = amounts["totalVatDue"] - amounts["vatReclaimedCurrPeriod"];
                if (net > 0) liabilities.Add(new Liability { Vrn = vrn, From = obligation.Start, To = obligation.End, Due = obligation.Due, Original = net, Outstanding = net, Type = "VAT Return Debit Charge" });

                var receipt = new JObject { ["processingDate"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"), ["formBundleNumber"] = random.Next(100000, 999999).ToString() + random.Next(100000, 999999) };
                if (net > 0) { receipt["paymentIndicator"] = "BANK"; receipt["chargeRefNumber"] = "X" + NewId().Substring(0, 15).ToUpperInvariant(); }
                var reply = new Reply(201, receipt.ToString(Formatting.None));
                reply.Headers["X-CorrelationId"] = Guid.NewGuid().ToString();
                reply.Headers["Receipt-ID"] = Guid.NewGuid().ToString();
                reply.Headers["Receipt-Timestamp"] = (string)receipt["processingDate"];
                return reply;
            }
        }
        #endregion

        #region Fraud prevention headers (Test Fraud Prevention Headers API, spec for DESKTOP_APP_DIRECT)
        private static Reply ValidateFraudHeaders(System.Collections.Specialized.NameValueCollection headers)
        {
            var keyValues = "^([^=&]+=[^=&]*)(&[^=&]+=[^=&]*)*$";
            var rules = new (string Name, string Pattern)[]
            {
                ("Gov-Client-Connection-Method", "^DESKTOP_APP_DIRECT$"),
                ("Gov-Client-Device-ID", "^[A-Za-z0-9%-]+$"),
                ("Gov-Client-Local-IPs", "^[0-9A-Fa-f.:%,]+$"),
                ("Gov-Client-Local-IPs-Timestamp", @"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}\.\d{3}Z$"),
                ("Gov-Client-MAC-Addresses", "^[0-9A-Fa-f%-]+(,[0-9A-Fa-f%-]+)*$"),
                ("Gov-Client-Multi-Factor", "^type=[A-Z_]+&timestamp=[^&]+&unique-reference=[^&]+(,type=[A-Z_]+&timestamp=[^&]+&unique-reference=[^&]+)*$"),
                ("Gov-Client-Screens", @"^width=\d+&height=\d+&scaling-factor=[\d.]+&colour-depth=\d+(,width=\d+&height=\d+&scaling-factor=[\d.]+&colour-depth=\d+)*$"),
                ("Gov-Client-Timezone", @"^UTC[+-]\d{2}:\d{2}$"),
                ("Gov-Client-User-Agent", keyValues),
                ("Gov-Client-User-IDs", keyValues),
                ("Gov-Client-Window-Size", @"^width=\d+&height=\d+$"),
                ("Gov-Vendor-License-IDs", keyValues),
                ("Gov-Vendor-Product-Name", "^.+$"),
                ("Gov-Vendor-Version", keyValues),
            };
            var errors = new JArray();
            var warnings = new JArray();
            foreach (var (name, pattern) in rules)
            {
                var value = headers[name];
                var lower = new JArray(name.ToLowerInvariant());
                if (value == null) errors.Add(new JObject { ["code"] = "MISSING_HEADER", ["message"] = "Header required", ["headers"] = lower });
                else if (value.Trim() == "")
                {
                    // An empty multi-factor header is how software without multi-factor sign-in reports it: HMRC only warns.
                    (name == "Gov-Client-Multi-Factor" ? warnings : errors).Add(new JObject { ["code"] = "EMPTY_HEADER", ["message"] = "Header must not be empty", ["headers"] = lower });
                }
                else if (!Regex.IsMatch(value, pattern)) errors.Add(new JObject { ["code"] = "INVALID_HEADER", ["message"] = "Value is not in the expected format", ["headers"] = lower });
            }
            var code = errors.Count > 0 ? "INVALID_HEADERS" : warnings.Count > 0 ? "POTENTIALLY_INVALID_HEADERS" : "VALID_HEADERS";
            var message = errors.Count > 0 ? "At least 1 header is invalid" : warnings.Count > 0 ? "At least 1 header is potentially invalid" : "All headers appear to be valid";
            var result = new JObject { ["specVersion"] = "3.1", ["code"] = code, ["message"] = message };
            if (errors.Count > 0) result["errors"] = errors;
            if (warnings.Count > 0) result["warnings"] = warnings;
            return new Reply(200, result.ToString());
        }
        #endregion

        private static Reply NotFound() => Error(404, "NOT_FOUND", "The remote endpoint has indicated that no data can be found");

        private static Reply Error(int status, string code, string message) =>
            new Reply(status, new JObject { ["code"] = code, ["message"] = message }.ToString(Formatting.None));

        private static string NewId() => Guid.NewGuid().ToString("N");
    }
}
