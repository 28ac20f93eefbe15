/*
 * Tax return periods per client and module, with save, delete and supplement lookup for a period.
 * Save returns the stored entity.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SolneTra.Domain.Models;

namespace SolneTra.Domain.Interfaces
{
    public interface ITaxReturnDataRepository
    {
        Task<IEnumerable<TaxReturnPeriodEntity>> GetTaxReturnPeriodsAsync(int clientId, ModuleType moduleType);

        Task<TaxReturnPeriodEntity> SaveTaxReturnPeriod(TaxReturnPeriodEntity taxReturnPeriod);

        Task DeleteTaxReturnPeriod(TaxReturnPeriodEntity taxReturnPeriod);

        Task<IList<SupplementDataEntity>> GetTaxReturnSupplementsForPeriod(TaxReturnPeriodEntity period);
    }
}
