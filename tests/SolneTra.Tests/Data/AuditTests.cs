/*
 * Checks the audit trail kept for client changes. Each test signs in the owner on a fresh
 * database, saves a business client, makes it the current client and then changes it. It then
 * reads the logs filed under that client and the column-by-column details of the single log.
 */
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Domain;
using Xunit;

namespace SolneTra.Tests.Data
{
    [Collection("Database")]
    public class AuditTests : DatabaseTest
    {
        [Fact]
        public async Task ClientEdit_IsInTheClientsAuditTrail()
        {
            await SignInOwnerAsync();
            var business = Business("Acme Ltd", "123456789");
            await Data.Clients.SaveClientDetailsAsync(business);
            // Setting the current client before the change matters. The test expects the update
            // log to be filed under this client's id, while the earlier creation log lands
            // elsewhere, so Single finds only the update.
            Data.CurrentClientId = business.Id;
            business.ClientName = "Acme Trading Ltd";
            await Data.Clients.SaveClientDetailsAsync(business);

            var log = (await Data.Clients.GetAuditLogsForClientAsync(business.Id)).Single();
            Assert.Equal((DBAction.Updated, "BusinessEntity", business.Id, "Olive Owner"), (log.DBAction, log.EntityName, log.EntityId, log.UserName));
            var item = (await Data.Clients.GetAuditLogDetailsAsync(log.Id)).Single();
            Assert.Equal(("ClientName", "Acme Ltd", "Acme Trading Ltd"), (item.PropertyName, item.OriginalValue, item.NewValue));
        }

        [Fact]
        public async Task SoftDelete_LogsOnlyTheChangedColumnAndNewClientsAreNotFiled()
        {
            await SignInOwnerAsync();
            var business = Business("Acme Ltd", "123456789");
            await Data.Clients.SaveClientDetailsAsync(business);
            Data.CurrentClientId = business.Id;
            // A soft delete only flips IsDeleted, so the one detail row is expected to hold that
            // column alone, going from False to True.
            await Data.Clients.DeleteClientSoftAsync(business.Id);

            var log = (await Data.Clients.GetAuditLogsForClientAsync(business.Id)).Single();
            var item = (await Data.Clients.GetAuditLogDetailsAsync(log.Id)).Single();
            Assert.Equal(("IsDeleted", "False", "True"), (item.PropertyName, item.OriginalValue, item.NewValue));
            // Client id -1 is where the test expects the Created log of the business, because no
            // current client was set when it was first saved.
            Assert.Contains(await Data.Clients.GetAuditLogsForClientAsync(-1), x => x.EntityName == "BusinessEntity" && x.DBAction == DBAction.Created && x.EntityId == business.Id);
        }
    }
}
