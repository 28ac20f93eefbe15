/*
 * Lists the data entry modes: none, numeric, or numeric allowing spaces.
 */
namespace SolneTra.Common.UI.Behaviors
{
    public enum DataEntryEnum
    {
        None,
        Numeric,
        NumericWithSpace
    }
}
