// Stand-in for Caliburn.Micro 3's WPF part: WindowManager, the view locator and the XAML namespace.
// A window shows the view named after the view model, bound by ViewModelBinder's name conventions;
// its title follows DisplayName unless the view sets one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]

namespace Caliburn.Micro
{
    public class WindowManager : IWindowManager
    {
        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null) =>
            CreateWindow(rootModel, true, context, settings).ShowDialog();

        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null) =>
            CreateWindow(rootModel, false, context, settings).Show();

        /// <summary>Activates the model with its window and deactivates (closes) it when the window closes.</summary>
        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var window = EnsureWindow(rootModel, LocateView(rootModel), isDialog);
            ViewModelBinder.Bind(rootModel, window, context);
            foreach (var setting in settings ?? new Dictionary<string, object>())
                window.GetType().GetProperty(setting.Key)?.SetValue(window, setting.Value);
            if (rootModel is Screen && window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue)
                window.SetBinding(Window.TitleProperty, nameof(Screen.DisplayName));
            ScreenExtensions.TryActivate(rootModel);
            window.Closed += (sender, e) => ScreenExtensions.TryDeactivate(rootModel, true);
            return window;
        }

        protected virtual Window EnsureWindow(object model, object view, bool isDialog)
        {
            var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
            var owner = InferOwnerOf(window);
            if (owner != null && owner != window && isDialog) window.Owner = owner;
            return window;
        }

        protected virtual Window InferOwnerOf(Window window)
        {
            var active = Application.Current?.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            return active == window ? null : active;
        }

        /// <summary>X.ViewModels.NameViewModel gives X.Views.NameView, looked up in AssemblySource and the model's assembly.</summary>
        internal static object LocateView(object model)
        {
            var name = model.GetType().FullName.Split('`')[0].Replace(".ViewModels.", ".Views.");
            name = name.EndsWith("ViewModel") ? name.Substring(0, name.Length - "Model".Length) : name + "View";
            var type = AssemblySource.Instance.Concat(new[] { model.GetType().Assembly })
                .Select(x => x.GetType(name)).FirstOrDefault(x => x != null);
            return type == null
                ? new TextBlock { Text = "Cannot find view for " + model.GetType() + "." }
                : Activator.CreateInstance(type);
        }
    }
}
