/*
 * Immutable message that reports a period's module, id, liability and status, optionally with an
 * HMRC status and a received date.
 */
namespace SolneTra.Common.UI.Events
{
    using SolneTra.Domain;
    using System;

    public class UpdatePeriodStatusChangedEvent
    {
        /// <summary>
        /// The shorter constructor leaves HmrcStatus and Recieved null, so handlers must allow for
        /// both being absent.
        /// </summary>
        public UpdatePeriodStatusChangedEvent(ModuleType moduleType, int id, decimal? liability, PeriodStatus? periodStatus)
        {
            this.ModuleType = moduleType;
            Id = id;
            Liability = liability;
            this.PeriodStatus = periodStatus;

        }

        public UpdatePeriodStatusChangedEvent(ModuleType moduleType, int id, decimal? liability, PeriodStatus? periodStatus, string hmrcStatus, DateTime? recieved)
        {
            this.ModuleType = moduleType;
            Id = id;
            Liability = liability;
            this.PeriodStatus = periodStatus;
            this.HmrcStatus = hmrcStatus;
            this.Recieved = recieved;
        }

        public ModuleType ModuleType { get; }
        public int Id { get; }
        /// <summary>
        /// Liability and PeriodStatus are nullable, so either can be missing even when a
        /// constructor sets them.
        /// </summary>
        public decimal? Liability { get; }
        public PeriodStatus? PeriodStatus { get; }

        public string HmrcStatus { get; }
        public DateTime? Recieved { get; }
    }
}
