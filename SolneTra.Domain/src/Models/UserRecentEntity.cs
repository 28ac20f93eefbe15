/*
 * Maps the UserRecent table of items a user has accessed. UserRecentItem carries the same data
 * without UserId and adds the client's name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("UserRecent")]
    public class UserRecentEntity
    {
        /// <summary>
        /// The composite key follows Column Order, not declaration order: UserId (0),
        /// RelatedEntityId (1), SubmissionType (2). A user therefore has one row for each pair of
        /// item id and submission type.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public int UserId { get; set; }

        [Key]
        [Column(Order = 2)]
        public SubmissionType SubmissionType { get; set; }

        [Key]
        [Column(Order = 1)]
        public int RelatedEntityId { get; set; }

        public int ClientId { get; set; }

        public string Description { get; set; }

        public ModuleType ModuleType { get; set; }

        public DateTime LastAccessed { get; set; }
    }

    /// <summary>
    /// A plain shape with no Table attribute; ClientName is the one field the entity lacks.
    /// </summary>
    public class UserRecentItem
    {
        public SubmissionType SubmissionType { get; set; }
        public int RelatedEntityId { get; set; }
        public string Description { get; set; }
        public ModuleType ModuleType { get; set; }
        public DateTime LastAccessed { get; set; }
        public string ClientName { get; set; }
        public int ClientId { get; set; }
    }
}
