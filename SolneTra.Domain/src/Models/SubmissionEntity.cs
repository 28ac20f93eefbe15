/*
 * Maps the Submission table and carries the AuditableTable marker. A row holds a client's
 * submission of a given type, tied by RelatedEntityId to another entity, with its request and
 * response text, a correlation id, a status and timestamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Attributes;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("Submission")]
    [AuditableTable]
    public class SubmissionEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public SubmissionType SubmissionType { get; set; }
        /// <summary>
        /// A plain int with no foreign key declared here.
        /// </summary>
        public int RelatedEntityId { get; set; }
        public string Description { get; set; }
        public string Request { get; set; }
        public string Response { get; set; }
        public string CorrelationId { get; set; }
        public SubmissionStatus Status { get; set; }
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// Null until a status-update time is recorded; DateCreated is non-nullable, so it always
        /// holds a value.
        /// </summary>
        public DateTime? DateStatusUpdated { get; set; }
    }
}
