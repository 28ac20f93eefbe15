/*
 * Drives the add and edit dialog for a single VAT transaction in a period. Each field writes
 * straight into the bound VatTransactionEntity. Changes to the date, gross amount, VAT type or
 * override flag run Calculate, which derives the rate, net amount and VAT from the gross amount
 * unless the override flag is set. OkAsync and SaveAndAddAgainAsync save through the repository
 * and pass the saved entity to the owning VatPeriodViewModel. In add mode, SaveAndAddAgainAsync
 * then swaps in a fresh entity for the next entry.
 */
using SolneTra.Common.UI.BaseClasses;
using SolneTra.Common.UI.Extensions;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Helpers;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SolneTra.VAT.ViewModels
{
    internal class VatTransactionViewModel : DialogBase<VatTransactionEntity>
    {
        private VatTransactionEntity transaction;
        private readonly IDataRepository dataRepository;
        private readonly VatPeriodViewModel vatPeriodViewModel;
        
        private readonly int clientId;
        private string selectedVatType;
        private EnumWrapper transactionType;

        /// <summary>
        /// In edit mode the given entity is bound directly, so field changes alter that object even
        /// before OK is pressed. In add mode a new entity is created and multiple adds are enabled.
        /// </summary>
        public VatTransactionViewModel(IDataRepository dataRepository, int clientId, DateTime periodStart, DateTime periodEnd,
            VatPeriodViewModel vatPeriodViewModel, VatTransactionEntity transaction = null, bool isReadOnly = false) : base()
        {
            this.DisplayCaption = false;
            this.dataRepository = dataRepository;
            this.transaction = transaction;
            this.clientId = clientId;
            this.vatPeriodViewModel = vatPeriodViewModel;
            this.PeriodStart = periodStart;
            this.PeriodEnd = periodEnd;
            this.IsReadOnly = isReadOnly;
            // These strings must match the cases in GetTypeFromDescriptin; any other string maps
            // to Standard.
            this.VatTypes = new List<string>() { "Standard", "Reduced", "Zero/Except" };
            
            this.TransactionTypes = typeof(VatTransactionType).ToList();
            if (this.transaction == null)
            {
                this.DisplayName = "Add transaction";
                this.transaction = this.CreateNewTransaction();
                this.AllowMultipleAdds = true;
            }
            else
            {
                this.DisplayName = "Edit transaction";
                this.transaction = transaction;
            }
            // Setting the VAT type here calls Calculate, which does nothing until the dialog is
            // initialised. An edited transaction keeps its stored rate and amounts until a field
            // changes; its type shows as the first whose rate for its date is the stored rate
            // (Standard when none is, as with an overridden rate). A new one starts at Standard.
            this.SelectedVatType = transaction == null ? "Standard" : this.VatTypes.FirstOrDefault(x => this.dataRepository.VAT.GetTaxRateForDate(this.TransactionDate, this.GetTypeFromDescriptin(x)) == this.VatRate) ?? "Standard";
            // Matches by comparing each wrapper's Enum with the entity's type. If nothing matches,
            // the setter receives null, sees no change, and the entity keeps its type.
            this.SelectedTransactionType = this.TransactionTypes.FirstOrDefault(x => (VatTransactionType)x.Enum == this.transaction.TransactionType);
        }

        public override bool CanOk
        {
            get
            {
                // OK stays disabled for a blank description, a gross amount of zero or less, a
                // missing date, or read-only mode.
                if (!string.IsNullOrEmpty(this.Description) && this.GrossAmount > 0 && (this.TransactionDate != null && !this.IsReadOnly))
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsReadOnly { get; }

        public DateTime PeriodStart { get; }
        public DateTime PeriodEnd { get; }

        public List<EnumWrapper> TransactionTypes { get; set; }

        public EnumWrapper SelectedTransactionType
        {
            get { return this.transactionType; }
            set
            {
                if (this.transactionType != value)
                {
                    this.transactionType = value;
                    // The wrapper's Enum value is converted to an int and then cast, which ties
                    // the wrapper to VatTransactionType's underlying values.
                    this.transaction.TransactionType = (VatTransactionType)Convert.ToInt32(value.Enum);
                }
            }
        }

        public List<string> VatTypes { get; set; }
        public string SelectedVatType
        {
            get { return this.selectedVatType; }
            set
            {
                if (this.selectedVatType != value)
                {
                    this.selectedVatType = value;
                    this.NotifyOfPropertyChange(() => this.SelectedVatType);
                    this.Calculate();
                }
            }
        }
        public DateTime? TransactionDate
        {
            get { return this.transaction.TransactionDate; }
            set
            {
                if (this.transaction.TransactionDate != value)
                {
                    this.transaction.TransactionDate = value;
                    this.NotifyOfPropertyChange(() => this.TransactionDate);
                    // The rate for the new date and current type is written even when Override is
                    // on. Calculate then recomputes the amounts only when Override is off.
                    this.VatRate = this.dataRepository.VAT.GetTaxRateForDate(this.TransactionDate, this.GetTypeFromDescriptin(this.SelectedVatType));
                    this.Calculate();
                }
            }
        }

        public string Description
        {
            get { return this.transaction.Description; }
            set
            {
                this.transaction.Description = value;
                this.RefreshDialogView();
            }
        }

        public decimal GrossAmount
        {
            get { return this.transaction.GrossAmount; }
            set
            {
                if (this.transaction.GrossAmount != value)
                {
                    this.transaction.GrossAmount = value;
                    this.Calculate();
                }
            }
        }

        /// <summary>
        /// Marking a transaction as EC also turns Override on, which runs Calculate. Clearing the
        /// EC flag leaves Override as it was.
        /// </summary>
        public bool AppliesToECMemberState
        {
            get { return this.transaction.IsECTransaction; }
            set
            {
                if (this.transaction.IsECTransaction != value)
                {
                    this.transaction.IsECTransaction = value;
                    this.NotifyOfPropertyChange(() => this.AppliesToECMemberState);
                    if (this.transaction.IsECTransaction && !this.Override)
                    {
                        this.Override = true;
                    }
                }
            }
        }

        /// <summary>
        /// While Override is true, Calculate keeps the rate, net amount and VAT exactly as entered.
        /// </summary>
        public bool Override
        {
            get { return this.transaction.OverrideCalculation; }
            set
            {
                if (this.transaction.OverrideCalculation != value)
                {
                    this.transaction.OverrideCalculation = value;
                    this.NotifyOfPropertyChange(() => this.Override);
                    this.Calculate();
                }
            }
        }
        public decimal VatRate
        {
            get { return this.transaction.VatRate; }
            set
            {
                if (this.transaction.VatRate != value)
                {
                    this.transaction.VatRate = value;
                    this.NotifyOfPropertyChange(()=>this.VatRate);
                }
            }
        }

        /// <summary>
        /// These setters raise no change notification; Calculate notifies for both after setting
        /// them.
        /// </summary>
        public decimal NetAmount
        {
            get { return this.transaction.NetAmount; }
            set
            {
                this.transaction.NetAmount = value;
            }
        }

        public decimal VatPaid
        {
            get { return this.transaction.VatPaid; }
            set
            {
                this.transaction.VatPaid = value;
            }
        }

        public override string MultipleAddButtonDescription => "Save and and new transaction";

        /// <summary>
        /// Returns false without saving when Validate fails. On success the saved entity returned
        /// by the repository, not the edited one, is passed to the period view model with
        /// DBAction.Created.
        /// </summary>
        public override async Task<bool> OkAsync()
        {
            if (this.Validate())
            {
                var result = await this.dataRepository.VAT.SaveTransactionAsync(this.transaction);
                await this.vatPeriodViewModel.UpdateTransactionDetailsAsync(result, DBAction.Created);
                return true;
            }
            return false;
        }

        public override async Task SaveAndAddAgainAsync()
        {
            if (this.Validate())
            {
                var result = await this.dataRepository.VAT.SaveTransactionAsync(this.transaction);
                await this.vatPeriodViewModel.UpdateTransactionDetailsAsync(result, DBAction.Created);
                // After saving, a fresh transaction replaces the current one and Refresh rebinds
                // every property to it. The chosen VAT type carries over in the view model and the
                // chosen transaction type in the new entity too.
                this.transaction = this.CreateNewTransaction();
                // The new entity is created with no type, so the current selection is copied onto
                // it.
                this.transaction.TransactionType = (VatTransactionType)Convert.ToInt32(this.SelectedTransactionType.Enum);
                this.Refresh();
            }
        }

        /// <summary>
        /// Does nothing in read-only mode. Net is gross × 100 / (100 + rate), rounded to 2 places
        /// with midpoints away from zero, and VAT is the remainder, so net plus VAT always equals
        /// gross. Gross 120 at 20 gives 100.00 and 20.00. Gross 10 at 20 gives 8.3333…, which
        /// rounds to 8.33, leaving 1.67. A rate of 0 gives net equal to gross and no VAT.
        /// </summary>
        private void Calculate()
        {
            if (this.transaction != null && this.IsInitialized && !this.IsReadOnly)
            {
                if (!this.Override)
                {
                    this.VatRate = this.dataRepository.VAT.GetTaxRateForDate(this.TransactionDate, this.GetTypeFromDescriptin(this.SelectedVatType));
                    this.NetAmount = decimal.Round((100 / (100 + this.VatRate)) * this.GrossAmount, 2, MidpointRounding.AwayFromZero);
                    this.VatPaid = this.GrossAmount - this.NetAmount;

                    this.NotifyOfPropertyChange(() => this.NetAmount);
                    this.NotifyOfPropertyChange(() => this.VatPaid);
                }
                this.RefreshDialogView();
            }
        }

        /// <summary>
        /// Null, empty and unrecognised descriptions all fall back to Standard.
        /// </summary>
        private VatType GetTypeFromDescriptin(string description)
        {
            if (string.IsNullOrEmpty(description)) return VatType.Standard;
            switch (description)
            {
                case "Reduced":
                    return VatType.Reduced;

                case "Zero/Except":
                    return VatType.ZeroExcept;

                default:
                    return VatType.Standard;
            }
        }
        /// <summary>
        /// Defaults to today when it lies within the period, both ends inclusive, and otherwise to
        /// PeriodStart. For a period from 1 Jan to 31 Mar, a transaction added on 15 Apr starts
        /// dated 1 Jan.
        /// </summary>
        private VatTransactionEntity CreateNewTransaction()
        {
            DateTime dateToSet = DateTime.Today;
            if (dateToSet < this.PeriodStart || dateToSet > this.PeriodEnd) 
            {
                dateToSet = this.PeriodStart;
            }
            return new VatTransactionEntity() { ClientId = this.clientId,  TransactionDate = dateToSet };
        }
    }
}
