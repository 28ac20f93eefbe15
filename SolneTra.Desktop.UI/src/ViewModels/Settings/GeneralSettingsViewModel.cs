/*
 * Backs the General tab of the settings screen: account options, the system email sender, the
 * company account details, the HMRC credentials, the tutorial and the evaluation mode. The
 * constructor loads each setting from the repository and keeps a copy of it as its original value,
 * and SaveDetailsAsync later writes back only the settings that differ from those copies. Company
 * details are read once at construction, and SelectedTitle and SelectedCountry read and write
 * straight into them. UpdateAccountAsync validates and saves them separately. Resetting
 * credentials or the tutorial and switching evaluation mode act at once and do not wait for
 * SaveDetailsAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using SolneTra.Common.UI;

namespace SolneTra.Desktop.UI.ViewModels.Settings
{
    /// <summary>
    /// Exported through MEF as a settings tab, so the settings screen picks it up with the other
    /// ISettingTab exports.
    /// </summary>
    [Export(typeof(ISettingTab))]
    class GeneralSettingsViewModel : Screen, ISettingTab
    {
        /// <summary>
        /// Shows confirmations, messages, validation errors and exceptions to the user.
        /// </summary>
        private readonly IMessagingService messagingService;
        private readonly IDataRepository dataRepository;
        private readonly ITutorialService tutorialService;
        private readonly INotificationService notificationService;
        /// <summary>
        /// The *Original fields hold the last loaded or saved values. SaveDetailsAsync compares
        /// each property against its copy to decide whether that setting needs writing.
        /// </summary>
        private bool userCanCreateOwnAccountOriginal;
        private bool requireSecurityPassForUnknownMachineOriginal;
        private bool enforceStrongPasswordPolicyOriginal;
        private string systemEmailAddressOriginal;
        private string systemEmailAddressNameOriginal;
        private string systemEmailAddress;
        private string systemEmailAddressName;
        private bool isBusy;

        [ImportingConstructor]
        public GeneralSettingsViewModel(IMessagingService messagingService, 
                                        IDataRepository dataRepository, 
                                        ITutorialService tutorialService,
                                        INotificationService notificationService)
        {
            // The values are assigned through the properties before the originals are copied, so
            // the originals start out equal to the stored settings and a save with no edits writes
            // nothing.
            DisplayName = "General";
            this.messagingService = messagingService;
            this.dataRepository = dataRepository;
            this.tutorialService = tutorialService;
            this.notificationService = notificationService;
            
            UserCanCreateOwnAccount = dataRepository.Settings.UserCanCreateOwnAccount;
            RequireSecurityPassForUnknownMachine = dataRepository.Settings.RequireSecurityPassForUnknownMachine;
            EnforceStrongPasswordPolicy = dataRepository.Settings.EnforceStrongPasswordPolicy;
            SystemEmailAddress = dataRepository.Settings.SystemEmailAddress;
            SystemEmailAddressName = dataRepository.Settings.SystemEmailAddressName;

            userCanCreateOwnAccountOriginal = UserCanCreateOwnAccount;
            requireSecurityPassForUnknownMachineOriginal = RequireSecurityPassForUnknownMachine;
            enforceStrongPasswordPolicyOriginal = EnforceStrongPasswordPolicy;
            systemEmailAddressOriginal = SystemEmailAddress;
            systemEmailAddressNameOriginal = SystemEmailAddressName;

            // Must run in the constructor, because SelectedTitle and SelectedCountry go through
            // CompanyDetails and would fail while it is still null.
            SetCompanyDetails();
        }

        public bool UserCanCreateOwnAccount { get; set; }

        public bool RequireSecurityPassForUnknownMachine { get; set; }

        public bool EnforceStrongPasswordPolicy { get; set; }

        /// <summary>
        /// Both email setters also raise IsNotDefaultEmailDetails, so anything bound to it updates
        /// as the user types.
        /// </summary>
        public string SystemEmailAddress
        {
            get { return systemEmailAddress; }
            set
            {
                if (systemEmailAddress != value)
                {
                    systemEmailAddress = value;
                    NotifyOfPropertyChange(() => SystemEmailAddress);
                    NotifyOfPropertyChange(() => IsNotDefaultEmailDetails);
                }
            }
        }
        public string SystemEmailAddressName
        {
            get { return systemEmailAddressName; }
            set
            {
                if (systemEmailAddressName != value)
                {
                    systemEmailAddressName = value;
                    NotifyOfPropertyChange(() => SystemEmailAddressName);
                    NotifyOfPropertyChange(() => IsNotDefaultEmailDetails);
                }
            }
        }
        /// <summary>
        /// True when either the address or the name differs from the built-in defaults. The same
        /// two literals are assigned in ResetDefaultEmailSettings and must be kept in step with
        /// them.
        /// </summary>
        public bool IsNotDefaultEmailDetails => SystemEmailAddress != "noreply@submissions.example" || SystemEmailAddressName != "MTD SolneTra";

        /// <summary>
        /// Sets the defaults through the properties so the change notifications fire. Nothing is
        /// stored until SaveDetailsAsync runs.
        /// </summary>
        public void ResetDefaultEmailSettings()
        {
            SystemEmailAddress = "noreply@submissions.example";
            SystemEmailAddressName = "MTD SolneTra";
        }

        /// <summary>
        /// Clears the stored HMRC token by saving an empty AuthToken, and only after the user
        /// answers Yes. A failure is shown to the user and not thrown.
        /// </summary>
        public async Task ResetHMRCAuthorisationAsync()
        {
            try
            {
                if (messagingService.ShowMessage("Are you sure you wish to remove the current HMRC credentials?", DialogType.Question, "Confirm") == DialogResponse.Yes)
                {
                    await dataRepository.Settings.SaveSettingAsync("AuthToken", string.Empty);
               
                    messagingService.ShowMessage("HMRC credentials successfully reset", DialogType.Message);
                }
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }
        }

        public async Task ResetTutorialAsync()
        {
                // The stored tutorial state is reset first, and then the tutorial UI is rebuilt
                // for the logged-in user's id.
                await dataRepository.Settings.UserSettings.ResetTutorialAsync();
                await tutorialService.InitialiseUserTutorialUIAsync(dataRepository.Users.LoggedInUser.Id);
                messagingService.ShowMessage("Tutorial successfully reset", DialogType.Message);
        }

        /// <summary>
        /// The getter asks SolneTraFunctions. The setter changes the marker file through
        /// SetEvalRunMode, and the new mode takes effect only after a restart.
        /// </summary>
        public bool IsRunningInEvalMode
        {
            get { return SolneTraFunctions.RunInEvalMode(); }
            set { SetEvalRunMode(value); }
        }

        public CompanyDetailsModel CompanyDetails { get; set; }
        public List<string> Titles { get; set; }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value) return;
                isBusy = value;
                NotifyOfPropertyChange("IsBusy");
            }
        }
        /// <summary>
        /// Passes straight through to CompanyDetails, so a chosen title is saved as part of the
        /// company details.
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

        /// <summary>
        /// IsBusy is cleared in the finally block, so it resets even when validation or saving
        /// throws. If Validate returns any errors, they are shown and nothing is saved or notified.
        /// </summary>
        public async Task UpdateAccountAsync()
        {
            IsBusy = true;

            try
            {
                var results = CompanyDetails.Validate();

                if (results.Any())
                {
                    messagingService.DisplayValidationErrors(results);
                }
                else
                {
                    // The details are saved before the notification service is told about the
                    // update, so it is only told about details that are already stored.
                    await dataRepository.Settings.SaveCompanyDetailsAsync(CompanyDetails);
                    await notificationService.AccountUpdatedAsync(CompanyDetails);
                    messagingService.ShowMessage("Account details successfully  updated.", DialogType.Message);
                }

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
        /// Identifies this tab as tab 0 among the settings tabs.
        /// </summary>
        public int TabId => 0;

        public async Task SaveDetailsAsync()
        {
            // Each setting is written only when it differs from its original copy, and the copy is
            // then updated. For example, toggling UserCanCreateOwnAccount from false to true makes
            // one SaveSettingAsync call and sets the original to true, so a second save writes
            // nothing.
            if (userCanCreateOwnAccountOriginal != UserCanCreateOwnAccount)
            {
                await dataRepository.Settings.SaveSettingAsync("UserCanCreateOwnAccount",
                    UserCanCreateOwnAccount);
                userCanCreateOwnAccountOriginal = UserCanCreateOwnAccount;
            }

            if (requireSecurityPassForUnknownMachineOriginal != RequireSecurityPassForUnknownMachine)
            {
                await dataRepository.Settings.SaveSettingAsync("RequireSecurityPassForUnknownMachine",
                    RequireSecurityPassForUnknownMachine);
                requireSecurityPassForUnknownMachineOriginal = RequireSecurityPassForUnknownMachine;
            }

            if (enforceStrongPasswordPolicyOriginal != EnforceStrongPasswordPolicy)
            {
                await dataRepository.Settings.SaveSettingAsync("EnforceStrongPasswordPolicy",
                    EnforceStrongPasswordPolicy);
                enforceStrongPasswordPolicyOriginal = EnforceStrongPasswordPolicy;
            }

            if (systemEmailAddressOriginal != SystemEmailAddress)
            {
                await dataRepository.Settings.SaveSettingAsync("SystemEmailAddress", SystemEmailAddress);
                systemEmailAddressOriginal = SystemEmailAddress;
            }

            if (systemEmailAddressNameOriginal != SystemEmailAddressName)
            {
                await dataRepository.Settings.SaveSettingAsync("SystemEmailAddressName",SystemEmailAddressName);
                systemEmailAddressNameOriginal = SystemEmailAddressName;
            }
        }

        private void SetEvalRunMode(bool isRunningInEval)
        {
            try
            {
                // The marker file sits beside the executing assembly. CodeBase is a URI, so it
                // goes through Uri.LocalPath to get a file-system path.
                var localExePath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);

                var fullPath = Path.Combine(localExePath, "eval.mode");

                // Turning the mode on creates the marker file if it is missing, and turning it off
                // deletes the file if it exists. Repeating either action leaves the file as it is.
                if (isRunningInEval)
                {
                    if (!File.Exists(fullPath))
                    {
                        using (var fs = File.CreateText(fullPath))
                        {
                            fs.WriteLine("Simple file to indicate the run mode");
                        }
                    }
                }
                else
                {
                    if (File.Exists(fullPath))
                        File.Delete(fullPath);
                }

                // Shown whenever no exception occurs, including when the file was already in the
                // requested state.
                messagingService.ShowMessage("Evaluation mode successfully set, you must restart the software before changes are reflected", DialogType.Message);
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }
        }

        private void SetCompanyDetails()
        {
            Countrys = UIFunctions.GetCountries();
            Titles = UIFunctions.GetTitleList();
            // Waits on the async read, because this runs inside the constructor.
            CompanyDetails = dataRepository.Settings.GetCompanyDetailsAsync().Result;

            // The first title and the United Kingdom are only defaults for details that have none.
            if (string.IsNullOrEmpty(SelectedTitle))
                SelectedTitle = Titles.First();

            // If the country list has no United Kingdom entry, this is null and the country is
            // left empty.
            var uk = Countrys.FirstOrDefault(x => x == "United Kingdom");

            if (!string.IsNullOrEmpty(uk) && string.IsNullOrEmpty(SelectedCountry))
                SelectedCountry = uk;
        }  
    }
}
