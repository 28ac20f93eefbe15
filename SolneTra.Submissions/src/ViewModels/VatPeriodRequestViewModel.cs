/*
 * Deserialises a submission's stored request JSON into an HmrcVatPeriod once, in the constructor,
 * and exposes its fields as read-only properties for a details view. Nothing is recomputed here: a
 * total such as NetVatDue is whatever value the request held.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using SolneTra.Hmrc.Domain.Models.VAT;

namespace SolneTra.Submissions.ViewModels
{
    internal class VatPeriodRequestViewModel : Screen
    {
        public VatPeriodRequestViewModel(string request)
        {
            // The request text is parsed only once, so later changes to the submission's request
            // do not show here; a new screen is built for each selection instead.
            this.vatPeriod = JsonConvert.DeserializeObject<HmrcVatPeriod>(request);
        }

        public string PeriodKey
        {
            get { return this.vatPeriod.PeriodKey; }
        }

        public decimal VatDueSales
        {
            get { return this.vatPeriod.VatDueSales; }
        }

        public decimal VatDueAcquisitions
        {
            get { return this.vatPeriod.VatDueAcquisitions; }
        }

        public decimal TotalVatDue
        {
            get { return this.vatPeriod.TotalVatDue; }
        }

        public decimal VatReclaimedCurrPeriod
        {
            get { return this.vatPeriod.VatReclaimedCurrPeriod; }
        }

        public decimal NetVatDue
        {
            get { return this.vatPeriod.NetVatDue; }
        }

        public decimal TotalValueSalesExVAT
        {
            get { return this.vatPeriod.TotalValueSalesExVAT; }
        }

        public decimal TotalValuePurchasesExVAT
        {
            get { return this.vatPeriod.TotalValuePurchasesExVAT; }
        }

        public decimal TotalValueGoodsSuppliedExVAT
        {
            get { return this.vatPeriod.TotalValueGoodsSuppliedExVAT; }
        }

        public decimal TotalAcquisitionsExVAT
        {
            get { return this.vatPeriod.TotalAcquisitionsExVAT; }
        }

        public bool Finalised
        {
            get { return this.vatPeriod.Finalised; }
        }

        /// <summary>
        /// Every property getter reads from this object, so it must be set before any binding reads
        /// a value.
        /// </summary>
        private readonly HmrcVatPeriod vatPeriod;
    }
}
