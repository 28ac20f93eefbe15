/*
 * An Entity Framework context over a local SQLite file, whose tables come from a fixed SQL script
 * because EF initialisers are switched off. Each instance opens its own connection, and first
 * creates the file and the schema if the file is missing. ClearDatabase reruns the same script on
 * an existing file, and both paths hold one static lock. When the context is built with
 * AuditDetails, both save methods collect the changes before the entity save. They then write the
 * audit logs and their items in two further saves, so the logs can carry the Ids that the first
 * save assigned.
 */
namespace SolneTra.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Validation;
    using System.Data.SQLite;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Domain;
    using Domain.Attributes;
    using Domain.Helpers;
    using Domain.Interfaces;
    using Domain.Models;

    /// <summary>
    /// The program's database, the SQLite file at SolneTraFunctions.GetDatabasePath(false). Its tables
    /// are created the first time the file is opened. A context built with AuditDetails writes, on
    /// save, an AuditTrailLog with its items for each added, changed or deleted [AuditableTable] entity.
    /// </summary>
    internal class SolneTraContext : DbContext
    {
        /// <summary>
        /// Shared by CreateConnection and ClearDatabase so the file-exists check and the schema
        /// script never interleave between threads in this process.
        /// </summary>
        private static readonly object SchemaLock = new object();

        // One statement per mapped table; column names and types follow the entities' EF mapping.
        private const string Schema = @"
CREATE TABLE IF NOT EXISTS [User] (Id INTEGER PRIMARY KEY, GlobalId uniqueidentifier, DisplayName nvarchar, Email nvarchar, Password blob, AccountStatus int, VerificationCode nvarchar, RoleId int, ProfileImage blob, PreviousImage1 blob, PreviousImage2 blob, ColourTheme nvarchar);
CREATE TABLE IF NOT EXISTS [Role] (Id INTEGER PRIMARY KEY, Name nvarchar(35), Description nvarchar(150));
CREATE TABLE IF NOT EXISTS [RolePermission] (RoleId int, PermissionId int, PRIMARY KEY (RoleId, PermissionId));
CREATE TABLE IF NOT EXISTS [Setting] (SettingKey nvarchar, SettingValue nvarchar, UserId int, PRIMARY KEY (SettingKey, UserId));
CREATE TABLE IF NOT EXISTS [Client] (Id INTEGER PRIMARY KEY, Reference nvarchar(30), UTR nvarchar(10), Line1 nvarchar(30), Line2 nvarchar(30), Line3 nvarchar(30), Line4 nvarchar(30), Postcode nvarchar(10), IsDeleted bit, Archived bit, DoNotActFor bit, Owner int, Notes nvarchar, Password blob, OverrideHMRCCredentials bit, AuthToken nvarchar, ClientName nvarchar(56), BusinessType int, CompanyNumber nvarchar(8), VATNumber nvarchar(10), Title nvarchar(10), FirstName nvarchar(28), LastName nvarchar(28), NINO nvarchar(10), Gender int, DateOfBirth datetime, Discriminator nvarchar(128) NOT NULL);
CREATE TABLE IF NOT EXISTS [PhoneContact] (Id INTEGER PRIMARY KEY, ClientId int, Type int, PhoneNumber nvarchar(50), IsPrimary bit);
CREATE TABLE IF NOT EXISTS [EmailContact] (Id INTEGER PRIMARY KEY, ClientId int, Type int, EmailAddress nvarchar, IsPrimary bit);
CREATE TABLE IF NOT EXISTS [DeletedClient] (ClientId int PRIMARY KEY, DateDeleted datetime, DeletedBy int, DateHardDeleted datetime, HardDeletedBy int);
CREATE TABLE IF NOT EXISTS [Relationship] (Id INTEGER PRIMARY KEY, ClientId int, RelationshipType int, RelatedClientId int);
CREATE TABLE IF NOT EXISTS [UserRecent] (UserId int, RelatedEntityId int, SubmissionType int, ClientId int, Description nvarchar, ModuleType int, LastAccessed datetime, PRIMARY KEY (UserId, RelatedEntityId, SubmissionType));
CREATE TABLE IF NOT EXISTS [Submission] (Id INTEGER PRIMARY KEY, ClientId int, SubmissionType int, RelatedEntityId int, Description nvarchar, Request nvarchar, Response nvarchar, CorrelationId nvarchar, Status int, DateCreated datetime, DateStatusUpdated datetime);
CREATE TABLE IF NOT EXISTS [ClientHmrcSync] (ClientId int, ModuleType int, SyncType int, LastHmrcSync datetime, PRIMARY KEY (ClientId, ModuleType, SyncType));
CREATE TABLE IF NOT EXISTS [VatUpdatePeriod] (Id INTEGER PRIMARY KEY, ClientId int, HmrcPeriodId nvarchar, PeriodStart datetime, PeriodEnd datetime, DueDate datetime, ReceivedDate datetime, HmrcStatus nvarchar, Liability decimal, Status int, LastHmrcSync datetime, DataEntryMode int);
CREATE TABLE IF NOT EXISTS [VatTransaction] (Id INTEGER PRIMARY KEY, ClientId int, TransactionType int, TransactionDate datetime, Description nvarchar, GrossAmount decimal, NetAmount decimal, VatPaid decimal, VatRate decimal, OverrideCalculation bit, UpdatePeriodId int, IsECTransaction bit);
CREATE TABLE IF NOT EXISTS [VatSummary] (Id INTEGER PRIMARY KEY, VatPeriodId int, VatDueSales decimal, VatDueAcquisitions decimal, TotalVatDue decimal, VatReclaimedCurrPeriod decimal, NetVatDue decimal, TotalValueSalesExVAT decimal, TotalValuePurchasesExVAT decimal, TotalValueGoodsSuppliedExVAT decimal, TotalAcquisitionsExVAT decimal);
CREATE TABLE IF NOT EXISTS [BulkImportHistory] (Id INTEGER PRIMARY KEY, UserId int, ImportType int, ImportDate datetime, TotalRows int, TotalRowsIgnored int, TotalAccepted int, TotalRejected int, ImportStatus int);
CREATE TABLE IF NOT EXISTS [ImportItemDetail] (Id INTEGER PRIMARY KEY, BulkImportHistoryId int, ClientId int, PeriodId int, PeriodStatus int);
CREATE TABLE IF NOT EXISTS [Liability] (Id INTEGER PRIMARY KEY, ClientId int, [From] datetime, [To] datetime, LiabilityType int, OriginalAmount decimal, OutstandingAmount decimal, Due datetime);
CREATE TABLE IF NOT EXISTS [Payment] (Id INTEGER PRIMARY KEY, ClientId int, PaymentType int, Amount decimal, Received datetime);
CREATE TABLE IF NOT EXISTS [TaxReturnPeriod] (Id INTEGER PRIMARY KEY, ClientId int, ModuleType int, PeriodStart datetime, PeriodEnd datetime, Liability decimal, Status int);
CREATE TABLE IF NOT EXISTS [SupplementData] (Id INTEGER PRIMARY KEY, PeriodId int, SupplementType int, RawData nvarchar);
CREATE TABLE IF NOT EXISTS [IncomeAndExpense] (Id INTEGER PRIMARY KEY, SourceType int, SourceId int, TransactionType int, IncomeExpenseType int, Description nvarchar, Date datetime, Amount decimal, Deduction decimal);
CREATE TABLE IF NOT EXISTS [Licence] (Id INTEGER PRIMARY KEY, VisibleId nvarchar, Description nvarchar, NumberOfSubmissions int, NumberOfUsers int, LicenceType int, Expires datetime, IsActive bit);
CREATE TABLE IF NOT EXISTS [LicenceSubmission] (Id INTEGER PRIMARY KEY, LicenceId int, ClientId int, DateOfFirstSubmission datetime);
CREATE TABLE IF NOT EXISTS [LicenceUser] (Id INTEGER PRIMARY KEY, LicenceId int, UserId int);
CREATE TABLE IF NOT EXISTS [InvoiceDetail] (Id INTEGER PRIMARY KEY, Description nvarchar, SubDescription nvarchar, LicenceKey nvarchar, InvoiceNumber int, ItemAmount decimal, NetAmount decimal, VATAmount decimal, GrossAmount decimal, DiscountAmount decimal, DiscountRate decimal, VATRate decimal, DateOfIssue datetime);
CREATE TABLE IF NOT EXISTS [Notification] (Id INTEGER PRIMARY KEY, Message nvarchar, CanBeDismissed bit, IsDismissed bit, Severity int, Type int, SubType int);
CREATE TABLE IF NOT EXISTS [SystemUser] (Id int PRIMARY KEY, Email nvarchar, LoggedIn datetime);
CREATE TABLE IF NOT EXISTS [UserSession] (Id INTEGER PRIMARY KEY, UserId int, Email nvarchar, MachineName nvarchar, IPAddress nvarchar, SessionStart datetime, SessionEnd datetime);
CREATE TABLE IF NOT EXISTS [MachineToUserMap] (MachineName nvarchar PRIMARY KEY, UserId int);
CREATE TABLE IF NOT EXISTS [KnownDevcice] (DeviceName nvarchar PRIMARY KEY, DateRegistered datetime, SecurityCode nvarchar, EmailSentTo nvarchar, DeviceId nvarchar);
CREATE TABLE IF NOT EXISTS [DatabaseConfig] (RowId INTEGER PRIMARY KEY, DatabaseId nvarchar);
CREATE TABLE IF NOT EXISTS [AuditTrailLog] (Id INTEGER PRIMARY KEY, ClientId int, SessionId int, EntityId int, EntityName nvarchar, DBAction int, DateCreated datetime);
CREATE TABLE IF NOT EXISTS [AuditTrailLogItem] (Id INTEGER PRIMARY KEY, AuditTrailLogId int, PropertyName nvarchar, OriginalValue nvarchar, NewValue nvarchar);";

        /// <summary>
        /// Null for contexts made with the parameterless constructor. CollectAuditTrails then
        /// returns an empty list and WriteAuditTrails returns at once, so nothing is audited.
        /// Otherwise WriteAuditTrails copies its ClientId and SessionId into every log.
        /// </summary>
        private readonly AuditDetails auditDetails;

        static SolneTraContext()
        {
            // The schema is made by CreateSchema; EF's own initialisers cannot create SQLite tables.
            Database.SetInitializer<SolneTraContext>(null);
        }

        /// <summary>
        /// The true flag hands ownership of the new SQLiteConnection to the context, so disposing
        /// the context disposes the connection. Each instance gets its own connection.
        /// </summary>
        public SolneTraContext() : base(CreateConnection(), true)
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor so the connection and schema setup are
        /// identical. The only difference is that auditing is switched on.
        /// </summary>
        public SolneTraContext(AuditDetails auditDetails) : this()
        {
            this.auditDetails = auditDetails;
        }

        /// <summary>
        /// Every set here needs a matching CREATE TABLE statement in Schema. No initialiser builds
        /// tables, so a set without one fails at its first query.
        /// </summary>
        public DbSet<UserEntity> Users { get; set; }
        public DbSet<RoleEntity> Roles { get; set; }
        public DbSet<RolePermissionEntity> RolePermissions { get; set; }
        public DbSet<SettingEntity> Settings { get; set; }
        public DbSet<ClientEntity> Clients { get; set; }
        public DbSet<PhoneContactEntity> PhoneContacts { get; set; }
        public DbSet<EmailContactEntity> EmailContacts { get; set; }
        public DbSet<DeletedClientEntity> DeletedClients { get; set; }
        public DbSet<RelationshipEntity> Relationship { get; set; }
        public DbSet<UserRecentEntity> UserRecents { get; set; }
        public DbSet<SubmissionEntity> Submissions { get; set; }
        public DbSet<ClientHmrcSyncEntity> ClientHmrcSyncs { get; set; }
        public DbSet<VatUpdatePeriodEntity> VatUpdatePeriods { get; set; }
        public DbSet<VatTransactionEntity> VatTransactions { get; set; }
        public DbSet<VatSummaryEntity> VatSummaries { get; set; }
        public DbSet<BulkImportHistoryEntity> BulkImportHistory { get; set; }
        public DbSet<ImportItemDetailEntity> ImportItemDetails { get; set; }
        public DbSet<LiabilityEntity> Liabilities { get; set; }
        public DbSet<PaymentEntity> Payments { get; set; }
        public DbSet<TaxReturnPeriodEntity> TaxReturnPeriods { get; set; }
        public DbSet<SupplementDataEntity> SupplementData { get; set; }
        public DbSet<IncomeAndExpenseEntity> IncomeAndExpenses { get; set; }
        public DbSet<LicenceEntity> Licences { get; set; }
        public DbSet<LicenceSubmissionEntity> LicenceSubmissions { get; set; }
        public DbSet<LicenceUserEntity> LicenceUsers { get; set; }
        public DbSet<InvoiceDetailsEntity> InvoiceDetails { get; set; }
        public DbSet<NotificationEntity> Notifications { get; set; }
        public DbSet<SystemUserEntity> SystemUsers { get; set; }
        public DbSet<UserSessionEntity> UserSessions { get; set; }
        public DbSet<MachineToUserMapEntity> MachineToUserMap { get; set; }
        public DbSet<KnownDevciceEntity> KnownDevcices { get; set; }
        public DbSet<DatabaseConfigEntity> DatabaseConfig { get; set; }
        /// <summary>
        /// Audit rows are saved through base.SaveChanges in WriteAuditTrails, so they never pass
        /// through CollectAuditTrails themselves.
        /// </summary>
        public DbSet<AuditTrailLog> AuditTrailLogs { get; set; }
        public DbSet<AuditTrailLogItem> AuditTrailLogItems { get; set; }

        /// <summary>
        /// The audit logs with the display name of the user whose session made each change.
        /// </summary>
        public IQueryable<UserAuditTrailLog> UserAuditTrails =>
            from a in AuditTrailLogs
            join s in UserSessions on a.SessionId equals s.Id into sessions
            from s in sessions.DefaultIfEmpty()
            join u in Users on s.UserId equals u.Id into users
            from u in users.DefaultIfEmpty()
            select new UserAuditTrailLog { Id = a.Id, ClientId = a.ClientId, SessionId = a.SessionId, EntityId = a.EntityId, EntityName = a.EntityName, DBAction = a.DBAction, DateCreated = a.DateCreated, UserName = u.DisplayName };

        /// <summary>
        /// Called by BuildEF at every start: adds any table an older database file lacks (no table
        /// is emptied or dropped, so the user's data stays) and releases pooled connections.
        /// </summary>
        public static void ClearDatabase()
        {
            // Same lock as CreateConnection, so a context being built on another thread cannot
            // open the file while the script runs.
            lock (SchemaLock)
            {
                // Every statement is CREATE TABLE IF NOT EXISTS and the config insert is INSERT OR
                // IGNORE, so existing tables, rows and DatabaseId stay untouched. Only wholly
                // missing tables are added, and an existing table does not gain new columns this
                // way. Example: a file lacking [Notification] gets that table, while [User] keeps
                // its rows.
                CreateSchema(SolneTraFunctions.GetDatabasePath(false));
            }

            // Closes the connections that System.Data.SQLite keeps pooled, so later contexts open
            // fresh connections on the file.
            SQLiteConnection.ClearAllPools();
        }

        /// <summary>
        /// Runs EF's entity validation on one entry without saving, with an empty items dictionary.
        /// The result is what SaveChanges' validation would report for that entry.
        /// </summary>
        public DbEntityValidationResult Validate(DbEntityEntry entry)
        {
            return ValidateEntity(entry, new Dictionary<object, object>());
        }

        public override int SaveChanges()
        {
            // This must run before the base save, because the save sets entries to Unchanged and
            // detaches deleted ones, which loses their states and modified flags.
            var trails = CollectAuditTrails();
            // The entities are saved first so that added entities have their database-generated Id
            // when WriteAuditTrails reads it. If this save throws, no audit rows are written.
            var result = base.SaveChanges();
            // The returned count covers only the caller's entities, because audit rows are saved
            // by separate calls inside WriteAuditTrails.
            WriteAuditTrails(trails);
            return result;
        }

        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken)
        {
            var trails = CollectAuditTrails();
            // Same order as SaveChanges. After the await, which may resume on a thread-pool
            // thread, the audit rows are written synchronously, and the token applies only to this
            // save.
            var result = await base.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            WriteAuditTrails(trails);
            return result;
        }

        /// <summary>
        /// Called once per context construction. The schema is created here only when the file does
        /// not exist yet, and the connection is returned unopened for EF to open when needed.
        /// </summary>
        private static SQLiteConnection CreateConnection()
        {
            var path = SolneTraFunctions.GetDatabasePath(false);
            lock (SchemaLock)
            {
                // The check runs inside the lock, so when two threads race on a new file, only the
                // first runs the script and the second finds the file present.
                if (!File.Exists(path))
                {
                    CreateSchema(path);
                }
            }

            return new SQLiteConnection(ConnectionString(path));
        }

        /// <summary>
        /// The builder sets only DataSource and escapes the path as needed, so every other
        /// connection option keeps its System.Data.SQLite default.
        /// </summary>
        private static string ConnectionString(string path)
        {
            return new SQLiteConnectionStringBuilder { DataSource = path }.ConnectionString;
        }

        /// <summary>
        /// Creates the missing tables and the configuration row 1 with a new DatabaseId.
        /// </summary>
        private static void CreateSchema(string path)
        {
            // A separate short-lived connection, disposed before EF uses the file, so the schema
            // is complete before any context queries it. Opening it creates the file when it is
            // missing.
            using (var connection = new SQLiteConnection(ConnectionString(path)))
            {
                connection.Open();
                using (var command = new SQLiteCommand(Schema, connection))
                {
                    // One ExecuteNonQuery runs every statement of the script in turn.
                    command.ExecuteNonQuery();
                }

                // RowId 1 is the primary key, so on a rerun the existing row is kept and the fresh
                // GUID is discarded. DatabaseId is therefore fixed when the file is first created.
                using (var command = new SQLiteCommand("INSERT OR IGNORE INTO [DatabaseConfig] (RowId, DatabaseId) VALUES (1, @databaseId)", connection))
                {
                    command.Parameters.AddWithValue("@databaseId", Guid.NewGuid().ToString());
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Before saving: the changed properties of each [AuditableTable] entity, old values read
        /// from the database. Nothing without AuditDetails.
        /// </summary>
        private List<KeyValuePair<object, AuditTrail>> CollectAuditTrails()
        {
            var trails = new List<KeyValuePair<object, AuditTrail>>();
            // Auditing is off, and the empty list makes WriteAuditTrails return before it reads
            // auditDetails.
            if (auditDetails == null)
            {
                return trails;
            }

            // Entries() detects changes first, so a property edited on a tracked entity shows up
            // as Modified. Unchanged and detached entries are skipped, and ToList fixes the set
            // before the database reads below.
            foreach (var entry in ChangeTracker.Entries().Where(x => x.State == EntityState.Added || x.State == EntityState.Modified || x.State == EntityState.Deleted).ToList())
            {
                // Maps EF proxy types to the entity class, so the attribute check and EntityName
                // use the real class name, for example ClientEntity.
                var type = ObjectContext.GetObjectType(entry.Entity.GetType());
                // For modified and deleted entries this reads the stored row, so OriginalValue is
                // what the database held. It is null when the row is gone, and added entries have
                // no row to read.
                var original = entry.State == EntityState.Added ? null : entry.GetDatabaseValues();
                // Skips types without [AuditableTable], and modified or deleted entries whose row
                // no longer exists, since there is nothing to compare with.
                if (!type.IsDefined(typeof(AuditableTableAttribute), true) || (original == null && entry.State != EntityState.Added))
                {
                    continue;
                }

                var current = entry.State == EntityState.Deleted ? null : entry.CurrentValues;
                // Added maps to Created and Deleted to Deleted; the only remaining state,
                // Modified, maps to Updated.
                var trail = new AuditTrail { EntityName = type.Name, Action = entry.State == EntityState.Added ? DBAction.Created : entry.State == EntityState.Deleted ? DBAction.Deleted : DBAction.Updated };
                // Added and deleted entries consider all properties, while modified entries
                // consider only those flagged IsModified. An entity attached wholesale as Modified
                // flags every property, and the comparison below filters out the unchanged ones.
                foreach (var name in (current ?? original).PropertyNames.Where(x => entry.State != EntityState.Modified || entry.Property(x).IsModified))
                {
                    // Arrays are compared element by element, so a blob such as Password that is
                    // set to identical bytes is not logged. Two nulls count as equal, so an added
                    // client with Notes null gets no Notes item. Example: Line1 going from "1 High
                    // St" to "2 High St" gives one item.
                    if (!StructuralComparisons.StructuralEqualityComparer.Equals(original?[name], current?[name]))
                    {
                        trail.Changes.Add(new AuditTrailItem { Name = name, OriginalValue = original?[name], NewValue = current?[name] });
                    }
                }

                // The entity is kept as the key so that its Id can be read after the save. A trail
                // is added even with no changes, which yields a log without items.
                trails.Add(new KeyValuePair<object, AuditTrail>(entry.Entity, trail));
            }

            return trails;
        }

        /// <summary>
        /// After saving (when added entities have their Id): one AuditTrailLog per entity, then its items.
        /// </summary>
        private void WriteAuditTrails(List<KeyValuePair<object, AuditTrail>> trails)
        {
            // Also covers a context without AuditDetails, whose list is always empty.
            if (trails.Count == 0)
            {
                return;
            }

            // Read after the save, so added entities carry their new Id. Every auditable entity
            // must implement ISolneTraEntity, or this cast throws. DateCreated is local time.
            var logs = trails.Select(x => new AuditTrailLog { ClientId = auditDetails.ClientId, SessionId = auditDetails.SessionId, EntityId = ((ISolneTraEntity)x.Key).Id, EntityName = x.Value.EntityName, DBAction = x.Value.Action, DateCreated = DateTime.Now }).ToList();
            AuditTrailLogs.AddRange(logs);
            // The logs are saved first, through the base method so they are not audited
            // themselves, which gives each log the Id its items reference.
            base.SaveChanges();

            // The logs were built by Select over trails, so logs[i] belongs to trails[i].
            for (var i = 0; i < logs.Count; i++)
            {
                // AddRange enumerates the Select straight away, so the lambda uses the current i
                // and the Id just assigned to logs[i].
                AuditTrailLogItems.AddRange(trails[i].Value.Changes.Select(x => new AuditTrailLogItem { AuditTrailLogId = logs[i].Id, PropertyName = x.Name, OriginalValue = Format(x.OriginalValue), NewValue = Format(x.NewValue) }));
            }

            // A second save writes the items.
            base.SaveChanges();
        }

        /// <summary>
        /// Null stays null, and any byte array becomes the fixed text "(binary data)". Other values
        /// use the invariant culture: 1250.5m gives "1250.5", true gives "True", and 31 March 2024
        /// gives "03/31/2024 00:00:00".
        /// </summary>
        private static string Format(object value)
        {
            return value == null ? null : value is byte[] ? "(binary data)" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
