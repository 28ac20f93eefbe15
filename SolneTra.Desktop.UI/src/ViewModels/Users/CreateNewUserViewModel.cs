/*
 * Collects a new user's display name, email, role, colour theme and optional profile picture, and
 * creates the user as pending with a mailed activation code. InitialiseAsync loads the roles from
 * the repository and sets the default theme. It has to finish before the view relies on Roles,
 * SelectedRole or Swatchs, because these raise no change notification. Save stores the user,
 * including ProfileImage, mails the code and closes the parent screen with true, setting IsBusy
 * around the work. ChangeProfile fills ProfileImage from a picture dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using SolneTra.Common.UI;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;

namespace SolneTra.Desktop.UI.ViewModels.Users
{
    class CreateNewUserViewModel : Screen
    {
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        private readonly IMailManager mailManager;
        private byte[] profileImage;
        private string profileName;
        private string email;
        private bool isBusy;

        /// <summary>
        /// Roles, the selected role and the swatches stay null until InitialiseAsync runs.
        /// </summary>
        public CreateNewUserViewModel(IDataRepository dataRepository, IMessagingService messagingService, IMailManager mailManager)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.mailManager = mailManager;
        }

        public async Task InitialiseAsync()
        {
            var roles = await dataRepository.Users.GetAllRolesAsync();
            // The result is copied into a new list, and the first role is preselected when any
            // exist.
            Roles = new List<RoleEntity>(roles);
            if (Roles.Any())
            {
                SelectedRole = Roles.First();
            }
            Swatchs = ColourThemeHelper.GetSwtaches();
            // The default theme for a new user is the "Blue" swatch.
            SelectedSwatch = "Blue";
        }

        public List<RoleEntity> Roles { get; set; }
        public RoleEntity SelectedRole { get; set; }
        public IList<string> Swatchs { get; private set; }
        public string SelectedSwatch { get; set; }

        public string ProfileName
        {
            get { return profileName; }
            set
            {
                if (profileName != value)
                {
                    profileName = value;
                    NotifyOfPropertyChange(() => ProfileName);
                    // CanSave is raised too, so Caliburn's guard for Save follows both text
                    // fields.
                    NotifyOfPropertyChange(() => CanSave);
                }
            }
        }

        public string Email
        {
            get { return email; }
            set
            {
                if (email != value)
                {
                    email = value;
                    NotifyOfPropertyChange(() => Email);
                    NotifyOfPropertyChange(() => CanSave);
                }
            }
        }

        public bool CanSave
        {
            get
            {
                // Only null and empty are rejected, so whitespace counts as entered.
                return !string.IsNullOrEmpty(ProfileName) && !string.IsNullOrEmpty(Email);
            }
        }

        public void Cancel()
        {
            (Parent as Screen)?.TryClose(false);
        }

        public async Task Save()
        {
            try
            {
                // IsBusy is set before any await, so bound controls see it for the whole
                // store-and-mail sequence.
                IsBusy = true;
                // A six-character code is made here; only its hash is stored on the user, the code is mailed.
                var code = SolneTraFunctions.GetUniqueKey(6);

                // A role Id of -1 becomes a null RoleId, and ProfileImage is null unless
                // ChangeProfile set it.
                var user = new UserEntity
                {
                    GlobalId = Guid.NewGuid(),
                    AccountStatus = AccountStatus.Pending,
                    ColourTheme = SelectedSwatch,
                    DisplayName = ProfileName,
                    Email = Email,
                    RoleId = SelectedRole.Id == -1 ? (int?)null : SelectedRole.Id,
                    VerificationCode = SolneTraFunctions.HashString(code),
                    ProfileImage = ProfileImage
                };
                // The user is stored before the code is mailed, so a mail failure is shown after
                // the user already exists.
                await dataRepository.Users.AddNewUserAsync(user);
                await mailManager.MailActivationCodeAsync(user.Email, user.DisplayName, code);

                // The parent closes with true only when both awaits succeed, and on any exception
                // it stays open.
                if (Parent is Screen parent)
                {
                    parent.TryClose(true);
                }
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }
            finally
            {
                // The finally block clears IsBusy on success and failure alike.
                IsBusy = false;
            }
        }

        public byte[] ProfileImage
        {
            get { return profileImage; }
            set {
                // The setter notifies every time, even when the same array is assigned again.
                profileImage = value;
                NotifyOfPropertyChange(() => ProfileImage);
            }
        }

        public void ChangeProfile()
        {
            // The parameterless constructor starts with no stored images, so the history shifting
            // only runs on nulls here.
            var dialog = new ChangeUserProfileImageViewModel();
            var result = messagingService.DisplayDialog(dialog, false);
            // DisplayDialog's result is acted on only when it is true, and null or false keeps the
            // current image.
            if (result != null && result.Value)
            {
                // This uses the snapshot itself, not the dialog's ProfileImage array, and converts
                // it with the shared helper.
                ProfileImage = UIFunctions.BitmapSourceToByteArray((BitmapSource)dialog.SnapshotImage);
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set {
                if (isBusy != value)
                {
                    isBusy = value;
                    // Notification uses the property name as a string, so a rename must update it.
                    NotifyOfPropertyChange("IsBusy");
                }
            }
        }
    }
}
