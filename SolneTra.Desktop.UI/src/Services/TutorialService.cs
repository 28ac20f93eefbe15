/*
 * Runs a guided tour of on-screen tips for the home, client, VAT and submissions sections.
 * InitialiseUserTutorialUIAsync builds one queue of tip events per section from the user's
 * settings. It leaves out tips already recorded as displayed and tips for features the user lacks
 * permission for, and it chains each tip to the next by id. DisplayTutorialTipsForSectionAsync
 * makes one queue current and publishes its first tip. DisplayNextTutorialTipAsync and
 * CloseCurrentTip then record tips as displayed and remove them from that queue. Initialisation
 * has to come first, because the other methods read the lists it creates; SkipTutorial empties
 * them all.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using SolneTra.Common.UI.Events;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels.Tutorial;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Desktop.UI.Services
{
    /// <summary>
    /// MEF exports this class as the ITutorialService implementation and fills in its dependencies
    /// through the importing constructor.
    /// </summary>
    [Export(typeof(ITutorialService))]
    class TutorialService : ITutorialService
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IPermissionService permissionService;
        private readonly IDataRepository dataRepository;

        /// <summary>
        /// The integer value of each member is the tip id saved to and read from the
        /// displayed-tutorials setting. Reordering or inserting members therefore changes which
        /// saved ids match which tip.
        /// </summary>
        private enum HelpScreensId
        {
            HomeCreateClient,
            HomeClientView,
            HomeFeedback,
            HomeSettings,
            HomeUserProfile,

            ClientHomeButton,
            ClientDetails,
            ClientDelete,
            ClientToolbar,
            ClientMoreActions,
            ClientHmrcVatPeriods,

            VatImport,
            VatFinalise,
            VatPrint,
            VatBack,

            SubmissionsPending,
            SubmissionsSent
        }

        //Home Screen tips 
        private readonly List<string> createClient = new List<string>
        {
            "Hover over the + button to display the list of client types",
            "Currently there are 3 types, 'Sole Trade, 'Partnership' & 'Limited Company', as HMRC expands on their MTD vision, different client types will be added",
            "Different client types may be used to produce the same submission type (for example the 3 current client types are all considered as a 'Business' and each type can be used to create a VAT submission" 
        };

        /// <summary>
        /// Each of these string lists is the bullet text for one tip. InitialiseUserTutorialUIAsync
        /// passes it to a BasicListViewModel together with a title.
        /// </summary>
        private readonly List<string> clientView = new List<string>
        {
            "Use the search box to filter the client view based on the entered text",
            "Change how the clients are listed and displayed by switching between different views",
            "The more actions button has additional practice actions like ‘VAT Bulk Import’"
        };

        private readonly List<string> homeFeedback = new List<string>
        {
            "Resource and help on using MTD SolneTra",
            "Send us feedback about your experience using the product or suggest new functionality you would like to see",
            "Report any defects or issue you may have experienced while using the software"
        };

        private readonly List<string> homeSettings = new List<string>
        {
            "Update the system settings. This includes creating new users and roles, security settings and licensing"
        };

        private readonly List<string> homeUserProfile = new List<string>
        {
            "Update your account settings. This includes changing your password, theme colour and  profile image",
        };

        //Client Details Tips
        private readonly List<string> clientHomeButton = new List<string>
        {
            "Navigate back to the home screen containing the main client list"
        };

        private readonly List<string> clientDetails = new List<string>()
        {
            "Displays the basic contact details for the currently selected client",
            "You can amend the details by clicking the ‘Edit’ button"
        };

        private readonly List<string> clientDelete = new List<string>()
        {
            "Delete the current client. The client will no longer appear in the client searches but still exists on the system"
        };

        private readonly List<string> clientToolbar = new List<string>()
        {
            "View VAT related details for the current client",
            "View all submission attempts for the current client",
            "View any payments made to HMRC or liabilities for the current client"
        };

        private readonly List<string> clientMoreActions = new List<string>()
        {
            "More client actions available from the drop-down menu"
        };

        private readonly List<string> clientHmrcVatPeriods = new List<string>()
        {
            "VAT Periods are pre-populated from HMRC records",
            "Click on the VAT obligation to view the related details",
            "Right click to display a context menu with additional actions",
        };

        //VAT Screen Tips
        private readonly List<string> vatImport = new List<string>()
        {
            "Import period details from multiple sources",
            "Clicking the Import button will display the available import providers"
        };

        private readonly List<string> vatFinalise = new List<string>()
        {
            "Once the data entry is complete, finalise the VAT period in preparation to submit to HMRC",
            "When a VAT period is finalised, it becomes read-only",
            "Finalised periods can be sent to HMRC directly or left in a pending state for submission at a later date",
            "Pending submissions will appear under the ‘Submission’ tab"
        };

        private readonly List<string> vatPrint = new List<string>()
        {
            "Print the current VAT period",
            "With the preview screen displayed, you can save as PDF or create a hard copy by sending to a physical printer"
        };

        private readonly List<string> vatBack = new List<string>()
        {
            "Navigate back to the main VAT periods list"
        };

        //Submissions Screen Tips
        private readonly List<string> submissionsPending = new List<string>()
        {
            "A list of any finalised VAT periods awaiting submission to HMRC",
            "Select a pending submission to view the details to be sent top HMRC",
            "You can reset a pending submission by selecting the submission and clicking the ‘Reset HMRC status’ button",
            "Tick the submissions you wish to submit to HMRC and click the submit button"
        };

        private readonly List<string> submissionsSent = new List<string>()
        {
            "A list of submissions previously sent to HMRC via the application",
            "Select a submission to view the details sent top HMRC and the response received by HMRC"
        };

        /// <summary>
        /// Refers to the same list object as the section queue last chosen by
        /// DisplayTutorialTipsForSectionAsync, so removing through this field also shrinks that
        /// section's queue.
        /// </summary>
        private List<ShowTutorialTipEvent> currentTipsShowing;
        /// <summary>
        /// Per-section queues in display order, null until InitialiseUserTutorialUIAsync runs.
        /// </summary>
        private List<ShowTutorialTipEvent> homeTipsToShow;
        private List<ShowTutorialTipEvent> clientTipsToShow;
        private List<ShowTutorialTipEvent> vatTipsToShow;
        private List<ShowTutorialTipEvent> submissionsTipsToShow;


        [ImportingConstructor]
        public TutorialService(IEventAggregator eventAggregator, IPermissionService permissionService, IDataRepository dataRepository)
        {
            this.eventAggregator = eventAggregator;
            this.permissionService = permissionService;
            this.dataRepository = dataRepository;
        }

        public async Task InitialiseUserTutorialUIAsync(int userId)
        {
            // The set of tips already shown is read before the queues are rebuilt, and every check
            // below tests membership in it.
            var displayedTips = await this.dataRepository.Settings.UserSettings.GetDisplayedTutorialsAsync();

            // The queues are recreated on every call, which discards earlier progress. They exist
            // even when the tutorial is off, so later calls see empty lists rather than null.
            this.homeTipsToShow = new List<ShowTutorialTipEvent>();
            this.clientTipsToShow = new List<ShowTutorialTipEvent>();
            this.vatTipsToShow = new List<ShowTutorialTipEvent>();

            this.submissionsTipsToShow = new List<ShowTutorialTipEvent>();

            // When the user's setting turns the tutorial off, every queue stays empty and no tip
            // is ever published.
            if (await this.dataRepository.Settings.UserSettings.DoTutorialAsync())
            {
                #region Home Screen Tips

                // Tips go in back to front. Each is inserted at index 0, and GetNextId runs first
                // as a constructor argument, so it returns the id of the tip then at the front,
                // which becomes this tip's successor. UserProfile goes in first with no successor,
                // Settings then points to UserProfile, and so on, giving the order CreateClient,
                // ClientView, Feedback, Settings, UserProfile.
                if (!displayedTips.Contains((int) HelpScreensId.HomeUserProfile))
                    this.homeTipsToShow.Insert(0, new ShowTutorialTipEvent((int) HelpScreensId.HomeUserProfile,
                        new Thickness(0, 25, 219, 0), VerticalAlignment.Top, HorizontalAlignment.Right,
                        new BasicListViewModel("User profile", this.homeUserProfile),
                        GetNextId(TutorialSections.Home)));

                // Only users with access to system settings get this tip. When it is left out,
                // Feedback links straight to UserProfile, because GetNextId reads whatever is at
                // the front at that moment.
                if (this.permissionService.HasPermission(SolneTraPermission.CanAccessSystemSettings) &&
                    !displayedTips.Contains((int) HelpScreensId.HomeSettings))
                    this.homeTipsToShow.Insert(0, new ShowTutorialTipEvent((int) HelpScreensId.HomeSettings,
                        new Thickness(0, 25, 173, 0), VerticalAlignment.Top, HorizontalAlignment.Right,
                        new BasicListViewModel("System Settings", this.homeSettings),
                        GetNextId(TutorialSections.Home)));

                if (!displayedTips.Contains((int) HelpScreensId.HomeFeedback))
                    this.homeTipsToShow.Insert(0, new ShowTutorialTipEvent((int) HelpScreensId.HomeFeedback,
                        new Thickness(0, 25, 127, 0), VerticalAlignment.Top, HorizontalAlignment.Right,
                        new BasicListViewModel("Help & Feedback", this.homeFeedback),
                        GetNextId(TutorialSections.Home)));

                // The Thickness and alignment values set each tip's margin and anchoring within
                // the screen.
                if (!displayedTips.Contains((int) HelpScreensId.HomeClientView))
                    this.homeTipsToShow.Insert(0, new ShowTutorialTipEvent((int) HelpScreensId.HomeClientView,
                        new Thickness(600, 80, 0, 0), VerticalAlignment.Top, HorizontalAlignment.Left,
                        new BasicListViewModel("Client search", this.clientView),
                        GetNextId(TutorialSections.Home)));

                // Without create-client permission, or once this tip has been shown, the home
                // queue starts at ClientView instead.
                if (this.permissionService.HasPermission(SolneTraPermission.CanCreateClient) &&
                    !displayedTips.Contains((int) HelpScreensId.HomeCreateClient))
                    this.homeTipsToShow.Insert(0, new ShowTutorialTipEvent((int) HelpScreensId.HomeCreateClient,
                        new Thickness(40, 0, 0, 90), VerticalAlignment.Bottom, HorizontalAlignment.Left,
                        new BasicListViewModel("Create client", this.createClient),
                        GetNextId(TutorialSections.Home), false));

                #endregion

                #region Client Screen Tips

                // The client queue ends up in the order HomeButton, Details, Delete, Toolbar,
                // MoreActions, HmrcVatPeriods. A tip already shown simply drops out, and its
                // neighbours link to each other.
                if (!displayedTips.Contains((int) HelpScreensId.ClientHmrcVatPeriods))
                    this.clientTipsToShow.Insert(0, new ShowTutorialTipEvent((int) HelpScreensId.ClientHmrcVatPeriods,
                        new Thickness(710, 250, 0, 0), VerticalAlignment.Top, HorizontalAlignment.Left,
                        new BasicListViewModel("HMRC VAT Periods", this.clientHmrcVatPeriods),
                        GetNextId(TutorialSections.Client)));

                if (!displayedTips.Contains((int) HelpScreensId.ClientMoreActions))
                    this.clientTipsToShow.Insert(0, new ShowTutorialTipEvent((int) HelpScreensId.ClientMoreActions,
                        new Thickness(0, 70, 0, 0), VerticalAlignment.Top, HorizontalAlignment.Right,
                        new BasicListViewModel("More actions", this.clientMoreActions),
                        GetNextId(TutorialSections.Client)));

                if (!displayedTips.Contains((int) HelpScreensId.ClientToolbar))
                    this.clientTipsToShow.Insert(0, new ShowTutorialTipEvent((int) HelpScreensId.ClientToolbar,
                        new Thickness(440, 90, 0, 0), VerticalAlignment.Top, HorizontalAlignment.Left,
                        new BasicListViewModel("Client toolbar", this.clientToolbar),
                        GetNextId(TutorialSections.Client)));

                if (!displayedTips.Contains((int)HelpScreensId.ClientDelete))
                    this.clientTipsToShow.Insert(0, new ShowTutorialTipEvent((int) HelpScreensId.ClientDelete,
                        new Thickness(295, 0, 0, 50), VerticalAlignment.Bottom, HorizontalAlignment.Left,
                        new BasicListViewModel("Delete client", this.clientDelete),
                        GetNextId(TutorialSections.Client), false));

                if (!displayedTips.Contains((int) HelpScreensId.ClientDetails))
                    this.clientTipsToShow.Insert(0, new ShowTutorialTipEvent((int) HelpScreensId.ClientDetails,
                        new Thickness(120, 390, 0, 0), VerticalAlignment.Top, HorizontalAlignment.Left,
                        new BasicListViewModel("Client details", this.clientDetails),
                        GetNextId(TutorialSections.Client)));

                if (!displayedTips.Contains((int) HelpScreensId.ClientHomeButton))
                    this.clientTipsToShow.Insert(0, new ShowTutorialTipEvent((int)HelpScreensId.ClientHomeButton,
                        new Thickness(48, 75, 0, 0), VerticalAlignment.Top, HorizontalAlignment.Left,
                        new BasicListViewModel("Home button", this.clientHomeButton),
                        GetNextId(TutorialSections.Client)));

                #endregion

                #region VAT Screen Tips

                // The VAT queue ends up in the order Import, Finalise, Print, Back.
                if (!displayedTips.Contains((int) HelpScreensId.VatBack))
                    this.vatTipsToShow.Insert(0, new ShowTutorialTipEvent((int) HelpScreensId.VatBack,
                        new Thickness(460, 545, 0, 0), VerticalAlignment.Top, HorizontalAlignment.Left,
                        new BasicListViewModel("Back to summary", this.vatBack),
                        GetNextId(TutorialSections.Vat), false));

                if (!displayedTips.Contains((int) HelpScreensId.VatPrint))
                    this.vatTipsToShow.Insert(0, new ShowTutorialTipEvent((int) HelpScreensId.VatPrint,
                        new Thickness(585, 500, 0, 0), VerticalAlignment.Top, HorizontalAlignment.Left,
                        new BasicListViewModel("Print", this.vatPrint),
                        GetNextId(TutorialSections.Vat), false));

                if (!displayedTips.Contains((int) HelpScreensId.VatFinalise))
                    this.vatTipsToShow.Insert(0, new ShowTutorialTipEvent((int) HelpScreensId.VatFinalise,
                        new Thickness(870, 415, 0, 0), VerticalAlignment.Top, HorizontalAlignment.Left,
                        new BasicListViewModel("Finalise period", this.vatFinalise),
                        GetNextId(TutorialSections.Vat), false));

                if (!displayedTips.Contains((int) HelpScreensId.VatImport))
                    this.vatTipsToShow.Insert(0, new ShowTutorialTipEvent((int) HelpScreensId.VatImport,
                        new Thickness(900, 230, 0, 0), VerticalAlignment.Top, HorizontalAlignment.Left,
                        new BasicListViewModel("Import period details", this.vatImport),
                        GetNextId(TutorialSections.Vat)));

#endregion

                #region Submissions Screen Tips

                // The submissions queue ends up with Pending first, then Sent.
                if (!displayedTips.Contains((int)HelpScreensId.SubmissionsSent))
                    this.submissionsTipsToShow.Insert(0, new ShowTutorialTipEvent((int)HelpScreensId.SubmissionsSent,
                        new Thickness(530, 425, 0, 0), VerticalAlignment.Top, HorizontalAlignment.Left,
                        new BasicListViewModel("Previous submissions", this.submissionsSent),
                        GetNextId(TutorialSections.Submissions)));

                if (!displayedTips.Contains((int)HelpScreensId.SubmissionsPending))
                    this.submissionsTipsToShow.Insert(0, new ShowTutorialTipEvent((int)HelpScreensId.SubmissionsPending,
                        new Thickness(570, 185, 0, 0), VerticalAlignment.Top, HorizontalAlignment.Left,
                        new BasicListViewModel("Pending submission", this.submissionsPending),
                        GetNextId(TutorialSections.Submissions)));

#endregion
            }
        }

        /// <summary>
        /// Points currentTipsShowing at the section's queue and publishes only its first tip. Later
        /// tips come through DisplayNextTutorialTipAsync. A section not handled by the switch
        /// leaves currentTipsShowing on whatever list it held before.
        /// </summary>
        public async Task DisplayTutorialTipsForSectionAsync(TutorialSections section, int yOffset = 0)
        {
            ShowTutorialTipEvent nextTip = null;

            switch (section)
            {
                case TutorialSections.Home:
                    this.currentTipsShowing = this.homeTipsToShow;
                    break;
                case TutorialSections.Client:
                    this.currentTipsShowing = this.clientTipsToShow;
                    break;
                case TutorialSections.Vat:
                    this.currentTipsShowing = this.vatTipsToShow;
                    break;
                case TutorialSections.Submissions:
                    this.currentTipsShowing = this.submissionsTipsToShow;
                    break;
            }

            // The queue is null before initialisation and empty once every tip is shown or the
            // tutorial is off; in both cases nothing is published.
            if (this.currentTipsShowing != null && this.currentTipsShowing.Any())
            {
                nextTip = this.currentTipsShowing.First();
            }

            if (nextTip != null)
            {
                // YOffset is set only on this first tip. Tips published later through
                // DisplayNextTutorialTipAsync keep whatever YOffset they already hold.
                nextTip.YOffset = yOffset;
                await this.eventAggregator.PublishOnUIThreadAsync(nextTip);
            }
        }
        

        //Load the next user interface tip inbedded in the most recently displayed tip 
        public async Task DisplayNextTutorialTipAsync(int tipId)
        {
            // tipId is the id of the tip to show next. The queued tip whose NextTipId equals it is
            // the one being left, so that tip is recorded and removed before the tip with this id
            // is published. With the home order, passing ClientView's id retires CreateClient and
            // shows ClientView. Before any section is displayed, currentTipsShowing is null and
            // the call does nothing.
            if (this.currentTipsShowing != null)
            {
                var currentTip =
                    this.currentTipsShowing.FirstOrDefault(x => x.NextTipId != null && x.NextTipId==tipId);

                if (currentTip != null)
                {
                    // The setting is saved before the tip is removed, so if the save throws, the
                    // tip stays queued.
                    await this.dataRepository.Settings.UserSettings.SetTutorialAsDisplayedAsync(currentTip.Id);
                    this.currentTipsShowing.Remove(currentTip);
                }

                // If no queued tip has this id, nothing is published and the tour stops.
                var nextTip = this.currentTipsShowing.FirstOrDefault(x => x.Id == tipId);

                if (nextTip != null)
                {
                    await this.eventAggregator.PublishOnUIThreadAsync(nextTip);
                }
            }
        }

        /// <summary>
        /// Publishes an event built with the parameterless constructor instead of one of the queued
        /// tips.
        /// </summary>
        public async Task HideTutorialTips()
        {
            await
                this.eventAggregator.PublishOnUIThreadAsync(new ShowTutorialTipEvent());
        }

        /// <summary>
        /// Saves the skip choice first, then empties every queue. Because currentTipsShowing shares
        /// its list with one section, that list is simply cleared twice. The null-conditional calls
        /// let this run before initialisation. The lists are emptied rather than nulled, so later
        /// section displays find nothing to show until the next initialisation.
        /// </summary>
        public async Task SkipTutorial()
        {
            await this.dataRepository.Settings.UserSettings.SetSkipTutorialAsync();
            
            this.currentTipsShowing?.Clear();
            this.homeTipsToShow?.Clear();
            this.clientTipsToShow?.Clear();
            this.vatTipsToShow?.Clear();
            this.submissionsTipsToShow?.Clear();
        }

        /// <summary>
        /// Records the tip as displayed and removes it from the current queue, but publishes no
        /// successor, unlike DisplayNextTutorialTipAsync.
        /// </summary>
        public async Task CloseCurrentTip(int id)
        {
            try
            {
                // The id is recorded even when it is not in the current queue.
                await this.dataRepository.Settings.UserSettings.SetTutorialAsDisplayedAsync(id);

                var currentTip = this.currentTipsShowing.FirstOrDefault(x => x.Id == id);

                if (currentTip != null)
                {
                    this.currentTipsShowing.Remove(currentTip);
                }
            }
            catch(Exception ex)
            {
               // Any exception from saving or from the queue lookup is caught here and its message
               // shown in a message box instead of propagating.
               MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the id of the tip at the front of the section's queue, or null when that queue
        /// is empty or the section is not handled. It reads the lists directly, so it relies on
        /// InitialiseUserTutorialUIAsync having created them first.
        /// </summary>
        private int? GetNextId(TutorialSections section)
        {
            switch (section)
            {
                case TutorialSections.Home:
                    if (this.homeTipsToShow.Any())
                    {
                        return this.homeTipsToShow.First().Id;
                    }
                    break;
                case TutorialSections.Client:
                    if (this.clientTipsToShow.Any())
                    {
                        return this.clientTipsToShow.First().Id;
                    }
                    break;
                case TutorialSections.Vat:
                    if (this.vatTipsToShow.Any())
                    {
                        return this.vatTipsToShow.First().Id;
                    }
                    break;
                case TutorialSections.Submissions:
                    if (this.submissionsTipsToShow.Any())
                    {
                        return this.submissionsTipsToShow.First().Id;
                    }
                    break;
            }

            return null;
        }
    }
}
