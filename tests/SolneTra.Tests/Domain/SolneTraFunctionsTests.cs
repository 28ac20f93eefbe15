using System.Security;
using SolneTra.Domain;
using Xunit;

namespace SolneTra.Tests.Domain
{
    public class SolneTraFunctionsTests
    {
        internal static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (var c in text) secure.AppendChar(c);
            return secure;
        }

        [Fact]
        public void EncryptDecrypt_RoundTrip()
        {
            var encrypted = SolneTraFunctions.Encrypt(@"C:\Data\Practice");
            Assert.NotEqual(@"C:\Data\Practice", encrypted);
            Assert.Equal(@"C:\Data\Practice", SolneTraFunctions.Decrypt(encrypted));
        }
    }
}
