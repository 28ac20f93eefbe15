using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolneTra.Domain.Interfaces.Services
{
    /// <summary>
    /// A service for mailing
    /// </summary>
    public interface IMailManager
    {
        /// <summary>
        /// Request to mail an activation code to the user
        /// </summary>
        Task MailActivationCodeAsync(string email, string displayName, string verificationKey);

        /// <summary>
        /// Request to mail an unknown device security code to the user
        /// </summary>
        Task MailUnknowDeviceCodeAsync(string email, string displayName, string securityCode);

        /// <summary>
        /// Request to mail the feedback to support
        /// </summary>
        Task MailFeedbackAsync(string subject, string email, string displayName, string message);

        /// <summary>
        /// Request to mail a reset key to the user
        /// </summary>
        Task MailResetPasswordAsync(string email, string displayName, string resetKey);

        /// <summary>
        /// Report to mail antifraud errors
        /// </summary>
        Task MailAntiFraudErrorsAsync(string displayName, string dbId, List<KeyValuePair<string, string>> apiSystemProperties, List<KeyValuePair<string, string>> apiErrors, List<KeyValuePair<string, string>> apiWarnings);
    }
}
