/*
 * Maps the AuditTrailLog table. Each row ties a DBAction to an entity's id and name, together with
 * a client id, a session id and a creation time.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("AuditTrailLog")]
    public class AuditTrailLog : ISolneTraEntity
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int SessionId { get; set; }
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public DBAction DBAction { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
