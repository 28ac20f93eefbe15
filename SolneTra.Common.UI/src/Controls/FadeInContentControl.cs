/*
 * A Material Design transitioning content control that replays its opening effects when it loads,
 * whenever IsVisible changes and when new content replaces existing content. The first content
 * assignment, where the old content is null, is left to the Loaded handler.
 */
using System.Windows;
using MaterialDesignThemes.Wpf.Transitions;

#region << Using >>

#endregion

namespace SolneTra.Common.UI.Controls
{
    public class FadeInContentControl : TransitioningContentBase
    {
        static FadeInContentControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FadeInContentControl), new FrameworkPropertyMetadata(typeof(FadeInContentControl)));
        }

        public FadeInContentControl()
        {
            Loaded += (sender, args) =>
            {
                RunOpeningEffects();
            };

            // IsVisibleChanged fires on both show and hide, so the effects also run when the
            // control becomes hidden.
            IsVisibleChanged += (sender, args) =>
            {
                RunOpeningEffects();
            };
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            // Skips the first assignment so the effects do not run before the control has loaded.
            if(oldContent != null)
            {
                RunOpeningEffects();
            }
            base.OnContentChanged(oldContent, newContent);
        }
    }
}
