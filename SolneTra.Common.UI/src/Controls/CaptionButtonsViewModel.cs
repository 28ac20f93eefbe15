/*
 * Supplies Visibility values for the settings and account caption buttons from the permission
 * service. Both getters compute their result on every read, so the view model subscribes to the
 * event aggregator in its constructor and raises change notifications when a
 * UserPermissionsLoadedEvent arrives, making bindings read the getters again.
 */
using System.Windows;
using Caliburn.Micro;
using SolneTra.Common.UI.Events;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Common.UI.Controls
{
    public class CaptionButtonsViewModel : Screen,
      IHandle<UserPermissionsLoadedEvent>
    {
        /// <summary>
        /// Resolved once at construction; if IoC returns null, both buttons stay collapsed.
        /// </summary>
        private readonly IPermissionService permissionService;

        public CaptionButtonsViewModel()
        {
            permissionService = IoC.Get<IPermissionService>();
            IoC.Get<IEventAggregator>().Subscribe(this);
        }

        public Visibility CanDisplaySettings
        {
            get
            {
                // Visible only when the service exists and grants CanAccessSystemSettings.
                return permissionService != null && permissionService.HasPermission(SolneTraPermission.CanAccessSystemSettings) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility CanDisplayAccount
        {
            get
            {
                // Collapsed for the anonymous role, so the account button appears only after a
                // non-anonymous user is known.
                return permissionService != null && !permissionService.IsAnonymousRole ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Nothing is cached, so raising the notifications is enough for bindings to pick up the
        /// new permission state.
        /// </summary>
        public void Handle(UserPermissionsLoadedEvent message)
        {
            // Both the settings and the account visibility are refreshed here.
            NotifyOfPropertyChange(() => CanDisplaySettings);
            NotifyOfPropertyChange(() => CanDisplayAccount);
        }
    }
}
