/*
 * Builds one NewClient per distinct VAT number in the given rows and lets the user cycle each
 * one's business type. It then saves each client not yet saved, writing the saved Id back into it,
 * and closes its parent with true. A failed save shows the error and leaves the dialog open.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;
using SolneTra.Import.Csv.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SolneTra.Import.Csv.ViewModels
{
    /// <summary>
    /// Offers one new business client per unknown VAT number; closes with true once they are
    /// created, each NewClients item then holding its new ClientId.
    /// </summary>
    internal class NewClientListViewModel : Screen
    {
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;

        public NewClientListViewModel(IDataRepository dataRepository, IMessagingService messagingService, IEnumerable<ImportPeriodData> rows)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            // Rows sharing a VAT number become one client, whose name comes from the first such
            // row.
            NewClients = rows.GroupBy(x => x.VatNumber).Select(x => new NewClient { VatNumber = x.Key, ClientName = x.First().ClientName }).ToList();
        }

        public List<NewClient> NewClients { get; }

        public NewClient SelectedNewClient { get; set; }

        /// <summary>
        /// Moves the selected client (or, with none selected, every client) to the next business type.
        /// </summary>
        public void SetClientType()
        {
            // The new value is the old one plus one, modulo the number of BusinessType members;
            // with four members, 3 becomes 0.
            foreach (var client in SelectedNewClient != null ? new List<NewClient> { SelectedNewClient } : NewClients)
                client.BusinessType = (BusinessType)(((int)client.BusinessType + 1) % Enum.GetValues(typeof(BusinessType)).Length);
        }

        public async Task CreateClientsAsync()
        {
            try
            {
                // Only clients still at -1 are saved, so running this again after a failure part
                // way saves only those not yet created.
                foreach (var client in NewClients.Where(x => x.ClientId == -1))
                {
                    var saved = await dataRepository.Clients.SaveClientDetailsAsync(new BusinessEntity { ClientName = client.ClientName, VATNumber = client.VatNumber, BusinessType = client.BusinessType });
                    client.ClientId = saved.Id;
                }
                if (Parent is Screen screen)
                    screen.TryClose(true);
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }
        }

        public void Cancel()
        {
            if (Parent is Screen screen)
                screen.TryClose(false);
        }
    }

    internal class NewClient : PropertyChangedBase
    {
        /// <summary>
        /// New clients start as limited companies until SetClientType moves them on.
        /// </summary>
        private BusinessType businessType = BusinessType.LimitedCompany;

        public string VatNumber { get; set; }
        public string ClientName { get; set; }
        /// <summary>
        /// -1 marks a client not yet saved, which is the test CreateClientsAsync uses.
        /// </summary>
        public int ClientId { get; set; } = -1;

        public BusinessType BusinessType
        {
            get => businessType;
            set
            {
                businessType = value;
                NotifyOfPropertyChange(() => BusinessType);
            }
        }
    }
}
