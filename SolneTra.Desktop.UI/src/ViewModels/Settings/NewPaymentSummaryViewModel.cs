/*
 * Prices a licence order from a chosen tier and a number of extra users, and keeps the net, VAT
 * and total in step for the view. The constructor first decides from the country whether VAT is
 * added. It then reads the starting tier, users and expiry from the current licence or the
 * repository, and prices the tier. Changing the tier, adding a user or removing a user each end in
 * CalculateAmounts, which derives the three totals from LicenceAmount and AdditionalUserAmount.
 */
using Caliburn.Micro;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;
using System;
using System.Linq;

namespace SolneTra.Desktop.UI.ViewModels.Settings
{
    internal class NewPaymentSummaryViewModel : Screen
    {
        private readonly IDataRepository dataRepository;
        private int selectedLicenceIndex;
        private int additionalUsers;
        /// <summary>
        /// When true, the ...VATPrice and AdditionalUserPrice amounts are charged with 20 percent
        /// VAT added. When false, the ...IncVAT amounts are charged and VAT is zero.
        /// </summary>
        private bool doVat = true;

        public NewPaymentSummaryViewModel(IDataRepository dataRepository, LicenceEntity licenceEntity, string coutryCode)
            :base()
        {
            this.dataRepository = dataRepository;

            // A null or empty country keeps VAT on; any other country name except "united
            // kingdom", compared in lower case, turns it off. This must run before
            // SetInitialValues, because the AdditionalUsers setter reads doVat to price the users.
            if(!string.IsNullOrEmpty(coutryCode) && coutryCode.ToLower() != "united kingdom")
            {
                doVat = false;
            }

            SetInitialValues(licenceEntity);
            // Needed because selectedLicenceIndex starts at 0 and the setter ignores an unchanged
            // value, so a starting tier of 0 would otherwise leave LicenceAmount at zero.
            SetLicenceAmount();
        }

        public int SelectedLicenceIndex
        {
            get => selectedLicenceIndex;
            set
            {
                // Only a real change reprices the tier, which also recalculates the totals.
                if(selectedLicenceIndex != value)
                {
                    selectedLicenceIndex = value;
                    SetLicenceAmount();
                }
            }
        }

        public int AdditionalUsers
        {
            get => additionalUsers;
            private set
            {
                // The comparison happens before clamping, so a negative value still gets through
                // and is stored as 0. The user amount is the count times the per-user price of the
                // active price set, e.g. 2 users at 25.00 give 50.00.
                if(additionalUsers != value)
                {
                    additionalUsers = value;
                    if(additionalUsers < 0)
                    {
                        additionalUsers = 0;
                    }
                    AdditionalUserAmount = doVat ? additionalUsers * AdditionalUserPrice : additionalUsers * AdditionalUserPriceIncVAT;
                    NotifyOfPropertyChange(() => AdditionalUserAmount);
                    NotifyOfPropertyChange(() => AdditionalUsers);
                }
            }
        }

        public bool DoVAT => doVat;

        public string LicenceDescription { get; private set; }

        public decimal LicenceAmount { get; private set; }
        public decimal AdditionalUserAmount { get; private set; }

        public decimal Net { get; private set; }
        public decimal VAT { get; private set; }
        public decimal TotalDue { get; private set; }
        public DateTime Expires { get; private set; }
        private static readonly decimal IndiviualVATPrice = 20.83m;
        private static readonly decimal LimitedVATPrice = 62.50m;
        private static readonly decimal UnlimitedVATPrice = 133.33m;
        private static readonly decimal AdditionalUserPrice = 25.00m;

        private static readonly decimal IndiviualVATPriceIncVAT = 20.00m;
        private static readonly decimal LimitedVATPriceIncVAT = 70.00m;
        private static readonly decimal UnlimitedVATPriceIncVAT = 150.00m;
        private static readonly decimal AdditionalUserPriceIncVAT = 30.00m;
        
        private static readonly decimal VATRate = 0.2m;

        /// <summary>
        /// Caps the extra users at 10. The setter only updates AdditionalUserAmount, so the totals
        /// are recalculated here.
        /// </summary>
        public void AddUser()
        {
            if(AdditionalUsers < 10)
            {
                AdditionalUsers += 1;
                CalculateAmounts();
            }
        }

        /// <summary>
        /// Never goes below zero, and each step recalculates the totals.
        /// </summary>
        public void RemoveUser()
        {
            if(AdditionalUsers > 0)
            {
                AdditionalUsers -= 1;
                CalculateAmounts();
            }
        }

        public void Cancel()
        {
            if(Parent != null)
                ((Screen)Parent).TryClose(false);
        }

