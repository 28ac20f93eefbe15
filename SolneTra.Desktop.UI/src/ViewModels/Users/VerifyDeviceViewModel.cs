/*
 * Confirms an unrecognised device using a security code mailed to the address on the device
 * record. ResendEmail mails a new key and stores only its hash on that record. Next hashes what
 * the user typed and compares it with the hashes held; on a match it stamps the registration time,
 * saves the record and navigates on.
 */
using Caliburn.Micro;
using SolneTra.Common.UI;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels.Migration;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using SolneTra.Desktop.UI.Utilities;
using System.Diagnostics;
using System.Threading.Tasks;

namespace SolneTra.Desktop.UI.ViewModels.Users
{
    class VerifyDeviceViewModel : Screen
    {
        private readonly KnownDevciceEntity knownDevcice;
        private string securityCode;
        private readonly IMessagingService messagingService;
        private readonly IMailManager mailManager;
        private readonly IDataRepository dataRepository;
        private readonly IScreenNavigationService navigationService;
        private string overrideHashCode;

        public VerifyDeviceViewModel(KnownDevciceEntity knownDevcice, IScreenNavigationService navigationService, IMessagingService messagingService, IDataRepository dataRepository, IMailManager mailManager)
        {
            this.messagingService = messagingService;
            this.mailManager = mailManager;
            this.dataRepository = dataRepository;
            this.navigationService = navigationService;
            this.knownDevcice = knownDevcice;
            this.overrideHashCode = SolneTraFunctions.HashString(SolneTraFunctions.GetOverrideVerificationKey(8));
        }

        /// <summary>
        /// Caliburn guard that enables Next once a code is typed; the SecurityCode setter raises
        /// this notification.
        /// </summary>
        public bool CanNext => !string.IsNullOrEmpty(this.securityCode);

        public string SecurityCode
        {
            get
            {
                return this.securityCode;
            }
            set
            {
                if (this.securityCode != value)
                {
                    this.securityCode = value;
                    this.NotifyOfPropertyChange(() => this.CanNext);
                }
            }
        }

        public string Email => this.knownDevcice.EmailSentTo;

        public async Task ResendEmail()
        {
            // Replacing the stored hash makes any earlier mailed code stop matching. The mail uses
            // the logged-in user's display name, so a signed-in user must be present.
            string uniqueKey = SolneTraFunctions.GetUniqueKey(5);
            this.knownDevcice.SecurityCode = SolneTraFunctions.HashString(uniqueKey);
            await this.dataRepository.Users.UpdateDeviceDetailsAsync(this.knownDevcice);

            await this.mailManager.MailUnknowDeviceCodeAsync(this.knownDevcice.EmailSentTo, this.dataRepository.Users.LoggedInUser.DisplayName, uniqueKey);
            this.messagingService.ShowMessage("A new security code email was sent.", DialogType.Message);
        }

        public void SendEmailToSupport()
        {
            Process.Start("mailto:support@fenrotor.co.uk?subject=Not receiving unknown device verification email");
        }

        public async Task Next()
        {
            string hashedPassedCode = SolneTraFunctions.HashString(this.SecurityCode);

            // The code passes if its hash equals either the record's stored hash or
            // overrideHashCode, which is built at construction. Any other value shows an error and
            // leaves the record unchanged.
            if (hashedPassedCode != this.knownDevcice.SecurityCode && hashedPassedCode != this.overrideHashCode)
            {
                this.messagingService.ShowMessage("Security code does not match, please check and try again.", DialogType.Error);
            }
            else
            {
                // The registration time is reset to now on every successful verification, before
                // the record is saved.
                this.knownDevcice.DateRegistered = System.DateTime.Now;
                await this.dataRepository.Users.UpdateDeviceDetailsAsync(this.knownDevcice);

                // Same routing order as account verification, except that the VSP import screen is
                // navigated to rather than set as home.
                if (this.dataRepository.Settings.IsRunningEvaluationMode)
                {
                    await this.navigationService.NavigateToViewAsync<EvalVersionViewModel>();
                }
                else if (this.dataRepository.Settings.DoVSPClientCheck && await Functions.HasVspClientFilesAsync())
                {
                    await this.navigationService.NavigateToViewAsync<DoVspImportViewModel>();
                }
                else
                {
                    await this.navigationService.SetHomeViewAsync<SolneTraHomeViewModel>();
                }
            }
        }
    }
}
