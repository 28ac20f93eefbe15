/*
 * Migrates clients from a VSP client file into the repository. On activation, GetClientData reads
 * the file one line at a time and builds a VspClientViewMode from each line. It drops lines that
 * fail to parse, and it flags and deselects clients whose VAT number is already stored. The user
 * gives each client a business type, or applies a default to every unset one. ImportClientsAsync
 * refuses to run while any type is 0; otherwise it reads the address and contacts of each selected
 * client from that client's own Jet database file over OLE DB and saves them. It then writes the
 * DoVSPClientCheck setting and returns to the home view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.Utilities;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;

namespace SolneTra.Desktop.UI.ViewModels.Migration
{
    [Export(typeof(VspClientListViewModel))]
    internal class VspClientListViewModel : Screen
    {
        private readonly IScreenNavigationService navigationService;
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        private readonly ILogger logger;
        /// <summary>
        /// 0 means no type chosen; the SetClientType guard and ImportClientsAsync both treat 0 as
        /// unset.
        /// </summary>
        private int defaultClientType;
        /// <summary>
        /// Set by GetClientData and read by GetClientDBConnectionString, so per-client database
        /// paths depend on the client list having been loaded first.
        /// </summary>
        private string clientFolder;

        [ImportingConstructor]
        public VspClientListViewModel(IScreenNavigationService navigationService, IMessagingService messagingService, IDataRepository dataRepository, ILogger logger)
        {
            this.navigationService = navigationService;
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.logger = logger;
        }

        /// <summary>
        /// SetClientType and ImportClientsAsync both iterate this wrapper's Result.
        /// </summary>
        public NotifyTaskCompletion<List<VspClientViewMode>> ExistingClients { get; set; }

        public int DefaultClientType
        {
            get => defaultClientType;
            set
            {
                if (defaultClientType == value) return;

                defaultClientType = value;
                NotifyOfPropertyChange(nameof(DefaultClientType));
                // Under Caliburn's Can-prefix convention CanSetClientType guards the SetClientType
                // action, so it must be re-raised whenever the default changes.
                NotifyOfPropertyChange(() => CanSetClientType);
            }
        }

        public bool CanSetClientType => DefaultClientType != 0;

        public void SetClientType()
        {
            if (DefaultClientType == 0) return;

            // Only rows still at 0 are filled, so types chosen one by one are kept; for example, a
            // default of 2 turns rows typed 0, 1, 0 into 2, 1, 2.
            foreach (var item in ExistingClients.Result)
            {
                if (item.ClientType == 0)
                {
                    item.ClientType = DefaultClientType;
                }
            }
        }

        protected override void OnActivate()
        {
            // The load starts on each activation, so the list is rebuilt and earlier selections
            // and types are lost.
            ExistingClients = new NotifyTaskCompletion<List<VspClientViewMode>>(GetClientData());
        }

        public async Task CancelAsync()
        {
            await navigationService.SetHomeViewAsync<SolneTraHomeViewModel>();
        }

        public async Task ImportClientsAsync()
        {
            // Do we have any clients for which we don't have details
            if (ExistingClients.Result.Any(x => x.ClientType == 0))
            {
                // The check runs over all rows, selected or not, so even a deselected client with
                // type 0 blocks the whole import.
                messagingService.ShowMessage("Not all client business types are set, please set the type for all clients and try again.", DialogType.Error);
                return;
            }
            // Get the details of the selected clients
            foreach (var x in ExistingClients.Result)
            {
                // Rows flagged as duplicates were deselected in GetClientData, so they are skipped
                // here unless the user selects them again.
                if (x.IsSelected)
                {
                    // GetClientDetailsAsync returns null when the database cannot be read; that
                    // client is flagged and reported instead of being saved.
                    var client = await GetClientDetailsAsync(x);
                    if (client == null)
                    {
                        // The row is flagged and the loop moves on, so one unreadable database
                        // does not stop the remaining clients from being imported.
                        x.HasError = true;
                        x.LastError = "The client's details could not be read from its database file";
                        messagingService.ShowMessage($"The details for {x.CompanyName} could not be read, so this client was not imported.", DialogType.Error);
                        continue;
                    }
                    // Clients are saved one after another, and an exception here is not caught, so
                    // clients saved earlier stay saved and the setting below is not written.
                    await dataRepository.Clients.SaveClientDetailsAsync(client);
                }
            }

            // Written once the loop ends, however many clients could not be read.
            await dataRepository.Settings.SaveSettingAsync("DoVSPClientCheck", false);

            await navigationService.SetHomeViewAsync<SolneTraHomeViewModel>();
        }

        private async Task<List<VspClientViewMode>> GetClientData()
        {
            var lst = new List<VspClientViewMode>();

            // Kept in the field because GetClientDBConnectionString builds each client's database
            // path from it later.
            clientFolder = await Functions.GetVatClientDetailsPathAsync();
            var pathName = await Functions.GetVatClientFileAsync();

            // If the file is missing, the result is an empty list rather than an error.
            if (File.Exists(pathName))
            {
                using (StreamReader txtFile = File.OpenText(pathName))
                {
                    if (txtFile != null)
                    {
                        while (!txtFile.EndOfStream)
                        {
                            // Each line is one client record; the constructor leaves HasError set
                            // when the line cannot be parsed.
                            var client = new VspClientViewMode(txtFile.ReadLine());
                            // Lines that fail to parse are dropped without being shown to the
                            // user.
                            if (!client.HasError)
                            {
                                // Do we already have a client with this vat number
                                var vatClient = await dataRepository.Clients.GetClientFromVatNumberAsync(client.VatNumber);
                                // Duplicates stay in the list, deselected and carrying a reason,
                                // so the user can see why they will not be imported.
                                if (vatClient != null)
                                {
                                    client.IsSelected = false;
                                    client.HasError = true;
                                    client.LastError = "A client with the provided VAT number already exists in the database";
                                }
                                lst.Add(client);
                            }
                        }
                    }
                }
            }
            return lst;
        }

        /// <summary>
        /// Returns null when vm is null, when the query returns no row, or when any exception is
        /// thrown (which is logged); ImportClientsAsync treats null as a failed read.
        /// </summary>
        private async Task<BusinessEntity> GetClientDetailsAsync(VspClientViewMode vm)
        {
            BusinessEntity client = null;
            var connectionString = "";
            try
            {
                if (vm != null)
                {
                    connectionString = GetClientDBConnectionString(vm.FileId);
                    using (OleDbConnection connection = new OleDbConnection(connectionString))
                    {
                        await connection.OpenAsync();
                        using (OleDbCommand com = new OleDbCommand())
                        {
                            com.Connection = connection;
                            // Reads only the business row whose id is 1; if that row is missing,
                            // no entity is built.
                            com.CommandText = "SELECT AddressLine1, AddressLine2, AddressLine3, AddressLine4, Postcode, Telephone, Mobile, Email FROM Businesses WHERE BusinessesId=1";
                            com.CommandType = CommandType.Text;

                            var objRd = await com.ExecuteReaderAsync();

                            // ExecuteReaderAsync returns the general DbDataReader type, so it is
                            // cast back to OleDbDataReader for GetDBStringValue; if the cast gives
                            // null, the client stays null.
                            using (OleDbDataReader rd = objRd as OleDbDataReader)
                            {
                                if (rd != null && !rd.IsClosed && await rd.ReadAsync())
                                {
                                    // ClientType counts from 1 because 0 means unset, so 1 is
                                    // taken off before the cast; for example, ClientType 3 becomes
                                    // (BusinessType)2.
                                    client = new BusinessEntity()
                                    {
                                        BusinessType = (BusinessType)(vm.ClientType - 1),
                                        ClientName = vm.CompanyName,
                                        Line1 = GetDBStringValue("AddressLine1", rd),
                                        Line2 = GetDBStringValue("AddressLine2", rd),
                                        Line3 = GetDBStringValue("AddressLine3", rd),
                                        Line4 = GetDBStringValue("AddressLine4", rd),
                                        Postcode = GetDBStringValue("Postcode", rd),
                                        VATNumber = vm.VatNumber
                                    };
                                    var phone = GetDBStringValue("Telephone", rd);
                                    if (!string.IsNullOrEmpty(phone))
                                    {
                                        // The telephone number becomes the primary work contact;
                                        // if it is empty, the list is only created when a mobile
                                        // number is present, and then it holds no primary entry.
                                        client.PhoneContacts = new List<PhoneContactEntity>()
                                        {
                                            new PhoneContactEntity() { PhoneNumber = phone, Type = PhoneContactType.Work, IsPrimary = true}
                                        };
                                    }

                                    var mobile = GetDBStringValue("Mobile", rd);
                                    if (!string.IsNullOrEmpty(mobile))
                                    {
                                        // Needed because the list exists only when a telephone
                                        // number was found.
                                        if (client.PhoneContacts == null)
                                        {
                                            client.PhoneContacts = new List<PhoneContactEntity>();
                                        }
                                        client.PhoneContacts.Add(new PhoneContactEntity() { PhoneNumber = mobile, Type = PhoneContactType.Mobile });
                                    }

                                    var email = GetDBStringValue("Email", rd);
                                    if (!string.IsNullOrEmpty(email))
                                    {
                                        // A non-empty email becomes the single primary work email
                                        // contact.
                                        client.EmailContacts = new List<EmailContactEntity>()
                                        {
                                            new EmailContactEntity() {EmailAddress = email, Type = EmailContactType.Work, IsPrimary = true}
                                        };
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                logger.Error(ex);
            }
            return client;
        }

        /// <summary>
        /// Points the Jet 4.0 OLE DB provider at the file named client{fileId}.dat inside
        /// clientFolder; for example, fileId 7 gives client7.dat.
        /// </summary>
        private string GetClientDBConnectionString(int fileId)
        {
            var filename = $"client{fileId}.dat";
            var path = Path.Combine(clientFolder, filename);

            return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";Jet OLEDB:Database Password=<database-password>";
        }

        /// <summary>
        /// A missing column, a DB null or any read error all give an empty string, which the
        /// callers test with IsNullOrEmpty.
        /// </summary>
        private string GetDBStringValue(string col, OleDbDataReader rd)
        {
            string ret = string.Empty;
            try
            {
                var ord = rd.GetOrdinal(col);
                if (!rd.IsDBNull(ord))
                {
                    ret = rd.GetString(ord);
                }
            }
            catch
            {
                ret = string.Empty;
            }
            return ret;
        }
    }

    /// <summary>
    /// One client row from the VSP file, with the selection, error state and business type that the
    /// list screen edits.
    /// </summary>
    internal class VspClientViewMode : PropertyChangedBase
    {
        private int clientType;

        public VspClientViewMode(string details)
        {
            // Starts as an error and is cleared only once the line has been fully parsed.
            HasError = true;

            // Any line whose decrypted text is empty stays in error.
            var decryptedDetails = SolneTraFunctions.DecryptVSPString(details);
            if (decryptedDetails.Length > 0)
            {
                // The fields are split on "=||=" and at least seven are needed: field 0 must parse
                // as an integer id, field 1 is the company name, field 6 is the VAT number, and
                // the rest are ignored.
                var existingClientData = decryptedDetails.Split(new[] { "=||=" }, StringSplitOptions.None);
                if (existingClientData.Length >= 7)
                {
                    if (int.TryParse(existingClientData[0], out var id))
                    {
                        FileId = id;
                        CompanyName = existingClientData[1];
                        VatNumber = existingClientData[6];
                        // Rows that parse are selected for import by default.
                        IsSelected = true;
                        HasError = false;
                    }
                }
            }
        }

        public bool HasError { get; set; }

        public string LastError { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// Raises change notification, so the view shows the types that SetClientType fills in.
        /// </summary>
        public int ClientType
        {
            get => clientType;
            set
            {
                if (clientType == value) return;

                clientType = value;
                NotifyOfPropertyChange(nameof(ClientType));
            }
        }

        public string CompanyName { get; set; }

        public string VatNumber { get; set; }

        public int FileId { get; set; }

    }
}
