/*
 * Collects a new user's display name, email, role and colour theme, then stores the user as
 * pending and mails an activation key. The caller supplies the role list, and the first role is
 * preselected. ProfileName and Email drive the CanSaveAsync guard that enables saving. SaveAsync
 * checks the email, builds and stores the user, mails the plain key and closes the hosting parent
 * screen with a true result. Any failure is shown through the messaging service and leaves the
 * dialog open, while Cancel closes the parent with false.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SolneTra.Desktop.UI.ViewModels.Settings
{
    class CreateNewUserViewModel : Screen
    {
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        private readonly IMailManager mailManager;
        private byte[] profileImage;
        private string profileName;
        private string email;

        public CreateNewUserViewModel(IDataRepository dataRepository, IMessagingService messagingService, IMailManager mailManager, List<RoleEntity> roles)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.mailManager = mailManager;

            this.Swatchs = ColourThemeHelper.GetSwtaches();
            this.SelectedSwatch = "Blue";
            this.Roles = roles;
            // With an empty role list SelectedRole stays null.
            if (this.Roles.Any())
            {
                this.SelectedRole = this.Roles.First();
            }
        }

        public List<RoleEntity> Roles { get; set; }

        public RoleEntity SelectedRole { get; set; }

        public IList<string> Swatchs { get; private set; }

        public string SelectedSwatch { get; set; }

        public string ProfileName
        {
            get
            {
                return this.profileName;
            }

            set
            {
                if (this.profileName != value)
                {
                    this.profileName = value;
                    NotifyOfPropertyChange(() => ProfileName);
                    // Both text setters also raise CanSaveAsync, so Caliburn re-evaluates the
                    // guard for SaveAsync whenever either field changes.
                    NotifyOfPropertyChange(() => CanSaveAsync);
                }
            }
        }

        public string Email
        {
            get
            {
                return this.email;
            }

            set
            {
                if (this.email != value)
                {
                    this.email = value;
                    NotifyOfPropertyChange(() => Email);
                    NotifyOfPropertyChange(() => CanSaveAsync);
                }
            }
        }

        /// <summary>
        /// Only null and empty are rejected, so a name or email made of spaces counts as filled.
        /// </summary>
        public bool CanSaveAsync => !string.IsNullOrEmpty(this.ProfileName) && !string.IsNullOrEmpty(this.Email);

        public void Cancel()
        {
            (this.Parent as Screen)?.TryClose(false);
        }

        public async Task SaveAsync()
        {
            try
            {
                // A used email throws into the catch below, so the message is shown and nothing is
                // stored or mailed.
                if (await this.dataRepository.Users.IsEmailAlreadyUsed(this.Email))
                {
                    throw new InvalidOperationException("The email address is already used for a different account");
                }

                // The eight-character key is mailed as it is, while the user keeps only its hash.
                string verificationKey = SolneTraFunctions.GetUniqueKey(8);

                // A role Id of -1 is stored as a null RoleId, and the account starts as Pending.
                var user = new UserEntity
                {
                    GlobalId = Guid.NewGuid(),
                    AccountStatus = Domain.AccountStatus.Pending,
                    ColourTheme = SelectedSwatch,
                    DisplayName = ProfileName,
                    Email = Email,
                    RoleId = this.SelectedRole.Id == -1 ? null : (int?)this.SelectedRole.Id,
                    VerificationCode = SolneTraFunctions.HashString(verificationKey)
                };

                // The user is stored before the mail is sent, so if mailing throws, the user
                // already exists and the dialog stays open.
                await this.dataRepository.Users.AddNewUserAsync(user);

                await this.mailManager.MailActivationCodeAsync(user.Email, user.DisplayName, verificationKey);

                // True is passed as the dialog result here, as against false from Cancel.
                if (this.Parent is Screen screen)
                {
                    screen.TryClose(true);
                }
            }
            catch (Exception ex)
            {
                this.messagingService.DisplayException(ex);
            }
        }

        public byte[] ProfileImage
        {
            get
            {
                return this.profileImage;
            }

            set
            {
                this.profileImage = value; 
                NotifyOfPropertyChange(() => ProfileImage);
            }
        }
    }
}
