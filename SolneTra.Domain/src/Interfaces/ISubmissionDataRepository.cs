/*
 * Storage for submissions: pending and completed lists per client, a list of all submissions, and
 * insert, fetch, delete and content retrieval.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SolneTra.Domain.Models;

namespace SolneTra.Domain.Interfaces
{
    public interface ISubmissionDataRepository
    {
        Task<IEnumerable<SubmissionEntity>> GetAllPendingSubmissionsAsync(int clientId);
        Task<IEnumerable<SubmissionEntity>> GetAllCompletedSubmissionsAsync(int clientId);
        Task<IEnumerable<SubmissionEntity>> GetAllSubmissionsAsync();

        Task<SubmissionEntity> InsertSubmissionAsync(SubmissionEntity submission);
        Task<SubmissionEntity> GetSubmissionAsync(int submissionId);

        Task DeleteSubmissionAsync(SubmissionEntity submission);

        Task<string> GetSubmissionContentAsync(int submissionId);

        /// <summary>
        /// Records the outcome in one call: the response text, the correlation id and whether the
        /// submission was accepted.
        /// </summary>
        Task UpdateSubmissionStatusAsync(int submissionId, string response, string correlationId, bool accepted);

        /// <summary>
        /// Finds a submission id from the related entity id, its SubmissionType and the accepted
        /// flag; VatPeriod is the only defined type.
        /// </summary>
        Task<int> GetSubmissionIdAsync(int relatedEntityId, SubmissionType submissionType, bool accepted);
    }
}
