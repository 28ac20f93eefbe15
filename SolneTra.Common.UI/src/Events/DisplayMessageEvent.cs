/*
 * Immutable message that describes a dialog to show: its type, message text and caption, plus a
 * flag for showing a licence link.
 */
namespace SolneTra.Common.UI.Events
{
    using SolneTra.Common.UI.Interfaces;

    public class DisplayMessageEvent
    {
        public DisplayMessageEvent(DialogType dialogType, string message, string caption)
        {
            this.DialogType = dialogType;
            this.Message = message;
            this.Caption = caption;

            // The three-argument constructor always leaves the licence link off; only the
            // four-argument overload can turn it on.
            DisplayLicenceLink = false;
        }

        public DisplayMessageEvent(DialogType dialogType, string message, string caption, bool displayLicenceLink)
        {
            this.DialogType = dialogType;
            this.Message = message;
            this.Caption = caption;

            this.DisplayLicenceLink = displayLicenceLink;
        }

        public DialogType DialogType { get; }
        public string Message { get; }
        public string Caption { get; }
        public bool DisplayLicenceLink { get; }
    }
}
