/*
 * Holds an AWS API key and secret as SecureString values, set once in the constructor and exposed
 * read-only through IAwsSettings.
 */
using SolneTra.Domain.Interfaces;
using System.Security;

namespace SolneTra.Data
{
    internal class AwsSettings : IAwsSettings
    {
        public AwsSettings(SecureString awsApiKey, SecureString awsApiSecrete)
        {
            AwsApiKey = awsApiKey;
            AwsApiSecret = awsApiSecrete;
        }

        public SecureString AwsApiKey { get; }
        public SecureString AwsApiSecret { get; }
    }
}
