/*
 * Categories of business expense, most with a Display name for readable labels. Members have
 * implicit values from 0 in declaration order, so inserting or reordering members changes their
 * numbers.
 */
using System.ComponentModel.DataAnnotations;

namespace SolneTra.Domain.Models
{
    public enum ExpenseType
    {
        [Display(Name = "Cost of Goods Bought")]
        CostOfGoodsBought,
        [Display(Name = "CIS payments to subcontractors")]
        CisPaymentsToSubcontractors,
        [Display(Name = "Staff Costs")]
        StaffCosts,
        [Display(Name = "Travel Costs")]
        TravelCosts,
        [Display(Name = "Premises Running Costs")]
        PremisesRunningCosts,
        [Display(Name = "Maintenance Costs")]
        MaintenanceCosts,
        [Display(Name = "Admin Costs")]
        AdminCosts,
        [Display(Name = "Advertising Costs")]
        AdvertisingCosts,
        [Display(Name = "Business Entertainment Costs")]
        BusinessEntertainmentCosts,
        /// <summary>
        /// Interest, Depreciation and Other carry no Display attribute, so no display name is
        /// declared for them.
        /// </summary>
        Interest,
        [Display(Name = "Financial Charges")]
        FinancialCharges,
        [Display(Name = "Bad Debt")]
        BadDebt,
        [Display(Name = "Professional Fees")]
        ProfessionalFees,
        Depreciation,
        Other
    }
}
