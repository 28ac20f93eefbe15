/*
 * Message that describes a tutorial tip: its id, margin and alignments, the screen it belongs to,
 * an optional next tip id and the arrow direction.
 */
namespace SolneTra.Common.UI.Events
{
    using System.Windows;

    using Caliburn.Micro;

    using SolneTra.Common.UI.Interfaces;

    public class ShowTutorialTipEvent
    {
        public ShowTutorialTipEvent()
        {
            // The parameterless constructor marks the event with Id -1 and leaves everything else
            // at defaults, such as a null View.
            this.Id = -1;
        }

        /// <summary>
        /// isUpArrow is true when the caller omits it.
        /// </summary>
        public ShowTutorialTipEvent(
            int id,
            Thickness margin,
            VerticalAlignment verticalAlignment,
            HorizontalAlignment horizontalAlignment,
            Screen view,
            int? nextTipId,
            bool isUpArrow = true)
        {
            this.Id = id;
            this.Margin = margin;
            this.VerticalAlignment = verticalAlignment;
            this.HorizontalAlignment = horizontalAlignment;
            this.View = view;
            this.NextTipId = nextTipId;
            this.IsUpArrow = isUpArrow;
        }

        public int Id { get; private set; }

        public Thickness Margin { get; private set; }

        public VerticalAlignment VerticalAlignment { get; private set; }

        public HorizontalAlignment HorizontalAlignment { get; private set; }

        public Screen View { get; private set; }

        public int? NextTipId { get; private set; }

        public bool IsUpArrow { get; private set; }

        /// <summary>
        /// YOffset is the only publicly settable property; neither constructor assigns it, so it
        /// starts at 0 until a caller sets it.
        /// </summary>
        public int YOffset { get; set; }
    }
}
