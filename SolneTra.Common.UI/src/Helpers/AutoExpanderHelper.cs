/*
 * Declares the attached property AutoExpanderTrigger, a WindowSizeTriggerEnum that defaults to
 * None; XAML uses the static Get/Set pair to set it on any element.
 */
namespace SolneTra.Common.UI.Helpers
{
    using System.Windows;

    public class AutoExpanderHelper : DependencyObject
    {
        public static readonly DependencyProperty AutoExpanderTriggerProperty = DependencyProperty.RegisterAttached(
            "AutoExpanderTrigger",
            typeof(WindowSizeTriggerEnum),
            typeof(AutoExpanderHelper),
            new PropertyMetadata(WindowSizeTriggerEnum.None));

        public static void SetAutoExpanderTrigger(DependencyObject target, WindowSizeTriggerEnum value)
        {
            // No change callback is registered, so setting the value does nothing until other code
            // reads it.
            target.SetValue(AutoExpanderTriggerProperty, value);
        }

        public static WindowSizeTriggerEnum GetAutoExpanderTrigger(DependencyObject target)
        {
            return (WindowSizeTriggerEnum)target.GetValue(AutoExpanderTriggerProperty);
        }
    }
}