        /// <summary>
        /// Indexes 0, 1 and 2 select the tier. Any other index keeps the previous amount and
        /// description but still notifies and recalculates.
        /// </summary>
        public void SetLicenceAmount()
        {
            switch(selectedLicenceIndex)
            {                
                case 0:
                    LicenceAmount = doVat ? IndiviualVATPrice : IndiviualVATPriceIncVAT;
                    LicenceDescription = "Individual (Submit VAT returns for 1 business)";
                    break;
                case 1:
                    LicenceAmount = doVat ? LimitedVATPrice : LimitedVATPriceIncVAT;
                    LicenceDescription = "Limited (Submit VAT returns for up to 10 business)";
                    break;
                case 2:
                    LicenceAmount = doVat ? UnlimitedVATPrice : UnlimitedVATPriceIncVAT;
                    LicenceDescription = "Unlimited (Submit unlimited VAT returns)";
                    break;
            }

            NotifyOfPropertyChange(() => LicenceAmount);
            NotifyOfPropertyChange(() => LicenceDescription);

            CalculateAmounts();
        }

        /// <summary>
        /// With VAT on, the Limited tier at 62.50 plus 2 users at 25.00 gives Net 112.50, VAT 22.50
        /// (rounded to two places) and TotalDue 135.00. With VAT off, the same order is 70.00 plus
        /// 2 at 30.00, so Net and TotalDue are both 130.00 and VAT is 0.
        /// </summary>
        public void CalculateAmounts()
        {
            Net = LicenceAmount + AdditionalUserAmount;

            VAT = Math.Round(Net * 0.2m, 2);
            TotalDue = Net + VAT;

            if(doVat)
            {
                VAT = Math.Round(Net * VATRate, 2);
                TotalDue = Net + VAT;
            }
            else
            {
                VAT = 0;
                TotalDue = Net;
            }

            NotifyOfPropertyChange(() => Net);
            NotifyOfPropertyChange(() => VAT);
            NotifyOfPropertyChange(() => TotalDue);
        }

        /// <summary>
        /// With no licence, or one already expired, the new term runs one year from tomorrow. A
        /// licence that is still current is extended one year from its own expiry, with the time of
        /// day dropped.
        /// </summary>
        private void SetInitialValues(LicenceEntity licenceEntity)
        {
            if(licenceEntity == null)
            {
                Expires = DateTime.Now.AddDays(1).AddYears(1).Date;
                AdditionalUsers = 0;
                SelectedLicenceIndex = 0;
            }
            else
            {
                if(licenceEntity.Expires.Date < DateTime.Now.Date)
                {
                    Expires = DateTime.Now.AddDays(1).AddYears(1).Date;
                }
                else
                {
                    Expires = licenceEntity.Expires.AddYears(1).Date;
                }
                // For a licence whose VisibleId equals this fixed value, the users and tier come
                // from the repository's users and clients instead of the licence fields.
                if(licenceEntity.VisibleId == "2699791D-2EC0-400C-BE3B-68DDB34314E2")
                {
                    AdditionalUsers = GetUserCount();
                    SelectedLicenceIndex = GetLicenceIndexBasedOnCompanies();
                }
                else
                {
                    // NumberOfUsers includes the holder, so one is taken off; a count of 0 gives
                    // -1, which the setter clamps to 0.
                    AdditionalUsers = licenceEntity.NumberOfUsers - 1;
                    SelectedLicenceIndex = GetLicenceIndex(licenceEntity.NumberOfSubmissions);
                }
                
            }
        }

        /// <summary>
        /// Maps a submission limit back to a tier: -1 gives Unlimited (2), 1 gives Individual (0),
        /// and any other value gives Limited (1). NewPaymentViewModel.GetSubmissionCount maps the
        /// other way.
        /// </summary>
        private int GetLicenceIndex(int submissionCount)
        {
            switch(submissionCount)
            {
                case -1:
                    return 2;
                case 1:
                    return 0;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Blocks on the client query. One client or none selects Individual, 2 to 10 select
        /// Limited, and more select Unlimited; e.g. 11 clients give index 2. Any exception is
        /// swallowed and yields index 0.
        /// </summary>
        private int GetLicenceIndexBasedOnCompanies()
        {
            try
            {
                var clients = dataRepository.Clients.GetAllClientsAsync().Result;
                var count = clients.Count();
                if(count <= 1)
                {
                    return 0;
                }
                else if(count <= 10)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            catch { }

            return 0;
        }

        /// <summary>
        /// Blocks on the user query and treats every user after the first as additional, e.g. 3
        /// users give 2. No users, or any exception, give 0.
        /// </summary>
        private int GetUserCount()
        {
            try
            {
                var users = dataRepository.Users.GetAllUsersAsync().Result;
                var count = users.Count() - 1;
                if(count < 0)
                {
                    return 0;
                }
                return count;
            }
            catch { }

            return 0;
        }
    }
}
