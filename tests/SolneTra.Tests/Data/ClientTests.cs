/*
 * Tests the client store against the test database: saving and editing businesses and individuals
 * with their contacts, the recycle bin, client passwords and tokens, the recent list, entity
 * validation, and refusal of a reused VAT number. Tests that write sign in the owner first,
 * through SignInOwnerAsync from DatabaseTest. AddBusinessAsync and AddIndividualAsync give every
 * test the same two clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Domain;
using SolneTra.Domain.Exceptions;
using SolneTra.Domain.Models;
using SolneTra.Domain.Models.SelfEmployment;
using Xunit;

namespace SolneTra.Tests.Data
{
    [Collection("Database")]
    public class ClientTests : DatabaseTest
    {
        /// <summary>
        /// A business with one primary work phone and one primary work email, under VAT number
        /// 123456789.
        /// </summary>
        private async Task<BusinessEntity> AddBusinessAsync()
        {
            var business = Business("Acme Ltd", "123456789");
            business.PhoneContacts = new List<PhoneContactEntity> { new PhoneContactEntity { Type = PhoneContactType.Work, PhoneNumber = "01234 567890", IsPrimary = true } };
            business.EmailContacts = new List<EmailContactEntity> { new EmailContactEntity { Type = EmailContactType.Work, EmailAddress = "accounts@acme.example", IsPrimary = true } };
            await Data.Clients.SaveClientDetailsAsync(business);
            return business;
        }

        /// <summary>
        /// An individual whose display name comes out as "Ms Ivy Individual".
        /// </summary>
        private Task<ClientEntity> AddIndividualAsync() =>
            Data.Clients.SaveClientDetailsAsync(new IndividualEntity { Title = "Ms", FirstName = "Ivy", LastName = "Individual", NINO = "AB123456C" });

        [Fact]
        public async Task Clients_AddBusinessAndIndividualWithContactsThenEdit()
        {
            await SignInOwnerAsync();
            var business = await AddBusinessAsync();
            await AddIndividualAsync();

            var read = await Data.Clients.GetBusinessClientAsync(business.Id);
            // Saving the business gives its contacts the business's id as their ClientId.
            Assert.Equal(business.Id, read.EmailContacts.Single().ClientId);
            read.ClientName = "Acme Trading Ltd";
            read.PhoneContacts.Single().PhoneNumber = "09876 543210";
            // Resaving the loaded entity updates the existing phone contact instead of adding one,
            // so the read below still finds a single contact.
            await Data.Clients.SaveClientDetailsAsync(read);

            var edited = await Data.Clients.GetClientFromVatNumberAsync("123456789");
            Assert.Equal("09876 543210", edited.PhoneContacts.Single().PhoneNumber);
            // Businesses display their ClientName, while individuals display their title, first
            // name and last name.
            Assert.Equal(new[] { "Acme Trading Ltd", "Ms Ivy Individual" }, (await Data.Clients.GetAllClientsAsync()).Select(x => x.DisplayName));
        }

        [Fact]
        public async Task RecycleBin_SoftDeleteRestoreAndHardDelete()
        {
            await SignInOwnerAsync();
            var business = await AddBusinessAsync();
            var person = await AddIndividualAsync();
            // A soft delete hides the clients from GetAllClientsAsync but keeps them in the
            // recycle bin.
            await Data.Clients.DeleteClientSoftAsync(business.Id);
            await Data.Clients.DeleteClientSoftAsync(person.Id);
            Assert.Empty(await Data.Clients.GetAllClientsAsync());

            // Sorting by display name puts the business at bin[0] and the individual at bin[1].
            var bin = (await Data.Clients.GetDeletedClientsAsync()).OrderBy(x => x.DisplayName).ToList();
            Assert.Equal(new[] { "Acme Ltd", "Ms Ivy Individual" }, bin.Select(x => x.DisplayName));
            Assert.Equal("123456789", bin[0].VatNumber);
            await Data.Clients.UndoDeletedClient(bin[0].ClientId);
            // The business is restored and the individual is deleted outright, so afterwards the
            // bin is empty and the individual can no longer be loaded at all.
            await Data.Clients.DeleteClientHardAsync(bin[1].ClientId);

            Assert.Empty(await Data.Clients.GetDeletedClientsAsync());
            Assert.Equal(new[] { business.Id }, (await Data.Clients.GetAllClientsAsync()).Select(x => x.Id));
            Assert.Null(await Data.Clients.GetClientAsync(person.Id));
        }

        [Fact]
        public async Task ClientPasswordAuthTokenAndRecentList()
        {
            await SignInOwnerAsync();
            var business = await AddBusinessAsync();
            // Both password calls take the value passed through Secure, so the same input must be
            // used to set and to match it.
            await Data.Clients.UpdateClientPasswordAsync(business.Id, Secure("Client#1"));
            await Data.Clients.SetClientAuthTokenAsync(business.Id, "token-1");
            await Data.Users.SaveUserRecentAsync(new UserRecentEntity { ClientId = business.Id, RelatedEntityId = 5, SubmissionType = SubmissionType.VatPeriod, ModuleType = ModuleType.VAT, Description = "Q1", LastAccessed = DateTime.Now });

            Assert.True(await Data.Clients.IsClientPasswordProtectedAsync(business.Id));
            Assert.True(await Data.Clients.DoesClientPasswordMatchAsync(business.Id, Secure("Client#1")));
            Assert.False(await Data.Clients.DoesClientPasswordMatchAsync(business.Id, Secure("Client#2")));
            Assert.Equal("token-1", (await Data.Clients.GetClientAsync(business.Id)).AuthToken);
            // The recent list reports the client's name for the entry saved against this client.
            Assert.Equal("Acme Ltd", (await Data.Users.GetUserRecentListAsync()).Single().ClientName);
            // Setting the password to the secured empty string removes the client's password
            // protection.
            await Data.Clients.UpdateClientPasswordAsync(business.Id, Secure(""));
            Assert.False(await Data.Clients.IsClientPasswordProtectedAsync(business.Id));
        }

        [Fact]
        public void EntityValidation_ReportsTheModelsRules()
        {
            // An 11-digit VAT number and a missing name give one error each. They are sorted by
            // property name so the comparison does not depend on the order they are reported in.
            var errors = Data.EntityValidation.ValidateEntity(new BusinessEntity { VATNumber = "12345678901" }).Select(x => x.PropertyName).OrderBy(x => x);

            Assert.Equal(new[] { "ClientName", "VATNumber" }, errors);
            // For a valid entity ValidateProperty returns null.
            Assert.Null(Data.EntityValidation.ValidateProperty(Business("Acme Ltd", "123456789"), "VATNumber"));
        }

        [Fact]
        public async Task SaveClient_VatNumberOfAnotherBusinessIsRefused()
        {
            await SignInOwnerAsync();
            await AddBusinessAsync();

            var ex = await Assert.ThrowsAsync<DataValidationException>(() => Data.Clients.SaveClientDetailsAsync(Business("Copy Ltd", "123456789")));
            // The refusal reports the display name "VAT Number", not the property name VATNumber.
            Assert.Equal("VAT Number", ex.Validations.Single().PropertyName);
        }

        [Fact]
        public async Task SaveIndividualBusiness_SoleTradesOfTwoIndividualsAreBothSaved()
        {
            await SignInOwnerAsync();
            var ivy = await AddIndividualAsync();
            var sam = await Data.Clients.SaveClientDetailsAsync(new IndividualEntity { Title = "Mr", FirstName = "Sam", LastName = "Second", NINO = "CD123456A" });

            // Each sole trade is linked to a different individual, and both are saved and display
            // their trading names.
            var cakes = await Data.Clients.SaveIndividualBusinessAsync(new HmrcBusinessDetails { BusinessId = "XAIS01", TradingName = "Ivy's Cakes" }, ivy.Id);
            var vans = await Data.Clients.SaveIndividualBusinessAsync(new HmrcBusinessDetails { BusinessId = "XAIS02", TradingName = "Sam's Vans" }, sam.Id);

            Assert.Equal(new[] { "Ivy's Cakes", "Sam's Vans" }, new[] { (await Data.Clients.GetClientAsync(cakes.Id)).DisplayName, (await Data.Clients.GetClientAsync(vans.Id)).DisplayName });
        }
    }
}
