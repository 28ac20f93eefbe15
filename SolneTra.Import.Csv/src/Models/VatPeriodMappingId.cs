using System.ComponentModel;

namespace SolneTra.Import.Csv.Models
{
    /// <summary>
    /// What a CSV column holds. Ids 1 to 11 are required; the ids are saved per user (SAVEDMAPPING),
    /// so existing values must not move.
    /// </summary>
    internal enum VatPeriodMappingId
    {
        [Description("Not mapped")] None,
        [Description("VAT Number")] VatNumber,
        [Description("Period End")] PeriodEnd,
        [Description("Box 1")] Box1,
        [Description("Box 2")] Box2,
        [Description("Box 3")] Box3,
        [Description("Box 4")] Box4,
        [Description("Box 5")] Box5,
        [Description("Box 6")] Box6,
        [Description("Box 7")] Box7,
        [Description("Box 8")] Box8,
        [Description("Box 9")] Box9,
        [Description("Company Name")] CompanyName
    }
}
