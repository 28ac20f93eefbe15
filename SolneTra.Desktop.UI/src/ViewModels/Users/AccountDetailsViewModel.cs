/*
 * Edits the logged-in user's profile image, the two previous images and the colour theme, and
 * opens dialogs to change the image, change the password and view permissions. The constructor
 * copies these values from the repository's LoggedInUser into local properties. Edits stay local
 * until GetModel writes them back onto that same User object, which OkAsync then saves through
 * UpdateUserAsync. Picking a swatch applies the theme straight away through ColourThemeHelper,
 * before OK is pressed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI.BaseClasses;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels.Permissions;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;

namespace SolneTra.Desktop.UI.ViewModels.Users
{
    class AccountDetailsViewModel : DialogBase<UserEntity>
    {
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        private readonly PermissionContainerViewModel permissions;
        /// <summary>
        /// Holds the selected theme name. It starts as the user's saved theme, so binding that same
        /// value again does not reapply it.
        /// </summary>
        private string swatch;

        public AccountDetailsViewModel(IDataRepository dataRepository, IMessagingService messagingService, PermissionContainerViewModel permissions)
        {
            DisplayCaption = false;
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.permissions = permissions;
            User = dataRepository.Users.LoggedInUser;
            ProfileImage = User.ProfileImage;
            PreviousImage1 = User.PreviousImage1;
            PreviousImage2 = User.PreviousImage2;
            Swatchs = ColourThemeHelper.GetSwtaches();
            swatch = User.ColourTheme;
        }

        /// <summary>
        /// GetModel mutates and returns the User object captured in the constructor rather than
        /// building a copy.
        /// </summary>
        public override UserEntity GetModel()
        {
            User.ProfileImage = ProfileImage;
            User.PreviousImage1 = PreviousImage1;
            User.PreviousImage2 = PreviousImage2;
            User.ColourTheme = SelectedSwatch;
            return User;
        }

        public override async Task<bool> OkAsync()
        {
            await dataRepository.Users.UpdateUserAsync(GetModel());
            return true;
        }

        public UserEntity User { get; private set; }
        public IList<string> Swatchs { get; private set; }

        public string SelectedSwatch
        {
            get { return swatch; }
            set
            {
                // The equality check skips SetSwatch when the binding re-sets the current value.
                if (swatch != value)
                {
                    swatch = value;
                    ColourThemeHelper.SetSwatch(swatch);
                }
            }
        }

        public byte[] ProfileImage { get; private set; }
        public byte[] PreviousImage1 { get; private set; }
        public byte[] PreviousImage2 { get; private set; }

        public void UpdateProfileImage()
        {
            var viewModel = new ChangeUserProfileImageViewModel(User.ProfileImage, User.PreviousImage1, User.PreviousImage2);
            var result = messagingService.DisplayDialog(viewModel, false);
            // All three arrays are copied only when the dialog returns true. Only ProfileImage
            // raises a change notification.
            if (result != null && result.Value)
            {
                ProfileImage = viewModel.ProfileImage;
                PreviousImage1 = viewModel.PreviousImage1;
                PreviousImage2 = viewModel.PreviousImage2;
                NotifyOfPropertyChange(() => ProfileImage);
            }
        }

        public void ChangePassword()
        {
            messagingService.DisplayDialog(new UpdatePasswordViewModel(dataRepository, messagingService), false);
        }

        public void ViewPermissions()
        {
            // The shared permissions view model is switched to read-only before it is shown.
            permissions.SetReadonlyState(true);
            messagingService.DisplayDialog(permissions,false);
        }
    }
}
