namespace SolneTra.Common.UI.Events
{
    using System.Windows;

    using Caliburn.Micro;

    /// <summary>
    /// Encapsulates an event for notifying the UI shell window that the displayed view needs to be changed
    /// </summary>
    public class ChangeViewEvent
    {
        /// <summary>
        /// Initialises an instance of the ChangeViewEvent class
        /// </summary>
        /// <param name="view">The view to replace the currently displayed view</param>
        /// <param name="caption">The caption</param>
        public ChangeViewEvent(Screen view, string caption)
        {
            this.View = view;
            // An empty caption becomes null, so handlers can tell "keep the current title" apart
            // from a prefixed title.
            this.Caption = string.IsNullOrEmpty(caption) ? null : "SolneTra - " + caption;
        }

        public Screen View { get; private set; }
        public string Caption { get; private set; }
    }
}
