/*
 * Exposes VAT figures to a practice-wide statistics display through a MEF export as
 * IModulePracticeStats. Every query is delegated to the VAT data on the injected repository.
 */
using SolneTra.Domain.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace SolneTra.VAT
{
    [Export(typeof(IModulePracticeStats))]
    class ModulePracticeStats: IModulePracticeStats
    {
        private readonly IDataRepository dataRepository;
        [ImportingConstructor]
        public ModulePracticeStats(IDataRepository dataRepository)
        {
            this.dataRepository = dataRepository;
        }

        public int Priority => 99;

        public bool DisplayScreen => true;

        public string ModuleName => "VAT";

        /// <summary>
        /// Holds the count read by the last RefreshDetailsAsync call, and stays 0 until that method
        /// has completed once.
        /// </summary>
        public int ObligationsOverdue { get; private set; }

        public async Task<IEnumerable<KeyValuePair<string, int>>> GetUpdatePeriodStatsForMonthAsync(int month, int year)
        {
            return await dataRepository.VAT.GetUpdatePeriodStatsForMonthAsync(month, year);
        }

        public async Task RefreshDetailsAsync()
        {
            ObligationsOverdue = await dataRepository.VAT.GetObligationCountOverdueAsync();
        }
    }
}
