/*
 * Maps the LicenceSubmission table, which links a licence id to a client id and records a date of
 * first submission.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("LicenceSubmission")]
    public class LicenceSubmissionEntity : ISolneTraEntity
    {
        public int Id { get; set; }

        public int LicenceId { get; set; }

        public int ClientId { get; set; }

        public DateTime DateOfFirstSubmission { get; set; }

    }

}
