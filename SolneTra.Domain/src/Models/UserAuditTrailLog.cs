/*
 * Holds one logged action on an entity: client, session, entity id and name, the DBAction, the
 * time and the user name. It has no Table attribute.
 */
using System;

namespace SolneTra.Domain.Models
{
    public class UserAuditTrailLog
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int SessionId { get; set; }
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public DBAction DBAction { get; set; }
        public DateTime DateCreated { get; set; }
        public string UserName { get; set; }
    }
}
