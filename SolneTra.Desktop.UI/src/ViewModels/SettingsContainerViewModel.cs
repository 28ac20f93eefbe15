/*
 * Hosts the settings tabs found through MEF and switches between them by TabId, letting the user
 * open only the tabs their permissions allow. The constructor opens the first permitted tab on a
 * background task. Every switch or deactivation first awaits SaveDetailsAsync on the tab being
 * left, so its edits are saved before another tab replaces it. SelectedIndex and ActiveItem change
 * together and are announced so the view's tab list and content stay aligned.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Desktop.UI.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SolneTra.Desktop.UI.ViewModels.Settings;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain;
using MaterialDesignThemes.Wpf;

namespace SolneTra.Desktop.UI.ViewModels.Settings
{
    [Export(typeof(SettingsContainerViewModel))]
    internal class SettingsContainerViewModel : Screen
    {
        private readonly IScreenNavigationService screenNavigationService;
        private readonly IPermissionService permissionService;
        private readonly List<ISettingTab> items;
        private readonly ILogger logger;

        /// <summary>The permission each tab needs, by TabId; the payment history goes with the licence tab.</summary>
        private static readonly SolneTraPermission[] TabPermissions =
        {
            SolneTraPermission.CanAccessGeneralSettings, SolneTraPermission.CanAccessDataSettings, SolneTraPermission.CanAccessPermissionSettings,
            SolneTraPermission.CanAccessLicenceSettings, SolneTraPermission.CanAccessLicenceSettings
        };

        [ImportingConstructor]
        public SettingsContainerViewModel([ImportMany(typeof(ISettingTab))] IEnumerable<ISettingTab> items, IPermissionService permissionService, IScreenNavigationService screenNavigationService, ILogger logger)
        {
            this.screenNavigationService = screenNavigationService;
            this.permissionService = permissionService;
            // A copy is kept, so lookups by TabId run over a fixed list.
            this.items = new List<ISettingTab>(items);
            this.logger = logger;

            // When the user may open no tab, nothing is activated and ActiveItem stays null.
            var displayScreen = GetScreenToDisplay();
            if(displayScreen.HasValue)
            {
                // A constructor cannot await, so the first activation runs unawaited and
                // ActiveItem is set some time after construction.
                Task.Run(async () =>
                {
                    await SetActiveItemAsync(displayScreen.Value);
                });
            }
        }

        /// <summary>
        /// Saves the tab on show whenever the container is deactivated, whether or not it is
        /// closing.
        /// </summary>
        protected async override void OnDeactivate(bool close)
        {
            if(ActiveItem != null)
            {
                await ((ISettingTab)ActiveItem).SaveDetailsAsync();
            }
        }

        public async Task GoBackAsync()
        {
            await screenNavigationService.NavigateToHomeViewAsync();
        }

        public int SelectedIndex { get; set; }

        /// <summary>
        /// The index must be 0 to 4, the bounds of TabPermissions, and a tab with that TabId must
        /// have been imported, or First throws.
        /// </summary>
        public async Task SetActiveItemAsync(int index)
        {
            logger.Info("In SetActiveItemAsync");
            // The view's tab list offers every tab: a tab the user's role does not allow is refused
            // and the list set back to the tab shown.
            if (!permissionService.HasPermission(TabPermissions[index]))
            {
                NotifyOfPropertyChange(() => SelectedIndex);
                return;
            }
            // The tab being left is saved before the switch, even when the same tab is chosen
            // again.
            if(ActiveItem != null)
            {
                await ((ISettingTab)ActiveItem).SaveDetailsAsync();
            }

            SelectedIndex = index;

            // The as-cast gives null for a tab that is not a Screen, and the logging line below
            // would then fail on the cast back.
            ActiveItem = items.First(x => x.TabId == index) as Screen;

            logger.Info("SelectedIndex = {0}", index);
            logger.Info("ActiveItem = {0}", ((ISettingTab)ActiveItem).TabId);

            NotifyOfPropertyChange(() => SelectedIndex);
            NotifyOfPropertyChange(() => ActiveItem);
            NotifyOfPropertyChange(() => UseFixedWith);

            logger.Info("Out SetActiveItemAsync");
        }

        public Screen ActiveItem { get; private set; }

        /// <summary>
        /// Tabs 0 and 1 use free width and every other tab uses fixed width. The value depends on
        /// SelectedIndex, so a change is raised on each switch.
        /// </summary>
        public bool UseFixedWith => SelectedIndex != 0 && SelectedIndex != 1;

        /// <summary>
        /// Checks permissions in tab order and returns the first allowed tab from 0 to 3. The
        /// payments tab, 4, is never opened first, and null means no tab is allowed.
        /// </summary>
        private int? GetScreenToDisplay()
        {
            if(permissionService.HasPermission(SolneTraPermission.CanAccessGeneralSettings))
            {
                return 0;
            }
            if(permissionService.HasPermission(SolneTraPermission.CanAccessDataSettings))
            {
                return 1;
            }
            if(permissionService.HasPermission(SolneTraPermission.CanAccessPermissionSettings))
            {
                return 2;
            }
            if(permissionService.HasPermission(SolneTraPermission.CanAccessLicenceSettings))
            {
                return 3;
            }
           
            return null;
        }
    }
}
