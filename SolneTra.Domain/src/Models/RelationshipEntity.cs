/*
 * Maps Relationship rows that link one client id to a related client id through a
 * RelationshipType.
 */
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("Relationship")]
    public class RelationshipEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public RelationshipType RelationshipType { get; set; }
        public int RelatedClientId { get; set; }
    }
}
