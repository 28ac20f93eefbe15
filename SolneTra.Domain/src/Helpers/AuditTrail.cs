/*
 * Holds one change made to an entity: the entity's id and name, the database action, and a list of
 * property changes, each with its old and new value.
 */
using System;
using System.Collections.Generic;

namespace SolneTra.Domain.Helpers
{
    public class AuditTrail
    {
        public AuditTrail()
        {
            // Starts with an empty list, so items can be added without a null check.
            Changes = new List<AuditTrailItem>();
        }
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public DBAction Action { get; set; }

        public List<AuditTrailItem> Changes { get; set; }
    }

    public class AuditTrailItem
    {
        public string Name { get; set; }
        public object OriginalValue { get; set; }
        public object NewValue { get; set; }
    }
}
