/*
 * HMRC API credentials, each exposed as a SecureString rather than plain text.
 */
using System.Security;

namespace SolneTra.Domain.Hmrc.Interfaces
{
    public interface IHmrcApiConfiguration
    {
        SecureString ClientId { get; }
        SecureString ClientSecret { get; }
        SecureString ServerToken { get; }
    }
}
