/*
 * Names the window-control actions: account details, help and settings.
 */
namespace SolneTra.Common.UI.Events
{
    public enum WindowControlEvent
    {
        AccountDetails,
        Help,
        Settings
    }
}
