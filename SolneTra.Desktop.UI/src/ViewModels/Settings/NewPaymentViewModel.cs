/*
 * Runs a two-step purchase: the summary screen, then a payment screen built from it, and finally
 * stores the bought licence with its invoice. The constructor loads company details synchronously
 * and passes the country to the summary so it can settle VAT. Next and Previous swap ActiveItem
 * and flip isOnPayPalScreen, which drives the CanNext and CanPrevious guards. The payment screen
 * calls back into OrderCompleteAsync or OrderError; either way the parent closes, with true only
 * once the licence is stored.
 */
using Caliburn.Micro;
using MaterialDesignThemes.Wpf;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using System;
using System.Threading.Tasks;

namespace SolneTra.Desktop.UI.ViewModels.Settings
{
    public class NewPaymentViewModel : Screen
    {
        private readonly IDataRepository dataRepository;
        private readonly ILicenceService licenceService;
        private readonly NewPaymentSummaryViewModel summary;
        private readonly IMessagingService messagingService;
        private PayPalViewModel paypal;
        private CompanyDetailsModel companyDetails;
        private bool isOnPayPalScreen;

        public NewPaymentViewModel(IDataRepository dataRepository, ILicenceService licenceService, LicenceEntity licenceEntity, IMessagingService messagingService)
        {
            this.dataRepository = dataRepository;
            this.licenceService = licenceService;
            this.messagingService = messagingService;
            // Blocks on the settings query. companyDetails is kept because the payment screen
            // later needs the customer's name, contact details and id.
            companyDetails = dataRepository.Settings.GetCompanyDetailsAsync().Result;

            summary = new NewPaymentSummaryViewModel(dataRepository, licenceEntity, companyDetails.Country);
            
            ActiveItem = summary;
        }

        public Screen ActiveItem { get; private set; }

        /// <summary>
        /// Caliburn.Micro guard: Next is enabled only while the summary is showing.
        /// </summary>
        public bool CanNext => !isOnPayPalScreen;
        public void Next()
        {
            // A fresh payment screen is built on each Next, so going back, changing the tier or
            // users and pressing Next again gives an address built from the new values.
            paypal = new PayPalViewModel(summary, companyDetails, dataRepository.Settings.IsRunningInDevMode, dataRepository.Users.LoggedInUser.ColourTheme, this);
            ActiveItem = paypal;
            isOnPayPalScreen = true;
            NotifyOfPropertyChange(() => ActiveItem);
            NotifyOfPropertyChange(() => CanNext);
            // All three notifications are needed so the view swaps its content and re-evaluates
            // both buttons.
            NotifyOfPropertyChange(() => CanPrevious);
        }

        public bool CanPrevious => isOnPayPalScreen;
       
        public void Previous()
        {
            ActiveItem = summary; 
            isOnPayPalScreen = false;
            NotifyOfPropertyChange(() => ActiveItem);
            NotifyOfPropertyChange(() => CanNext);
            NotifyOfPropertyChange(() => CanPrevious);
        }

        public void Cancel()
        {
            if(Parent != null)
                ((Screen)Parent).TryClose(false);
        }

        public async Task OrderCompleteAsync(string visibleId, int invoiceNumber)
        {
            // A missing licence id or a non-positive invoice number shows an error, stores nothing
            // and leaves the dialog open.
            if(string.IsNullOrEmpty(visibleId) || invoiceNumber <= 0)
            {
                messagingService.ShowMessage("Failed to extract licence details from response.", DialogType.Error);
                return;
            }

            // Without a parent, nothing is stored or closed.
            if(Parent != null)
            {
                var processComplete = false;
                if(!string.IsNullOrEmpty(visibleId))
                {
                    // The licence is stored inactive, with submissions and users taken from the
                    // summary; e.g. Limited with 2 extra users gives 10 submissions and 3 users.
                    NewLicence = new LicenceEntity();
                    NewLicence.VisibleId = visibleId;
                    NewLicence.Description = summary.LicenceDescription;
                    NewLicence.Expires = summary.Expires;
                    NewLicence.LicenceType = LicenceType.VAT;
                    NewLicence.NumberOfSubmissions = GetSubmissionCount(summary.SelectedLicenceIndex);
                    NewLicence.NumberOfUsers = 1 + summary.AdditionalUsers;
                    NewLicence.IsActive = false;

                    // The suffix is "(1 additional user)" for one extra user, "(N additional
                    // users)" for more, and empty for none.
                    var addUsersString = string.Empty;
                    if(summary.AdditionalUsers == 1)
                        addUsersString = "(1 additional user)";
                    else if(summary.AdditionalUsers > 1)
                        addUsersString = string.Format("({0} additional users)", summary.AdditionalUsers);

                    var invoice = new InvoiceDetailsEntity();
                    invoice.DateOfIssue = DateTime.Now.Date;
                    invoice.Description = "MTD SolneTra licence " + addUsersString;
                    invoice.SubDescription = summary.LicenceDescription;
                    invoice.LicenceKey = visibleId;
                    invoice.InvoiceNumber = invoiceNumber;
                    // Amounts come from the summary as last calculated. Gross is the total due,
                    // and both item and net are the pre-VAT net.
                    invoice.GrossAmount = summary.TotalDue;
                    invoice.ItemAmount = summary.Net;
                    invoice.NetAmount = summary.Net;
                    invoice.VATAmount = summary.VAT;
                    invoice.VATRate = 20.00m;

                    // processComplete becomes true only after the insert finishes. If the insert
                    // throws, TryClose is not reached and the dialog stays open.
                    await licenceService.InsertLicenceAsync(NewLicence, invoice).ConfigureAwait(false);
                    processComplete = true;
                }
                ((Screen)Parent).TryClose(processComplete);
            }
        }

        /// <summary>
        /// Shows the message, then closes the parent with false; without a parent neither happens.
        /// </summary>
        public void OrderError(string message)
        {
            if(Parent != null)
            {
                messagingService.ShowMessage(message, DialogType.Error);
                ((Screen)Parent).TryClose(false);
            }
        }

        /// <summary>
        /// Stays null unless an order completes and its licence is built.
        /// </summary>
        public LicenceEntity NewLicence { get; private set; }

        /// <summary>
        /// Inverse of the summary's GetLicenceIndex. Index 1 gives 10 submissions and index 2 gives
        /// -1, which that method reads back as Unlimited. Any other index gives 1.
        /// </summary>
        private int GetSubmissionCount(int index)
        {
            switch(index)
            {
                case 1:
                    return 10;
                case 2:
                    return -1;
                default:
                    return 1;
            }
        }
    }
}
