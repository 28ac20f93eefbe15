/*
 * Holds one VAT transaction as a bindable model and converts to and from VatTransactionEntity.
 * Each setter stores its value and raises a change notification only when the value differs.
 * Setting GrossAmount, VatRate or TransactionType also runs Calculate, which derives NetAmount and
 * VatPaid from the VAT-inclusive gross amount. The entity constructor assigns fields in an order
 * that lets stored net and VAT figures replace the derived ones. GetModel copies every field back
 * into a new entity without recalculating.
 */
using SolneTra.Common.UI.BaseClasses;
using SolneTra.Domain.Models;
using System;

namespace SolneTra.VAT.Model
{
    internal class VatTransactionModel : ChangeTrackingModel
    {
        #region Declarations
        private int id;
        private int clientId;
        private VatTransactionType transactionType;
        private DateTime? transactionDate;
        private string description;
        private decimal grossAmount;
        private decimal netAmount;
        private decimal vatRate;
        private decimal vatPaid;
        /// <summary>
        /// Stored, notified and copied to and from the entity only; Calculate never reads it.
        /// </summary>
        private bool overrideCalculation;
        private bool isECTransaction;

        private int? updatePeriodId;
        #endregion

        #region Constructor

        public VatTransactionModel()
        {
        }

        /// <summary>
        /// With a null entity every field keeps its default. Otherwise the notifications and
        /// recalculations still fire for each value that differs from the default.
        /// </summary>
        public VatTransactionModel(VatTransactionEntity entity)
        {
            if (entity != null)
            {
                this.Id = entity.Id;
                this.ClientId = entity.ClientId;
                this.TransactionType = entity.TransactionType;
                this.TransactionDate = entity.TransactionDate;
                this.Description = entity.Description;
                // GrossAmount and VatRate are assigned before NetAmount and VatPaid because each
                // can trigger Calculate. Assigning the stored net and VAT figures afterwards makes
                // them replace the recomputed ones, so manually entered amounts survive loading,
                // and swapping the order would overwrite them.
                this.GrossAmount = entity.GrossAmount;
                this.VatRate = entity.VatRate;
                this.NetAmount = entity.NetAmount;
                this.VatPaid = entity.VatPaid;
                this.OverrideCalculation = entity.OverrideCalculation;
                this.UpdatePeriodId = entity.UpdatePeriodId;
                this.IsECTransaction = entity.IsECTransaction;
            }
        }

        #endregion

        #region Properties
        public int Id
        {
            get
            {
                return this.id;
            }
            set
            {
                // Assigning the current value raises no notification and, in the setters that have
                // it, skips Calculate.
                if (this.id != value)
                {
                    this.id = value;
                    this.NotifyOfPropertyChange(() => this.Id);
                }
            }
        }

        public int ClientId
        {
            get
            {
                return this.clientId;
            }
            set
            {
                if (this.clientId != value)
                {
                    this.clientId = value;
                    this.NotifyOfPropertyChange(() => this.ClientId);
                }
            }
        }

        public VatTransactionType TransactionType
        {
            get
            {
                return this.transactionType;
            }
            set
            {
                if (this.transactionType != value)
                {
                    this.transactionType = value;
                    this.NotifyOfPropertyChange(() => this.TransactionType);
                    // Calculate does not read TransactionType, so a type change only recomputes
                    // NetAmount and VatPaid from the unchanged gross amount and rate, replacing
                    // any values set directly.
                    this.Calculate();
                }
            }
        }

        public DateTime? TransactionDate
        {
            get
            {
                return this.transactionDate;
            }
            set
            {
                if (this.transactionDate != value)
                {
                    this.transactionDate = value;
                    this.NotifyOfPropertyChange(() => this.TransactionDate);
                }
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    this.NotifyOfPropertyChange(() => this.Description);
                }
            }
        }

        public decimal GrossAmount
        {
            get
            {
                return this.grossAmount;
            }
            set
            {
                if (this.grossAmount != value)
                {
                    this.grossAmount = value;
                    this.NotifyOfPropertyChange(() => this.GrossAmount);
                    // Any gross change overwrites NetAmount and VatPaid, whatever
                    // OverrideCalculation holds.
                    this.Calculate();
                }
            }
        }

        public decimal NetAmount
        {
            get
            {
                return this.netAmount;
            }
            set
            {
                if (this.netAmount != value)
                {
                    this.netAmount = value;
                    this.NotifyOfPropertyChange(() => this.NetAmount);
                }
            }
        }

        public decimal VatPaid
        {
            get
            {
                return this.vatPaid;
            }
            set
            {
                if (this.vatPaid != value)
                {
                    this.vatPaid = value;
                    this.NotifyOfPropertyChange(() => this.VatPaid);
                }
            }
        }

        public decimal VatRate
        {
            get
            {
                return this.vatRate;
            }
            set
            {
                if (this.vatRate != value)
                {
                    this.vatRate = value;
                    this.NotifyOfPropertyChange(() => this.VatRate);
                    // A rate of -100 makes Calculate divide by zero and throw
                    // DivideByZeroException.
                    this.Calculate();
                }
            }
        }

        public bool OverrideCalculation
        {
            get
            {
                return this.overrideCalculation;
            }
            set
            {
                if (this.overrideCalculation != value)
                {
                    this.overrideCalculation = value;
                    this.NotifyOfPropertyChange(() => this.OverrideCalculation);
                }
            }
        }

        public int? UpdatePeriodId
        {
            get
            {
                return this.updatePeriodId;
            }
            set
            {
                if (this.updatePeriodId != value)
                {
                    this.updatePeriodId = value;
                    this.NotifyOfPropertyChange(() => this.UpdatePeriodId);
                }
            }
        }

        public bool IsECTransaction
        {
            get
            {
                return this.isECTransaction;
            }
            set
            {
                if (this.isECTransaction != value)
                {
                    this.isECTransaction = value;
                    this.NotifyOfPropertyChange(() => this.IsECTransaction);
                }
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Net is gross × 100 / (100 + rate), rounded to two places with halves away from zero. For
        /// example, gross 10 at rate 20 gives 100/120 × 10 = 8.333…, so NetAmount is 8.33 and
        /// VatPaid is 1.67, while gross 120 at rate 20 gives 100.00 and 20.00.
        /// </summary>
        private void Calculate()
        {
            // The NetAmount and VatPaid setters do not call Calculate, so these assignments cannot
            // recurse.
            this.NetAmount = Math.Round(((100M/(100M + VatRate))*GrossAmount), 2, MidpointRounding.AwayFromZero);
            // Taking VatPaid as the remainder after the rounded net keeps NetAmount + VatPaid
            // exactly equal to GrossAmount.
            this.VatPaid = this.GrossAmount - this.NetAmount;
        }
       
        #endregion

        #region public methods
        /// <summary>
        /// Builds a fresh entity from the current values, so NetAmount and VatPaid go out exactly
        /// as last set or computed.
        /// </summary>
        public VatTransactionEntity GetModel()
        {
            return new VatTransactionEntity()
            {
                Id = this.Id, 
                ClientId = this.ClientId, 
                TransactionType = this.TransactionType, 
                TransactionDate = this.TransactionDate, 
                Description = this.Description, 
                GrossAmount = this.GrossAmount,
                NetAmount = this.NetAmount,
                VatPaid = this.VatPaid,
                VatRate = this.VatRate, 
                OverrideCalculation = this.OverrideCalculation,
                UpdatePeriodId = this.UpdatePeriodId,
                IsECTransaction = this.IsECTransaction
            };
        }
        #endregion
    }
}
