/*
 * A marker attribute with no data. No AttributeUsage limits it, so it can be applied to any
 * target.
 */
using System;

namespace SolneTra.Domain.Attributes
{
    public class AuditableTableAttribute : Attribute
    {

        public AuditableTableAttribute()
        {
        }
    }
}
