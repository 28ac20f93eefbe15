/*
 * Tests the shared domain helpers directly, without the database: password hashing and strength
 * rules, string encryption, money parsing, building an HMRC VAT return from transactions, period
 * locking and HMRC error mapping. Secure turns plain text into the SecureString the password
 * helpers take. CultureScope pins the thread culture for culture-dependent parsing and restores it
 * on dispose.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security;
using Newtonsoft.Json;
using SolneTra.Domain;
using SolneTra.Domain.Models;
using SolneTra.Hmrc.Domain.Exceptions;
using SolneTra.Hmrc.Domain.Models;
using SolneTra.Hmrc.Domain.Models.VAT;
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
        public void PasswordHash_IsSaltedWithTheIdAndChecksByComparison()
        {
            // The hash depends on both the password and the numeric salt. The same pair matches, a
            // different id or password does not, and a null array never compares equal.
            var hash = Secure("Secret#1").PasswordHash(7);
            Assert.True(hash.CompareByteArrays(SolneTraFunctions.PasswordHash(Secure("Secret#1"), 7)));
            Assert.False(hash.CompareByteArrays(Secure("Secret#1").PasswordHash(8)));
            Assert.False(hash.CompareByteArrays(Secure("Secret#2").PasswordHash(7)));
            Assert.False(SolneTraFunctions.CompareByteArrays(null, hash));
        }

        [Theory]
        [InlineData("Abcdef1£", true)]
        [InlineData("Abcdefg1", false)]
        [InlineData("abcdef1!", false)]
        [InlineData("Ab1!", false)]
        public void IsPasswordValid_StrongPolicyNeedsLengthCasesNumberAndSymbol(string password, bool valid)
        {
            // With the strong policy, Abcdef1£ passes: eight characters, both cases, a digit and a
            // symbol. Abcdefg1 lacks a symbol, abcdef1! lacks an upper-case letter and Ab1! is too
            // short. With the policy off, every one passes.
            Assert.Equal(valid, SolneTraFunctions.IsPasswordValid(Secure(password), true));
            Assert.True(SolneTraFunctions.IsPasswordValid(Secure(password), false));
        }

        [Fact]
        public void EncryptDecrypt_RoundTripAndTamperedDataIsRefused()
        {
            var encrypted = SolneTraFunctions.Encrypt(@"C:\Data\Practice");
            // Encrypting the same text twice gives different output, yet Decrypt still returns the
            // original text.
            Assert.NotEqual(encrypted, SolneTraFunctions.Encrypt(@"C:\Data\Practice"));
            Assert.Equal(@"C:\Data\Practice", SolneTraFunctions.Decrypt(encrypted));

            var bytes = Convert.FromBase64String(encrypted);
            // Flipping one bit of the decoded bytes must make Decrypt throw rather than return
            // altered text.
            bytes[40] ^= 1;
            Assert.ThrowsAny<Exception>(() => SolneTraFunctions.Decrypt(Convert.ToBase64String(bytes)));
        }

        [Theory]
        [InlineData("(1,234.50)", -1234.50)]
        [InlineData("n/a", 0)]
        [InlineData("£12.30", 12.30)]
        public void ConvertToMoneyAmount_ReadsAccountingFormats(string text, decimal expected)
        {
            // The culture is pinned so the pound sign and comma grouping are read the British way
            // on any machine.
            using (new CultureScope("en-GB"))
            {
                Assert.Equal(expected, SolneTraFunctions.ConvertToMoneyAmount(text));
                // Brackets mark a negative amount and n/a reads as 0, while text that cannot be
                // read yields decimal.MinValue.
                Assert.Equal(decimal.MinValue, SolneTraFunctions.ConvertToMoneyAmount("abc"));
            }
        }

        [Fact]
        public void HmrcVatPeriod_FromTransactions_SplitsEcAndGivesAbsoluteNetDue()
        {
            // Worked through: VatDueSales takes the non-EC sale's 20, VatDueAcquisitions the EC
            // sale's 10 and the reclaim the EC purchase's 80. NetVatDue is |20 + 10 − 80| = 50.
            // Sales ex VAT total 150, the EC sale's 50 counts as goods supplied and the EC
            // purchase's 400 as acquisitions.
            var period = new HmrcVatPeriod("18A1", new List<VatTransactionEntity>
            {
                new VatTransactionEntity { TransactionType = VatTransactionType.Sale, NetAmount = 100, VatPaid = 20 },
                new VatTransactionEntity { TransactionType = VatTransactionType.Sale, NetAmount = 50, VatPaid = 10, IsECTransaction = true },
                new VatTransactionEntity { TransactionType = VatTransactionType.Purchase, NetAmount = 400, VatPaid = 80, IsECTransaction = true },
            });

            Assert.Equal(20, period.VatDueSales);
            Assert.Equal(10, period.VatDueAcquisitions);
            Assert.Equal(80, period.VatReclaimedCurrPeriod);
            Assert.Equal(50, period.NetVatDue);
            Assert.Equal(150, period.TotalValueSalesExVAT);
            Assert.Equal(50, period.TotalValueGoodsSuppliedExVAT);
            Assert.Equal(400, period.TotalAcquisitionsExVAT);
            // A period built from transactions comes out finalised.
            Assert.True(period.Finalised);
        }

        [Fact]
        public void VatUpdatePeriod_IsLockedOnceFinalisedOrFulfilledAtHmrc()
        {
            Assert.False(new VatUpdatePeriodEntity { Status = PeriodStatus.None }.IsUpdatePeriodLocked);
            Assert.True(new VatUpdatePeriodEntity { Status = PeriodStatus.Finalised }.IsUpdatePeriodLocked);
            // HmrcStatus F locks a period whose own status is None, and the period shows as
            // Accepted.
            var fulfilled = new VatUpdatePeriodEntity { Status = PeriodStatus.None, HmrcStatus = "F" };
            Assert.True(fulfilled.IsUpdatePeriodLocked);
            Assert.Equal("Accepted", fulfilled.SubmissionStatus);
        }

        [Fact]
        public void HmrcApiException_TakesCodeAndErrorsFromHmrcErrorBody()
        {
            // The HMRC code in the message field becomes Status, a readable text leads the
            // Message, and each entry in errors becomes an additional error.
            var body = JsonConvert.DeserializeObject<HmrcGetErrorResponse>(
                "{\"message\":\"INVALID_CREDENTIALS\",\"errors\":[{\"code\":\"VRN_INVALID\",\"message\":\"bad vrn\"}]}");
            var fromBody = new HmrcApiException(body);
            Assert.Equal("INVALID_CREDENTIALS", fromBody.Status);
            Assert.StartsWith("Invalid OAuth token", fromBody.Message);
            Assert.Single(fromBody.AdditionalErrors);

            // Built from a bare HTTP response, the 429 status is kept as Code and given its text
            // as Status.
            var fromHttp = new HmrcApiException(new HttpResponseMessage((HttpStatusCode)429));
            Assert.Equal(429, fromHttp.Code);
            Assert.Equal("Too many requests", fromHttp.Status);
        }

        private sealed class CultureScope : IDisposable
        {
            /// <summary>
            /// Captured when the scope is created, before the constructor body changes the culture.
            /// </summary>
            private readonly System.Globalization.CultureInfo previous = System.Threading.Thread.CurrentThread.CurrentCulture;
            public CultureScope(string name) { System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name); }
            public void Dispose() { System.Threading.Thread.CurrentThread.CurrentCulture = previous; }
        }
    }
}
