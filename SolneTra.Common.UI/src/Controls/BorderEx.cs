/*
 * Toggles a bool dependency property when a left-button release starts on a child element whose
 * Name is in a semicolon-separated list, and raises bubbling OpenExpander or CloseExpander routed
 * events whenever that property changes. The name list is rebuilt each time ExpanderControlName is
 * set, and clicks are matched against it in the tunneling preview handler. Because events come
 * from the property-change callback, setting IsBorderOpen from code or a binding raises the same
 * events as a click.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolneTra.Common.UI.Controls
{
    public class BorderEx : Border
    {
        /// <summary>
        /// Defaults to false; WPF calls the change callback only when the effective value changes,
        /// so assigning the current value again raises no event.
        /// </summary>
        public static readonly DependencyProperty IsBorderOpenProperty =
            DependencyProperty.Register("IsBorderOpen", typeof(bool), typeof(BorderEx), new PropertyMetadata(false, HookIsBorderOpenChanged));


        /// <summary>
        /// Maps the new value to an event: true raises OpenExpander and false raises CloseExpander,
        /// whether the change came from a click, a binding or code.
        /// </summary>
        private static void HookIsBorderOpenChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is BorderEx control)
            {
                if ((bool)e.NewValue)
                    control.RaiseOpenExpander();
                else
                    control.RaiseCloseExpander();
            }
        }

        public bool IsBorderOpen
        {
            get => (bool)GetValue(IsBorderOpenProperty);
            set => SetValue(IsBorderOpenProperty, value);
        }

        /// <summary>
        /// Entries are kept exactly as split, with no trimming, so "Header; Icon" stores "Header"
        /// and " Icon", and the second entry matches only a Name with a leading space.
        /// </summary>
        List<string> _expanderControlNames = new List<string>();
        string _expanderControlName = string.Empty;
        public string ExpanderControlName
        {
            get => _expanderControlName;
            set
            {
                _expanderControlName = value;
                // Null or empty clears the list, so no click toggles the border.
                if (string.IsNullOrEmpty(value))
                {
                    _expanderControlNames.Clear();
                }
                else
                {
                    // Replaces the whole list; a trailing or doubled ';' adds an empty entry,
                    // which matches any element whose Name is empty.
                    _expanderControlNames = value.Split(';').ToList();
                }
            }
        }

        static BorderEx()
        {
            // This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BorderEx), new FrameworkPropertyMetadata(typeof(BorderEx)));
        }

        /// <summary>
        /// Runs in the tunneling phase, before descendants see the release. OriginalSource is the
        /// deepest element hit, so a click on an unnamed child inside a named element does not
        /// match.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement feControl)
            {
                if (_expanderControlNames.Contains(feControl.Name))
                {
                    // Toggling through the property, not the field, makes the change callback
                    // raise Open or Close; marking the event handled stops the release from
                    // reaching descendants.
                    IsBorderOpen = !IsBorderOpen;
                    e.Handled = true;
                }
            }
        }

        #region Open Expander Event

        public event RoutedEventHandler OpenExpander
        {
            add => AddHandler(OpenExpanderEvent, value);
            remove => RemoveHandler(OpenExpanderEvent, value);
        }
        /// <summary>
        /// Bubble routing lets ancestors of the border handle the event as well as the border
        /// itself.
        /// </summary>
        public static readonly RoutedEvent OpenExpanderEvent = EventManager.RegisterRoutedEvent("OpenExpander", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BorderEx));

        protected virtual void RaiseOpenExpander()
        {
            var args = new RoutedEventArgs(OpenExpanderEvent); RaiseEvent(args);
        }

        #endregion


        #region Close Expander Event

        public event RoutedEventHandler CloseExpander
        {
            add => AddHandler(CloseExpanderEvent, value);
            remove => RemoveHandler(CloseExpanderEvent, value);
        }
        public static readonly RoutedEvent CloseExpanderEvent = EventManager.RegisterRoutedEvent("CloseExpander", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BorderEx));

        protected virtual void RaiseCloseExpander()
        {
            var args = new RoutedEventArgs(CloseExpanderEvent); RaiseEvent(args);
        }

        #endregion

        #region Open Expander no animation Event

        public event RoutedEventHandler OpenExpanderNoAni
        {
            add => AddHandler(OpenExpanderNoAniEvent, value);
            remove => RemoveHandler(OpenExpanderNoAniEvent, value);
        }
        /// <summary>
        /// Declared and raised the same way as the other two events, but through its own raise
        /// method rather than the IsBorderOpen callback.
        /// </summary>
        public static readonly RoutedEvent OpenExpanderNoAniEvent = EventManager.RegisterRoutedEvent("OpenExpanderNoAni", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BorderEx));


        protected virtual void RaiseOpenExpanderNoAni()
        {
            var args = new RoutedEventArgs(OpenExpanderNoAniEvent); RaiseEvent(args);
        }

        #endregion
    }
}
