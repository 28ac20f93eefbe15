/*
 * Stores and reads submission records through Entity Framework, opening a new SolneTraContext in
 * each method and disposing it before returning, so no context or tracked entity is shared between
 * calls. Writes and most reads build the context with the audit details held by the base class,
 * while a few reads use the parameterless context. Status None marks a pending submission, and
 * UpdateSubmissionStatusAsync moves it to Accepted or Rejected, which shifts it from the pending
 * query to the completed query. Lookups that find no row return null, an empty string or zero
 * rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;

namespace SolneTra.Data
{
    internal class SubmissionDataRepository : RepositoryBase, ISubmissionDataRepository
    {
        /// <summary>
        /// Records the start of most operations together with their key arguments.
        /// </summary>
        private readonly ILogger logger;

        public SubmissionDataRepository(AuditDetails auditDetails, ILogger logger)
            : base(auditDetails)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Null is rejected synchronously, before any task exists, so the caller gets the
        /// ArgumentNullException at the call itself rather than when awaiting; the async work lives
        /// in InsertSubmissionInternalAsync.
        /// </summary>
        public Task<SubmissionEntity> InsertSubmissionAsync(SubmissionEntity submission)
        {
            if (submission == null)
            {
                throw new ArgumentNullException(nameof(submission));
            }

            return this.InsertSubmissionInternalAsync(submission);
        }

        private async Task<SubmissionEntity> InsertSubmissionInternalAsync(SubmissionEntity submission)
        {
            this.logger.ProcedureInitiated();

            using (var context = new SolneTraContext(this.auditDetails))
            {
                context.Submissions.Add(submission);
                // The same instance that was passed in is returned, so any values the store
                // generates on insert, such as a key, are read from it after this save.
                await context.SaveChangesAsync().ConfigureAwait(false);
                return submission;
            }
        }

        public async Task<SubmissionEntity> GetSubmissionAsync(int submissionId)
        {
            this.logger.ProcedureInitiated("SubmissionId = {0}", submissionId);

            using (var context = new SolneTraContext())
            {
                // FindAsync yields null when no row has this key, and the returned entity is no
                // longer tracked once the context is disposed.
                return await context.Submissions.FindAsync(submissionId).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Uses the same synchronous null check and internal async split as InsertSubmissionAsync.
        /// </summary>
        public Task DeleteSubmissionAsync(SubmissionEntity submission)
        {
            if (submission == null)
            {
                throw new ArgumentNullException(nameof(submission));
            }

            return this.DeleteSubmissionInternalAsync(submission);
        }

        private async Task DeleteSubmissionInternalAsync(SubmissionEntity submission)
        {
            this.logger.ProcedureInitiated();

            using (var context = new SolneTraContext(this.auditDetails))
            {
                // The entity usually comes from a context that is already disposed, and Entity
                // Framework will not remove an entity the context does not track, so it is
                // attached first.
                context.Submissions.Attach(submission);
                context.Submissions.Remove(submission);
                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<SubmissionEntity>> GetAllPendingSubmissionsAsync(int clientId)
        {
            this.logger.ProcedureInitiated("ClientId = {0}", clientId);

            using (var context = new SolneTraContext(this.auditDetails))
            {
                // ToListAsync runs the query before the context is disposed; a deferred query
                // would fail on first enumeration.
                return await context.Submissions
                    .Where(x => x.ClientId == clientId && x.Status == SubmissionStatus.None)
                    .ToListAsync()
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns every submission of every client and status, with no ordering and no logging.
        /// </summary>
        public async Task<IEnumerable<SubmissionEntity>> GetAllSubmissionsAsync()
        {
            using (var context = new SolneTraContext())
            {
                return await context.Submissions
                    .ToListAsync()
                    .ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<SubmissionEntity>> GetAllCompletedSubmissionsAsync(int clientId)
        {
            this.logger.ProcedureInitiated("ClientId = {0}", clientId);

            using (var context = new SolneTraContext(this.auditDetails))
            {
                // Completed means any status other than None (pending), so both Accepted and
                // Rejected submissions are returned, newest status change first.
                return await context.Submissions
                    .Where(x => x.ClientId == clientId && x.Status != SubmissionStatus.None)
                    .OrderByDescending(y => y.DateStatusUpdated)
                    .ToListAsync()
                    .ConfigureAwait(false);
            }
        }

        public async Task<string> GetSubmissionContentAsync(int submissionId)
        {
            this.logger.ProcedureInitiated("SubmissionId = {0}", submissionId);

            using (var context = new SolneTraContext(this.auditDetails))
            {
                var submission = await context.Submissions.FindAsync(submissionId).ConfigureAwait(false);
                if (submission != null)
                {
                    return submission.Request;
                }
            }

            // A missing submission yields string.Empty rather than null, so callers get the same
            // value as for a submission whose Request is empty.
            return string.Empty;
        }

        public async Task UpdateSubmissionStatusAsync(int submissionId, string response, string correlationId, bool accepted)
        {
            this.logger.ProcedureInitiated("SubmissionId = {0}, CorrelationId = {1}, accepted = {2} ", submissionId, correlationId, accepted);

            using (var context = new SolneTraContext(this.auditDetails))
            {
                var submission = await context.Submissions.FindAsync(submissionId).ConfigureAwait(false);
                // An unknown id makes the method do nothing and raises no error.
                if (submission != null)
                {
                    submission.Response = response;
                    submission.CorrelationId = correlationId;
                    // Local time is stored, and this value orders the completed list.
                    submission.DateStatusUpdated = DateTime.Now;
                    // Any outcome that is not accepted is stored as Rejected, which moves the
                    // submission out of the pending list.
                    submission.Status = accepted ? SubmissionStatus.Accepted : SubmissionStatus.Rejected;

                    // Each of the four changed properties is flagged as modified so that
                    // SaveChangesAsync writes all of them in the update.
                    context
                        .Entry(submission)
                        .Property(x => x.Response)
                        .IsModified = true;

                    context
                        .Entry(submission)
                        .Property(x => x.CorrelationId)
                        .IsModified = true;

                    context
                        .Entry(submission)
                        .Property(x => x.DateStatusUpdated)
                        .IsModified = true;

                    context
                        .Entry(submission)
                        .Property(x => x.Status)
                        .IsModified = true;

                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// For example, with accepted false and two pending rows created at different times, the id
        /// of the later one is returned.
        /// </summary>
        public async Task<int> GetSubmissionIdAsync(int relatedEntityId, SubmissionType submissionType, bool accepted)
        {
            using (var context = new SolneTraContext())
            {
                // With accepted true this looks for Accepted; with false it looks for None (pending),
                // not Rejected. Among matches the newest DateCreated wins.
                var submission = await context.Submissions
                    .Where(x => x.RelatedEntityId == relatedEntityId && x.SubmissionType == submissionType && x.Status == (accepted ? SubmissionStatus.Accepted : SubmissionStatus.None))
                    .OrderByDescending(x => x.DateCreated)
                    .FirstOrDefaultAsync().ConfigureAwait(false);

                if (submission != null)
                {
                    return submission.Id;
                }
            }

            // Zero is the not-found result, so a caller cannot use it as a real submission id.
            return 0;
        }
    }
}
