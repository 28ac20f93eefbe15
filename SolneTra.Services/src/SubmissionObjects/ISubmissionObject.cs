using SolneTra.Domain.Models;
using System.Threading.Tasks;

namespace SolneTra.Services.SubmissionObjects
{
    // This interface should always be kept internal
    internal interface ISubmissionObject
    {
        /// <summary>
        /// Implementations submit the given pending submission and may update its Status.
        /// </summary>
        Task SubmitPendingSubmissionAsync(SubmissionEntity submission);
    }
}
