/*
 * Maps the VatUpdatePeriod table and carries the AuditableTable marker. A row holds a client's VAT
 * period with its dates, HMRC period id and status, liability, local status and data entry mode.
 * Two computed properties derive a lock flag and a status label from Status and HmrcStatus.
 */
using SolneTra.Domain.Attributes;
using SolneTra.Domain.Interfaces;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneTra.Domain.Models
{
    [Table("VatUpdatePeriod")]
    [AuditableTable]
    public class VatUpdatePeriodEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string HmrcPeriodId { get; set; }
        public DateTime PeriodStart { get; set; }
        public DateTime PeriodEnd { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? ReceivedDate { get; set; }
        public string HmrcStatus { get; set; }
        public decimal Liability { get; set; }
        public PeriodStatus Status { get; set; }
        public DateTime? LastHmrcSync { get; set; }
        public PeriodDataEntryMode DataEntryMode { get; set; }

        /// <summary>
        /// Locked when Status is anything other than None (open for data entry), or when HmrcStatus
        /// is "F" even if Status is still None.
        /// </summary>
        public bool IsUpdatePeriodLocked
        {
            // The comparison with "F" is case-sensitive. A null HmrcStatus with Status None leaves
            // the period unlocked.
            get { return Status != PeriodStatus.None || HmrcStatus == "F"; }
        }

        /// <summary>
        /// Returns the name of PeriodStatus.Accepted when HmrcStatus is "F", whatever Status holds;
        /// otherwise it returns the name of Status, such as "None".
        /// </summary>
        public string SubmissionStatus
        {
            get
            {
                if (HmrcStatus == "F")
                    return PeriodStatus.Accepted.ToString();
                return Status.ToString();
            }
        }
    }
}
