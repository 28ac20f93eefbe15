// Stand-in for SendGrid's Web API v3 mail send (POST /v3/mail/send, as the SendGrid package's SendGridClient
// calls it): checks the API key and the message as SendGrid does, answers 202 with X-Message-Id, and keeps each
// accepted mail so a test can read what it carries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolneTra.StandIn
{
    public sealed class SentMail
    {
        public string From, FromName, Subject, Text;
        public List<string> To = new List<string>();
    }

    public sealed class SendGridStandIn
    {
        private readonly List<SentMail> mails = new List<SentMail>();

        public SendGridStandIn(string apiKey)
        {
            ApiKey = apiKey;
        }

        /// <summary>The account's API key; changing it revokes the old one.</summary>
        public string ApiKey { get; set; }

        /// <summary>The mails accepted so far, oldest first.</summary>
        public IReadOnlyList<SentMail> Mails
        {
            get { lock (mails) return mails.ToList(); }
        }

        internal Reply Handle(HttpListenerRequest request, string path, string body)
        {
            if (path != "/v3/mail/send" || request.HttpMethod != "POST") return Errors(404, ("Not found", null));
            if (request.Headers["Authorization"] != "Bearer " + ApiKey)
                return Errors(401, ("The provided authorization grant is invalid, expired, or revoked", null));

            JObject message;
            try { message = JObject.Parse(body); }
            catch (JsonException) { return Errors(400, ("Bad Request", null)); }

            var problems = new List<(string, string)>();
            var personalizations = message["personalizations"] as JArray;
            if (personalizations == null || personalizations.Count == 0)
                problems.Add(("The personalizations field is required and must have at least one personalization.", "personalizations"));
            var to = personalizations?.SelectMany(p => p["to"] as JArray ?? new JArray()).Select(t => (string)t["email"]).ToList() ?? new List<string>();
            if (personalizations != null && (to.Count == 0 || to.Any(e => !ValidEmail(e))))
                problems.Add(("Each personalization must have at least one valid recipient email address.", "personalizations.0.to"));
            var from = (string)message["from"]?["email"];
            if (!ValidEmail(from)) problems.Add(("The from object must be provided for every email send. It is an object that requires the email parameter, but may also contain a name parameter.", "from.email"));
            // Only the first personalization's subject is read here, so a message with no
            // top-level subject passes when that one personalization has a subject, even though
            // SendGrid requires every personalization to have one.
            var subject = (string)message["subject"] ?? (string)personalizations?.FirstOrDefault()?["subject"];
            if (string.IsNullOrEmpty(subject)) problems.Add(("The subject is required. You can get around this requirement if you use a template with a subject defined or if every personalization has a subject defined.", "subject"));
            // The order of content blocks is not checked here, whereas SendGrid rejects a message
            // whose text/plain block is not first.
            var content = (message["content"] as JArray)?.FirstOrDefault(c => (string)c["type"] == "text/plain") ?? (message["content"] as JArray)?.FirstOrDefault();
            if (string.IsNullOrEmpty((string)content?["value"])) problems.Add(("Unless a valid template_id is provided, the content parameter is required. There must be at least one defined content block.", "content"));
            if (problems.Any()) return Errors(400, problems.ToArray());

            lock (mails) mails.Add(new SentMail { From = from, FromName = (string)message["from"]["name"], To = to, Subject = subject, Text = (string)content["value"] });
            var reply = new Reply(202);
            reply.Headers["X-Message-Id"] = Guid.NewGuid().ToString("N").Substring(0, 22);
            return reply;
        }

        private static bool ValidEmail(string email) =>
            !string.IsNullOrEmpty(email) && System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private static Reply Errors(int status, params (string Message, string Field)[] errors) =>
            new Reply(status, new JObject { ["errors"] = new JArray(errors.Select(e => new JObject { ["message"] = e.Message, ["field"] = e.Field, ["help"] = null })) }.ToString(Formatting.None));
    }
}
