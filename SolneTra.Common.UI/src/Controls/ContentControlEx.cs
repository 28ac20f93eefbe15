/*
 * Extends ContentControl with two dependency properties and no behaviour of its own. It only
 * stores these values so styles, templates and bindings can read them.
 */
using System.Windows;
using System.Windows.Controls;
using SolneTra.Common.UI.Helpers;

namespace SolneTra.Common.UI.Controls
{
    /// <summary>
    /// Adds the following dependency properties to the ContentControl
    /// WindowSizeTrigger, IsLoading
    /// </summary>
    public class ContentControlEx : ContentControl
    {
        #region Dependency Properties

        /// <summary>
        /// Defaults to None. Passed to IsExpanderOpenConverter, None reaches no listed breakpoint,
        /// so the threshold stays at double.MaxValue and the result is effectively always false.
        /// </summary>
        public static readonly DependencyProperty WindowSizeTriggerProperty =
            DependencyProperty.Register("WindowSizeTrigger", typeof(WindowSizeTriggerEnum), typeof(ContentControlEx), new PropertyMetadata(WindowSizeTriggerEnum.None));

        public WindowSizeTriggerEnum WindowSizeTrigger
        {
            get => (WindowSizeTriggerEnum)GetValue(WindowSizeTriggerProperty);
            set => SetValue(WindowSizeTriggerProperty, value);
        }

        /// <summary>
        /// Plain flag defaulting to false; nothing in this class reacts to it.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(ContentControlEx), new PropertyMetadata(false));

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }
        #endregion
    }
}
