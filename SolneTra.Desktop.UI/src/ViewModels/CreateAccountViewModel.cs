/*
 * Collects company and user details for a new account and validates them. On success it stores a
 * Pending user that holds only a hashed verification code, mails the plain code, and saves the
 * company details. It then sends an account-created notification with the database id and opens
 * the verification screen. The constructor fills the title and country lists and seeds defaults
 * into a fresh CompanyDetails, which SelectedTitle and SelectedCountry read and write straight
 * through. IsBusy is set for the whole create run and cleared on every exit path. A separate
 * action lets the user point the app at another data folder, saving that choice and restarting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Screen = Caliburn.Micro.Screen;
using Caliburn.Micro;
using SolneTra.Desktop.UI.ViewModels.Users;
using SolneTra.Common.UI;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using System.Threading.Tasks;
using SolneTra.Desktop.UI.Utilities;

namespace SolneTra.Desktop.UI.ViewModels
{
    [Export(typeof(CreateAccountViewModel))]
    class CreateAccountViewModel : Screen
    {
        #region Properties

        public CompanyDetailsModel CompanyDetails { get; set; }

        public List<string> Titles { get; set; }

        private readonly INotificationService notificationService;
        private readonly IDataRepository dataRepository;
        private readonly IScreenNavigationService navigationService;
        private readonly IMessagingService messagingService;
        private readonly IMailManager mailManager;
        private readonly ITutorialService tutorialService;

        private bool isBusy;
        /// <summary>
        /// Raises a change notification only when the value actually flips, so repeated sets with
        /// the same value stay silent.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    NotifyOfPropertyChange(nameof(IsBusy));
                }
            }
        }

        /// <summary>
        /// Pass-through to CompanyDetails.Title, so CompanyDetails must exist before this is read
        /// or set; the constructor creates it before assigning a default.
        /// </summary>
        public string SelectedTitle
        {
            get { return CompanyDetails.Title; }
            set { CompanyDetails.Title = value; }
        }

        public List<string> Countrys { get; set; }

        public string SelectedCountry
        {
            get { return CompanyDetails.Country; }
            set { CompanyDetails.Country = value; }
        }
        #endregion

        #region Constructors

        [ImportingConstructor]
        public CreateAccountViewModel(INotificationService notificationService, IDataRepository dataRepository,
            IMessagingService messagingService, IScreenNavigationService navigationService, ITutorialService tutorialService, IMailManager mailManager)
        {
            this.notificationService = notificationService;
            this.dataRepository = dataRepository;
            this.navigationService = navigationService;
            this.messagingService = messagingService;
            this.mailManager = mailManager;
            this.tutorialService = tutorialService;

            Countrys = GetCountries();
            Titles = SolneTra.Common.UI.UIFunctions.GetTitleList();

            // Must come before the two Selected assignments below, since both write straight into
            // CompanyDetails.
            CompanyDetails = new CompanyDetailsModel();
            // First() throws if GetTitleList returns an empty list, so that list must hold at
            // least one entry.
            SelectedTitle = Titles.First();
            // United Kingdom becomes the default only when the culture data yields that exact
            // name; otherwise the country stays as a new CompanyDetailsModel starts it.
            string countrySelected = Countrys.FirstOrDefault(x => x == "United Kingdom");
            if (!string.IsNullOrEmpty(countrySelected))
                SelectedCountry = countrySelected;
        }

        #endregion

        public async Task CreateAccountAsync()
        {
            // Set before validation so the UI shows as busy at once; the finally block clears it
            // even on the early return for validation errors.
            IsBusy = true;

            try
            {
                var validationErrors = this.CompanyDetails.Validate();
                if (validationErrors.Any())
                {
                    this.messagingService.DisplayValidationErrors(validationErrors);
                    return;
                }

                // Only the hash of this six-character code is stored on the user; the plain code
                // is mailed to the user, who types it in on the verification screen.
                string verificationCodeText = SolneTraFunctions.GetUniqueKey(6);

                var user = new SolneTra.Domain.Models.UserEntity()
                {
                    GlobalId = Guid.NewGuid(),
                    AccountStatus = AccountStatus.Pending,
                    ColourTheme = "Blue",
                    DisplayName = CompanyDetails.FirstName + " " + CompanyDetails.Surname,
                    Email = CompanyDetails.Email,
                    RoleId = null,
                    VerificationCode = SolneTra.Domain.SolneTraFunctions.HashString(verificationCodeText),
                    ProfileImage = null
                };

                // These steps run in this order with no rollback: if mailing or saving fails, the
                // user already added stays stored, the exception is shown, and no navigation
                // happens.
                await this.dataRepository.Users.AddNewUserAsync(user);
                await this.mailManager.MailActivationCodeAsync(user.Email, user.DisplayName, verificationCodeText);
                await this.dataRepository.Settings.SaveCompanyDetailsAsync(CompanyDetails);
                // The database id is awaited first, and its result is passed along with the
                // company details.
                await this.notificationService.AccountCreatedAsync(CompanyDetails, await this.dataRepository.GetDatabaseIdAsync());

                // The user is passed to verification with its status still Pending.
                await navigationService.NavigateToViewAsync(new VerifyAccountViewModel(user, navigationService, messagingService, dataRepository, mailManager, notificationService, true, tutorialService));
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A folder is accepted only if it holds solnetra.dat. Its path is encrypted into
        /// datalocation.dat in the working folder, and the app then restarts so the new location is
        /// used.
        /// </summary>
        public async Task ChangeDataLocationAsync()
        {
            try
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    dialog.ShowNewFolderButton = false;
                    dialog.Description = "Select the MTD SolneTra network data folder:";

                    // Cancelling the dialog leaves the stored location unchanged.
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        if (File.Exists(Path.Combine(dialog.SelectedPath, "solnetra.dat")))
                        {
                            //Write location to file
                            string locationFile = Path.Combine(SolneTraFunctions.GetWorkingFolderPath(), "datalocation.dat");
                            // Any earlier location file is removed so that the new path replaces
                            // it.
                            if (File.Exists(locationFile))
                                File.Delete(locationFile);

                            // The writer closes at the end of this block, before the restart
                            // below, so the encrypted path is flushed to disk first.
                            using (TextWriter tr = new StreamWriter(locationFile))
                            {
                                await tr.WriteLineAsync(SolneTraFunctions.Encrypt(dialog.SelectedPath));
                            }
                            //Restart application
                            SolneTraFunctions.RestartApplication();
                        }
                        else
                        {
                            messagingService.ShowMessage("The selected folder does not contain a valid MTD SolneTra database file. Please select a different folder.", DialogType.Message, "Invalid MTD SolneTra netwrok folder");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }
        }

        private List<string> GetCountries()
        {
            // Several specific cultures share one region (en-GB and cy-GB both give United
            // Kingdom), so Distinct collapses them to one name before sorting.
            var countryList = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(x => new RegionInfo(x.Name).EnglishName).Distinct().OrderBy(x => x).ToList();
            if (countryList == null)
                countryList = new List<string>();

            // Added after the sort, so when it is missing, Cyprus sits at the end of the list
            // rather than in alphabetical order.
            if (!countryList.Contains("Cyprus"))
                countryList.Add("Cyprus");

            return countryList;
        }
    }
}
