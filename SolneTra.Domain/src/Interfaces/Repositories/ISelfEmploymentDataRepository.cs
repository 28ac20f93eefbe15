/*
 * Income and expense entries for a self-employment. They are read as separate income and expense
 * lists keyed by the same id, and saved through one method that returns the stored entity.
 */
using SolneTra.Domain.Models;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;

namespace SolneTra.Domain.Interfaces.Repositories
{
    public interface ISelfEmploymentDataRepository
    {
        Task<IEnumerable<IncomeAndExpenseEntity>> GetIncomeForSelfEmploymentAsync(int selfEmploymentId);
        Task<IEnumerable<IncomeAndExpenseEntity>> GetExpensesForSelfEmploymentAsync(int selfEmploymentId);
        Task<IncomeAndExpenseEntity> SaveTransactionAsync(IncomeAndExpenseEntity transaction);
    }
}
