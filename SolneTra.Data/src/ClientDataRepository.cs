/*
 * Reads and writes client records, giving each public method its own SolneTraContext and checking
 * most operations against the caller's permissions through HasPermission. Reads skip soft-deleted
 * clients and load phone and email contacts with separate queries rather than through navigation
 * properties. A save writes the client first, so that a new client has an Id, then stamps that Id
 * onto its contacts and saves again. Deletion has two stages: a soft delete flags the client and
 * adds a DeletedClients row, undo removes that row, and a hard delete removes dependent rows and
 * timestamps it. Methods that write pass auditDetails to the context; the read methods do not.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using SolneTra.Domain;
using SolneTra.Domain.Exceptions;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;
using SolneTra.Domain.Models.SelfEmployment;

namespace SolneTra.Data
{
    /// <summary>
    /// Client repository whose permission checks come from RepositoryBase and whose audit details
    /// are shared by every context it opens for writing.
    /// </summary>
    internal class ClientDataRepository : RepositoryBase, IClientDataRepository
    {
        // A sole trader's business saved from HMRC's details has no VAT number of its own.
        private const string NoVatNumber = "000000000";

        /// <summary>
        /// The AuditDetails instance is kept by the base class and later read and changed by this
        /// class: UserId is stamped on deletions, and ClientId is set when a new client is added.
        /// </summary>
        public ClientDataRepository(AuditDetails auditDetails) : base(auditDetails)
        {
        }
        /// <summary>
        /// Returns an empty list instead of throwing when CanViewClients is missing, unlike the
        /// single-client readers. Clients with DoNotActFor set are left out, which hides the
        /// sole-trader businesses that SaveIndividualBusinessAsync creates.
        /// </summary>
        public async Task<IEnumerable<ClientEntity>> GetAllClientsAsync()
        {
            if (HasPermission(SolneTraPermission.CanViewClients))
            {
                using (var context = new SolneTraContext())
                {
                    // The filter runs in the database, but ordering by DisplayName runs in memory
                    // after ToListAsync.
                    return (await context.Clients.Where(x => !x.IsDeleted && !x.DoNotActFor).ToListAsync()
                        .ConfigureAwait(false)).OrderBy(x => x.DisplayName);
                }
            }

            return new List<ClientEntity>();
        }
        /// <summary>
        /// The id is matched against AuditTrailLogId, so it selects the items of one audit log, not
        /// the logs of a client. A log with no items yields an empty list.
        /// </summary>
        public async Task<IEnumerable<AuditTrailLogItem>> GetAuditLogDetailsAsync(int id)
        {
            if (!HasPermission(SolneTraPermission.CanViewClientAuditLog))
            {
                throw new InvalidPermissionException(SolneTraPermission.CanViewClientAuditLog);
            }
            using (var context = new SolneTraContext())
            {
                return await context.AuditTrailLogItems.Where(x => x.AuditTrailLogId == id)
                    .ToListAsync().ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Returns every audit log row whose ClientId matches, or an empty list when there are
        /// none.
        /// </summary>
        public async Task<IEnumerable<UserAuditTrailLog>> GetAuditLogsForClientAsync(int id)
        {
            using (var context = new SolneTraContext())
            {
                return await context.UserAuditTrails
                    .Where(x => x.ClientId == id).ToListAsync()
                    .ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Returns null both when no live client has the id and when that client is not a business.
        /// </summary>
        public async Task<BusinessEntity> GetBusinessClientAsync(int id)
        {
            if (!HasPermission(SolneTraPermission.CanViewClients))
            {
                throw new InvalidPermissionException(SolneTraPermission.CanViewClients);
            }
            using (var context = new SolneTraContext())
            {
                // The as cast turns an individual client into null, so contacts are loaded only
                // for businesses.
                var client = await context.Clients.FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted) as BusinessEntity;

                if (client != null)
                {
                    // Contacts are loaded with queries of their own and assigned to the entity,
                    // which is returned after the context is disposed.
                    client.PhoneContacts = await context.PhoneContacts.Where(x => x.ClientId == client.Id).ToListAsync().ConfigureAwait(false);
                    client.EmailContacts = await context.EmailContacts.Where(x => x.ClientId == client.Id).ToListAsync().ConfigureAwait(false);
                    return client;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns a live client of any subtype with its phone and email contacts, or null when the
        /// id is missing or soft-deleted.
        /// </summary>
        public async Task<ClientEntity> GetClientAsync(int id)
        {
            if (!HasPermission(SolneTraPermission.CanViewClients))
            {
                throw new InvalidPermissionException(SolneTraPermission.CanViewClients);
            }
            using (var context = new SolneTraContext())
            {
                var client = await context.Clients.FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted);

                if (client != null)
                {
                    client.PhoneContacts = await context.PhoneContacts.Where(x => x.ClientId == client.Id).ToListAsync().ConfigureAwait(false);
                    client.EmailContacts = await context.EmailContacts.Where(x => x.ClientId == client.Id).ToListAsync().ConfigureAwait(false);
                    return client;
                }
            }
            return null;
        }
        /// <summary>
        /// Restricts the search to businesses. If several live businesses share the number, as
        /// NoVatNumber allows, FirstOrDefault has no ordering, so which one it returns is not
        /// fixed.
        /// </summary>
        public async Task<ClientEntity> GetClientFromVatNumberAsync(string vatNumber)
        {
            if (!HasPermission(SolneTraPermission.CanViewClients))
            {
                throw new InvalidPermissionException(SolneTraPermission.CanViewClients);
            }
            using (var context = new SolneTraContext())
            {
                var client = await context.Clients.OfType<BusinessEntity>().FirstOrDefaultAsync(x =>
                    x.VATNumber == vatNumber && !x.IsDeleted);

                if (client != null)
                {
                    client.PhoneContacts = await context.PhoneContacts.Where(x => x.ClientId == client.Id).ToListAsync().ConfigureAwait(false);
                    client.EmailContacts = await context.EmailContacts.Where(x => x.ClientId == client.Id).ToListAsync().ConfigureAwait(false);
                    return client;
                }
            }
            return null;
        }
        /// <summary>
        /// Unlike the other single-client readers, this does not load phone or email contacts. It
        /// returns null for a business id as well as for a missing one.
        /// </summary>
        public async Task<IndividualEntity> GetIndividualClientAsync(int id)
        {
            if (!HasPermission(SolneTraPermission.CanViewClients))
            {
                throw new InvalidPermissionException(SolneTraPermission.CanViewClients);
            }
            using (var context = new SolneTraContext())
            {
                var client = await context.Clients.FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted) as IndividualEntity;
                return client;
            }
        }
        /// <summary>
        /// A null entity returns null without opening a context. Id 0 needs CanCreateClient and Id
        /// above 0 needs CanEditClient. Both the client and its contacts are written through one
        /// audited context, with two SaveChangesAsync calls.
        /// </summary>
        public async Task<ClientEntity> SaveClientDetailsAsync(ClientEntity entity)
        {
            if (entity != null)
            {
                if (!HasPermission(SolneTraPermission.CanCreateClient) && entity.Id == 0)
                {
                    throw new InvalidPermissionException(SolneTraPermission.CanCreateClient);
                }

                if (!HasPermission(SolneTraPermission.CanEditClient) && entity.Id > 0)
                {
                    throw new InvalidPermissionException(SolneTraPermission.CanEditClient);
                }
                using (var context = new SolneTraContext(auditDetails))
                {
                    if (entity is BusinessEntity)
                    {
                        var business = entity as BusinessEntity;

                        // Excluding the entity's own Id lets an existing business be saved again
                        // with its current VAT number.
                        var existing = await context.Clients.OfType<BusinessEntity>().FirstOrDefaultAsync(x =>
                            x.VATNumber == business.VATNumber && !x.IsDeleted && x.Id != business.Id);

                        // For example, saving a second sole trader whose number is NoVatNumber
                        // finds the first one, but no exception is thrown because the number
                        // equals NoVatNumber.
                        if (existing != null && business.VATNumber != NoVatNumber)
                        {
                            throw new DataValidationException(
                                new List<DataValidation>
                                {
                                    new DataValidation("VAT Number", "A business entity already exist with the given VAT number")
                                });
                        }
                    }
                    // The Id decides between insert and update, so callers must pass 0 for a new
                    // client.
                    if (entity.Id > 0)
                    {
                        // Marking a detached entity Modified attaches it and writes every mapped
                        // column from the object, so the entity passed in must be fully populated.
                        context.Entry(entity).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        // The shared audit details keep this value for any later save made through
                        // this repository instance.
                        auditDetails.ClientId = -1; // Ignoring setting client Id
                        context.Clients.Add(entity);
                    }
                    // The first save gives a new client its Id, which the contact loops below
                    // need.
                    await context.SaveChangesAsync().ConfigureAwait(false);
                    // save contacts
                    if (entity.PhoneContacts != null && entity.PhoneContacts.Any())
                    {
                        foreach (var phoneContact in entity.PhoneContacts)
                        {
                            // Contacts of a client flagged IsDeleted are not written. Contacts
                            // missing from the list stay in the database; only DeleteContactsAsync
                            // removes them.
                            if (!entity.IsDeleted)
                            {
                                // New contacts of a new client still carry the old ClientId until
                                // they are stamped here with the Id from the first save.
                                if (phoneContact.ClientId != entity.Id)
                                {
                                    phoneContact.ClientId = entity.Id;
                                }
                                // This only stages the change; the SaveChangesAsync call after
                                // both loops commits it.
                                SavePhoneContact(context, phoneContact);
                            }
                        }
                    }
                    if (entity.EmailContacts != null && entity.EmailContacts.Any())
                    {
                        foreach (var emailContact in entity.EmailContacts)
                        {
                            if (!entity.IsDeleted)
                            {
                                if (emailContact.ClientId != entity.Id)
                                {
                                    emailContact.ClientId = entity.Id;
                                }
                                SaveEmailContact(context, emailContact);
                            }
                        }
                    }
                    // If this second save throws, the client row written by the first save
                    // remains.
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }

            return entity;
        }
        /// <summary>
        /// Creates a sole-trader business from the HMRC trading name and links it to an individual.
        /// DoNotActFor keeps the business out of GetAllClientsAsync, and NoVatNumber lets it pass
        /// the VAT uniqueness check.
        /// </summary>
        public async Task<ClientEntity> SaveIndividualBusinessAsync(HmrcBusinessDetails entity, int individualId)
        {
            BusinessEntity client = new BusinessEntity
            {
                ClientName = entity.TradingName,
                BusinessType = BusinessType.SoleTrader,
                DoNotActFor = true,
                VATNumber = NoVatNumber
            };
            // Because Id is 0, this goes through the create path and needs CanCreateClient.
            var savedClient = await SaveClientDetailsAsync(client);

            // The relationship is saved in a separate context. If this save fails, the business
            // saved above remains without a link. individualId is not checked against existing
            // clients.
            using (var context = new SolneTraContext(auditDetails))
            {
                context.Relationship.Add(new RelationshipEntity
                {
                    ClientId = individualId,
                    RelationshipType = RelationshipType.HasTrade,
                    RelatedClientId = savedClient.Id
                    
                });
                await context.SaveChangesAsync().ConfigureAwait(false);
            }

            return savedClient;
        }
        /// <summary>
        /// Removes contacts by attaching the given instances to a fresh context, so each needs a
        /// valid Id. Two separate instances with the same Id in one list make Attach throw.
        /// </summary>
        public async Task DeleteContactsAsync(IEnumerable<PhoneContactEntity> phoneContacts, IEnumerable<EmailContactEntity> emailContacts)
        {
            using (var context = new SolneTraContext(auditDetails))
            {
                // When both sequences are empty, nothing is saved.
                if (phoneContacts.Any() || emailContacts.Any())
                {
                    foreach (var contact in phoneContacts)
                    {
                        context.PhoneContacts.Attach(contact);
                        context.PhoneContacts.Remove(contact);
                    }
                    foreach (var contact in emailContacts)
                    {
                        context.EmailContacts.Attach(contact);
                        context.EmailContacts.Remove(contact);
                    }
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }
        /// <summary>
        /// Ids of 0 or below do nothing. Removing earlier DeletedClients rows first keeps at most
        /// one pending row per client, and the client's recent entries are removed as well.
        /// </summary>
        public async Task DeleteClientSoftAsync(int clientId)
        {
            if (!HasPermission(SolneTraPermission.CanDeleteClient))
            {
                throw new InvalidPermissionException(SolneTraPermission.CanDeleteClient);
            }
            if (clientId > 0)
            {
                using (var context = new SolneTraContext(auditDetails))
                {
                    // clear any existing deleted client records
                    DeleteDletedClient(context, clientId);

                    // remove recent files
                    var existingRecents = context.UserRecents.Where(x => x.ClientId == clientId);
                    if (existingRecents.Any())
                    {
                        context.UserRecents.RemoveRange(existingRecents);
                    }

                    // Soft Delete
                    var client = await context.Clients.FindAsync(clientId);
                    // When the client is not found, nothing is saved, so the removals staged above
                    // are discarded.
                    if (client != null)
                    {
                        client.IsDeleted = true;
                        // Only the IsDeleted column is marked for update, so other columns of the
                        // loaded client are not rewritten.
                        context.Entry(client).Property(x => x.IsDeleted).IsModified = true;
                        // DateDeleted uses local time, and DeletedBy comes from the shared audit
                        // details.
                        context.DeletedClients.Add(new DeletedClientEntity
                        {
                            ClientId = clientId,
                            DateDeleted = DateTime.Now,
                            DeletedBy = auditDetails.UserId
                        });
                        await context.SaveChangesAsync().ConfigureAwait(false);
                    }
                }
            }
        }
        /// <summary>
        /// Clears the flag and removes the DeletedClients rows in a single save. Recent entries
        /// removed by the soft delete are not restored. A missing client or an id of 0 or below
        /// changes nothing.
        /// </summary>
        public async Task UndoDeletedClient(int clientId)
        {
            if (clientId > 0)
            {
                using (var context = new SolneTraContext(auditDetails))
                {
                    var client = await context.Clients.FindAsync(clientId);
                    if (client != null)
                    {
                        client.IsDeleted = false;
                        context.Entry(client).Property(x => x.IsDeleted).IsModified = true;
                        DeleteDletedClient(context, clientId);
                        await context.SaveChangesAsync().ConfigureAwait(false);
                    }
                }
            }
        }
        /// <summary>
        /// Removes the client together with its contacts, submissions, HMRC sync rows, VAT periods
        /// and VAT transactions. All of these are committed by one SaveChangesAsync call at the
        /// end.
        /// </summary>
        public async Task DeleteClientHardAsync(int clientId)
        {
            if (!HasPermission(SolneTraPermission.CanHardDeleteClient))
            {
                throw new InvalidPermissionException(SolneTraPermission.CanHardDeleteClient);
            }
            if (clientId > 0)
            {
                using (var context = new SolneTraContext(auditDetails))
                {
                    var client = await context.Clients.FindAsync(clientId);
                    if (client != null)
                    {
                        // Each Any call runs its own query before RemoveRange loads and stages the
                        // matching rows.
                        var phoneContacts = context.PhoneContacts.Where(x => x.ClientId == clientId);
                        if (phoneContacts.Any())
                        {
                            context.PhoneContacts.RemoveRange(phoneContacts);
                        }
                        var emailContacts = context.EmailContacts.Where(x => x.ClientId == clientId);
                        if (emailContacts.Any())
                        {
                            context.EmailContacts.RemoveRange(emailContacts);
                        }
                        var submissions = context.Submissions.Where(x => x.ClientId == clientId);
                        if (submissions.Any())
                        {
                            context.Submissions.RemoveRange(submissions);
                        }
                        var clientHmrcSyncs = context.ClientHmrcSyncs.Where(x => x.ClientId == clientId);
                        if (clientHmrcSyncs.Any())
                        {
                            context.ClientHmrcSyncs.RemoveRange(clientHmrcSyncs);
                        }
                        var vatUpdatePeriods = context.VatUpdatePeriods.Where(x => x.ClientId == clientId);
                        if (vatUpdatePeriods.Any())
                        {
                            context.VatUpdatePeriods.RemoveRange(vatUpdatePeriods);
                        }
                        var vatTransactions = context.VatTransactions.Where(x => x.ClientId == clientId);
                        if (vatTransactions.Any())
                        {
                            context.VatTransactions.RemoveRange(vatTransactions);
                        }
                        context.Clients.Remove(client);

                        // FindAsync searches by primary key with the client id. When a row is
                        // found, it is kept and timestamped rather than removed, and
                        // GetDeletedClientsAsync then excludes it.
                        var deletedClient = await context.DeletedClients.FindAsync(clientId);
                        if (deletedClient != null)
                        {
                            deletedClient.DateHardDeleted = DateTime.Now;
                            deletedClient.HardDeletedBy = auditDetails.UserId;
                            context.Entry(deletedClient).Property(x => x.DateHardDeleted).IsModified = true;
                            context.Entry(deletedClient).Property(x => x.HardDeletedBy).IsModified = true;
                        }
                        await context.SaveChangesAsync().ConfigureAwait(false);
                    }
                }
            }
        }
        /// <summary>
        /// Lists soft-deleted clients that have not been hard-deleted. The inner join also drops
        /// DeletedClients rows whose client row no longer exists.
        /// </summary>
        public async Task<IEnumerable<DeletedClientModel>> GetDeletedClientsAsync()
        {
            using (var context = new SolneTraContext())
            {
                var clients = await (from x in context.DeletedClients.Where(x => x.DateHardDeleted == null)
                    join c in context.Clients on x.ClientId equals c.Id
                    select new DeletedClientModel
                    {
                        // In the database projection, an as cast to the wrong subtype yields null.
                        // A business therefore has null Title and names, and an individual has
                        // null ClientName and VatNumber.
                        ClientId = x.ClientId,
                        ClientName = (c as BusinessEntity).ClientName,
                        DateDeleted = x.DateDeleted,
                        VatNumber = (c as BusinessEntity).VATNumber,
                        Title = (c as IndividualEntity).Title,
                        FirstName = (c as IndividualEntity).FirstName,
                        LastName = (c as IndividualEntity).LastName
                    }).ToListAsync().ConfigureAwait(false);
                return clients;
            }
        }
        /// <summary>
        /// Hashes the candidate with the same PasswordHash(password, clientId) call that
        /// UpdateClientPasswordAsync uses to store it, then compares the bytes. A missing client
        /// returns false.
        /// </summary>
        public async Task<bool> DoesClientPasswordMatchAsync(int clientId, SecureString password)
        {
            using (var context = new SolneTraContext())
            {
                var client = await context.Clients.FindAsync(clientId);
                if (client != null)
                {
                    byte[] hash = SolneTraFunctions.PasswordHash(password, clientId);

                    return SolneTraFunctions.CompareByteArrays(hash, client.Password);
                }
            }

            return false;
        }
        /// <summary>
        /// A client is protected when its Password column is not null. UpdateClientPasswordAsync
        /// writes null for an empty password, which removes protection.
        /// </summary>
        public async Task<bool> IsClientPasswordProtectedAsync(int clientId)
        {
            using (var context = new SolneTraContext())
            {
                var client = await context.Clients.FindAsync(clientId);
                if (client != null)
                {
                    return client.Password != null;
                }
            }

            return false;
        }
        /// <summary>
        /// An empty SecureString clears the password, and any other value stores its hash. Only the
        /// Password column is updated. The return value is null both when the password was cleared
        /// and when the client does not exist.
        /// </summary>
        public async Task<byte[]> UpdateClientPasswordAsync(int clientId, SecureString password)
        {
            using (var context = new SolneTraContext(auditDetails))
            {
                var client = await context.Clients.FindAsync(clientId).ConfigureAwait(false);
                if (client != null)
                {
                    if (password.Length == 0)
                    {
                        client.Password = null;
                    }
                    else
                    {
                        client.Password = SolneTraFunctions.PasswordHash(password, clientId);
                    }
                    context.Entry(client).Property(x => x.Password).IsModified = true;
                    await context.SaveChangesAsync().ConfigureAwait(false);
                    return client.Password;
                }
            }
            return null;
        }
        /// <summary>
        /// Writes only the AuthToken column. A null token is stored as null, and a missing client
        /// changes nothing.
        /// </summary>
        public async Task SetClientAuthTokenAsync(int clientId, string authToken)
        {
            using (var context = new SolneTraContext(auditDetails))
            {
                var client = await context.Clients.FindAsync(clientId).ConfigureAwait(false);
                if (client != null)
                {
                    client.AuthToken = authToken;
                    context.Entry(client).Property(x => x.AuthToken).IsModified = true;
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }
        /// <summary>
        /// Stages an insert for Id 0. For a positive Id, it loads the stored row and copies
        /// IsPrimary, PhoneNumber and Type only when one of them differs; other fields are not
        /// copied. A positive Id with no stored row is skipped, not inserted. Example: contact 7
        /// with a new number is loaded, updated, marked Modified and committed by the caller's next
        /// save.
        /// </summary>
        private void SavePhoneContact(SolneTraContext context, PhoneContactEntity contact)
        {
            if (context != null && contact != null)
            {
                if (contact.Id > 0)
                {
                    var existing = context.PhoneContacts.FirstOrDefault(x => x.Id == contact.Id);
                    if (existing != null)
                    {
                        if (contact.IsPrimary != existing.IsPrimary ||
                            contact.PhoneNumber != existing.PhoneNumber ||
                            contact.Type != existing.Type)
                        {
                            existing.IsPrimary = contact.IsPrimary;
                            existing.PhoneNumber = contact.PhoneNumber;
                            existing.Type = contact.Type;
                            context.Entry(existing).State = EntityState.Modified;
                        }
                    }
                }
                else
                {
                    context.PhoneContacts.Add(contact);
                }
            }
        }
        /// <summary>
        /// Same rules as SavePhoneContact, using EmailAddress in place of PhoneNumber. Nothing is
        /// saved here; the caller's SaveChangesAsync commits the change.
        /// </summary>
        private void SaveEmailContact(SolneTraContext context, EmailContactEntity contact)
        {
            if (context != null && contact != null)
            {
                if (contact.Id > 0)
                {
                    var existing = context.EmailContacts.FirstOrDefault(x => x.Id == contact.Id);
                    if (existing != null)
                    {
                        if (contact.IsPrimary != existing.IsPrimary ||
                            contact.EmailAddress != existing.EmailAddress ||
                            contact.Type != existing.Type)
                        {
                            existing.IsPrimary = contact.IsPrimary;
                            existing.EmailAddress = contact.EmailAddress;
                            existing.Type = contact.Type;
                            context.Entry(existing).State = EntityState.Modified;
                        }
                    }
                }
                else
                {
                    context.EmailContacts.Add(contact);
                }
            }
        }
        /// <summary>
        /// Stages removal of every DeletedClients row for the id without saving. Soft delete calls
        /// it to replace any earlier row, and undo calls it to drop the row.
        /// </summary>
        private void DeleteDletedClient(SolneTraContext context, int clientId)
        {
            if (context != null)
            {
                // clear any existing deleted client records
                var existingDeleted = context.DeletedClients.Where(x => x.ClientId == clientId);
                if (existingDeleted.Any())
                {
                    context.DeletedClients.RemoveRange(existingDeleted);
                }
            }
        }
    }
}
