/*
 * AWS credentials, each exposed as a SecureString rather than plain text.
 */
using System.Security;

namespace SolneTra.Domain.Interfaces
{
    public interface IAwsSettings
    {
        SecureString AwsApiKey { get; }
        SecureString AwsApiSecret { get; }
    }
}
