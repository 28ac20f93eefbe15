namespace SolneTra.Common.UI.Events
{
    /// <summary>
    /// Encapsulates the information for the scene to perform an action on the window
    /// </summary>
    public class WindowControlClickEvent
    {
        /// <summary>
        /// DisplaylicenceTab stays false with this overload.
        /// </summary>
        public WindowControlClickEvent(WindowControlEvent controlEvent)
        {
            ControlEvent = controlEvent;
        }

        public WindowControlClickEvent(WindowControlEvent controlEvent, bool displaylicenceTab)
        {
            ControlEvent = controlEvent;
            DisplaylicenceTab = displaylicenceTab;
        }

        public WindowControlEvent ControlEvent { get; }

        public bool DisplaylicenceTab { get; }

    }
}
