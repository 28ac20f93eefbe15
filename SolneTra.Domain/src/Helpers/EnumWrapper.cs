/*
 * Pairs an enum value with display text; ToString returns that text, so anything that formats the
 * object shows the description instead of the enum name.
 */
using SolneTra.Domain.Interfaces;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneTra.Domain.Helpers
{
    public class EnumWrapper
    {
        public Enum Enum { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
