// Stand-in for MaterialDesignThemes.Wpf's PackIcon, PopupBox, TransitioningContentBase and the XAML namespace: plain controls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf.Transitions")]

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        Account,
        CheckCircle,
        CloseCircle,
        HelpCircle,
        PencilBox,
        PencilLock,
        Settings,
        WindowClose,
        WindowMinimize,
        WindowRestore
    }

    /// <summary>Shows the icon's name as text (no glyphs here).</summary>
    public class PackIcon : TextBlock
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new PropertyMetadata((d, e) => ((PackIcon)d).Text = e.NewValue.ToString()));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }

    /// <summary>Shows its content in place rather than in a popup.</summary>
    public class PopupBox : ContentControl
    {
    }
}

namespace MaterialDesignThemes.Wpf.Transitions
{
    /// <summary>A content control whose opening effects are none.</summary>
    public class TransitioningContentBase : ContentControl
    {
        public void RunOpeningEffects()
        {
        }
    }
}
