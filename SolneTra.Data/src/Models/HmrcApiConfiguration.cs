/*
 * Holds the HMRC API client ID, client secret and server token as SecureString values, set once by
 * the constructor and read through get-only properties.
 */
using System.Security;
using SolneTra.Domain.Hmrc.Interfaces;

namespace SolneTra.Data.Models
{
    internal class HmrcApiConfiguration : IHmrcApiConfiguration
    {
        public HmrcApiConfiguration(SecureString clientId, SecureString clientSecret, SecureString serverToken)
        {
            // Stores the caller's own instances rather than copies, so disposing one elsewhere
            // also affects this object.
            ClientId = clientId;
            ClientSecret = clientSecret;
            ServerToken = serverToken;
        }

        public SecureString ClientId { get; }

        public SecureString ClientSecret { get; }

        public SecureString ServerToken { get; }
    }
}
