/*
 * Window size steps in order, from None and Small up to XXLarge.
 */
namespace SolneTra.Common.UI.Helpers
{
    public enum WindowSizeTriggerEnum
    {
        None,
        Small,
        Medium,
        Large,
        XLarge,
        XXLarge
    }
}
