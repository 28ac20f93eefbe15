/*
 * Builds plain-text mails for account activation, new-device security codes, password resets, user
 * feedback and fraud prevention header error reports. Each one goes to the single private
 * SendAsync. Feedback and header error reports go to the address in GlobalConstants, and feedback
 * carries the user's address as reply-to. A SendGrid status of 300 or above becomes an
 * InvalidOperationException holding the status and the response body. Because each public method
 * returns SendAsync's task, that task faults with the exception.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SendGrid;
using SendGrid.Helpers.Mail;
using SolneTra.Domain;
using SolneTra.Domain.Helpers;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;

namespace SolneTra.Mailer
{
    /// <summary>
    /// Sends the program's mails through SendGrid, as plain text, from the system address in the
    /// settings with the SendGrid key of the local settings file. Mails for support go to the
    /// vendor's address. The SendGridUrl app setting points the client at another host.
    /// </summary>
    [Export(typeof(IMailManager))]
    public class MailManager : IMailManager
    {
        /// <summary>
        /// Supplied by MEF. Only its Settings are read, once per mail.
        /// </summary>
        private readonly IDataRepository dataRepository;

        /// <summary>
        /// With Export above, MEF can build this part, and the container supplies the repository.
        /// </summary>
        [ImportingConstructor]
        public MailManager(IDataRepository dataRepository)
        {
            this.dataRepository = dataRepository;
        }

        /// <summary>
        /// Account mails go to the user's own address under their display name. The key is put into
        /// the text exactly as given.
        /// </summary>
        public Task MailActivationCodeAsync(string email, string displayName, string verificationKey) =>
            SendAsync(new EmailAddress(email, displayName), "MTD SolneTra - activate your account",
                $"Hello {displayName},\n\nYour activation code is: {verificationKey}\n\nEnter it in MTD SolneTra to activate your account.");

        public Task MailUnknowDeviceCodeAsync(string email, string displayName, string securityCode) =>
            SendAsync(new EmailAddress(email, displayName), "MTD SolneTra - security code for a new device",
                $"Hello {displayName},\n\nYour account is signing in on a device it has not used before. Your security code is: {securityCode}\n\nIf this was not you, contact your administrator.");

        public Task MailResetPasswordAsync(string email, string displayName, string resetKey) =>
            SendAsync(new EmailAddress(email, displayName), "MTD SolneTra - password reset",
                $"Hello {displayName},\n\nYour password reset key is: {resetKey}\n\nEnter it in MTD SolneTra to choose a new password.");

        /// <summary>
        /// The subject gets a fixed prefix, so a subject of "Login" arrives as "MTD SolneTra
        /// feedback: Login". The user's address appears in the body and as reply-to.
        /// </summary>
        public Task MailFeedbackAsync(string subject, string email, string displayName, string message) =>
            SendAsync(Support, "MTD SolneTra feedback: " + subject, $"From: {displayName} <{email}>\n\n{message}", new EmailAddress(email, displayName));

        public Task MailAntiFraudErrorsAsync(string displayName, string dbId, List<KeyValuePair<string, string>> apiSystemProperties, List<KeyValuePair<string, string>> apiErrors, List<KeyValuePair<string, string>> apiWarnings)
        {
            // Turns each pair into one "Key: Value" line. A null list gives an empty section, not
            // an exception: null warnings leave "Warnings:" followed by the blank line before
            // "Headers sent:".
            string Lines(IEnumerable<KeyValuePair<string, string>> pairs) => string.Concat((pairs ?? Enumerable.Empty<KeyValuePair<string, string>>()).Select(p => $"{p.Key}: {p.Value}\n"));
            var text = new StringBuilder()
                .Append($"User: {displayName}\nDatabase: {dbId}\n\nErrors:\n").Append(Lines(apiErrors))
                .Append("\nWarnings:\n").Append(Lines(apiWarnings))
                .Append("\nHeaders sent:\n").Append(Lines(apiSystemProperties));
            // No reply-to is set, because no user address is passed here.
            return SendAsync(Support, "MTD SolneTra - fraud prevention header errors", text.ToString());
        }

        /// <summary>
        /// A new EmailAddress is built from the GlobalConstants values on every read.
        /// </summary>
        private static EmailAddress Support => new EmailAddress(GlobalConstants.DefaultSystemEmailAddress, GlobalConstants.DefaultSystemEmailAddressName);

        /// <summary>Throws InvalidOperationException when SendGrid does not accept the mail.</summary>
        private async Task SendAsync(EmailAddress to, string subject, string text, EmailAddress replyTo = null)
        {
            // Settings are read on each send, so a changed sender or key applies to the next mail.
            var settings = dataRepository.Settings;
            // The null is the HTML content, so the mail has only the plain-text part.
            var message = MailHelper.CreateSingleEmail(new EmailAddress(settings.SystemEmailAddress, settings.SystemEmailAddressName), to, subject, text, null);
            // Only feedback passes replyTo. Replies to the other mails go to the sender address.
            if (replyTo != null) message.SetReplyTo(replyTo);

            Response response;
            // The key becomes a plain string only inside this block. Because the await sits inside
            // the using, the wrapper is disposed only after the send has completed.
            using (var apiKey = new SecureStringWrapper(settings.SystemEmailKey))
            {
                // If SendGridUrl is absent, AppSettings gives null, and the client then uses
                // SendGrid's default API host. ConfigureAwait(false) lets the rest of the method
                // run off the caller's context.
                response = await new SendGridClient(apiKey.ToString(), ConfigurationManager.AppSettings["SendGridUrl"]).SendEmailAsync(message).ConfigureAwait(false);
            }

            // SendGrid answers 202 when it accepts a mail, so any 2xx status passes and everything
            // from 300 up fails.
            if ((int)response.StatusCode >= 300)
            {
                // The body is read so SendGrid's error text ends up in the message, for example
                // "The mail could not be sent (401): " followed by that text.
                throw new System.InvalidOperationException($"The mail could not be sent ({(int)response.StatusCode}): {await response.Body.ReadAsStringAsync().ConfigureAwait(false)}");
            }
        }
    }
}
