// Stand-in for Caliburn.Micro 3's Screen and its interfaces (no WPF types: views are plain objects).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    public interface IActivate
    {
        bool IsActive { get; }

        void Activate();
    }

    public interface IDeactivate
    {
        void Deactivate(bool close);
    }

    public interface IGuardClose
    {
        void CanClose(Action<bool> callback);
    }

    public interface IChild
    {
        object Parent { get; set; }
    }

    public interface IViewAware
    {
        void AttachView(object view, object context = null);

        object GetView(object context = null);
    }

    public interface IConductor
    {
        void ActivateItem(object item);

        void DeactivateItem(object item, bool close);
    }

    /// <summary>A view model with a lifecycle: initialised once, then activated and deactivated (or closed).</summary>
    public class Screen : PropertyChangedBase, IActivate, IDeactivate, IGuardClose, IChild, IViewAware
    {
        private static readonly object DefaultContext = new object();
        private readonly Dictionary<object, object> views = new Dictionary<object, object>();
        private string displayName;
        private object parent;
        private bool isActive;
        private bool isInitialized;

        public Screen()
        {
            displayName = GetType().FullName;
        }

        public virtual string DisplayName
        {
            get => displayName;
            set { displayName = value; NotifyOfPropertyChange(nameof(DisplayName)); }
        }

        public virtual object Parent
        {
            get => parent;
            set { parent = value; NotifyOfPropertyChange(nameof(Parent)); }
        }

        public bool IsActive
        {
            get => isActive;
            private set { isActive = value; NotifyOfPropertyChange(nameof(IsActive)); }
        }

        public bool IsInitialized
        {
            get => isInitialized;
            private set { isInitialized = value; NotifyOfPropertyChange(nameof(IsInitialized)); }
        }

        void IActivate.Activate()
        {
            if (IsActive) return;
            if (!IsInitialized)
            {
                IsInitialized = true;
                OnInitialize();
            }
            IsActive = true;
            OnActivate();
        }

        void IDeactivate.Deactivate(bool close)
        {
            if (!IsActive && !(IsInitialized && close)) return;
            IsActive = false;
            OnDeactivate(close);
            if (close) views.Clear();
        }

        /// <summary>Called once, before the first activation.</summary>
        protected virtual void OnInitialize() { }

        protected virtual void OnActivate() { }

        protected virtual void OnDeactivate(bool close) { }

        public virtual void CanClose(Action<bool> callback) => callback(true);

        /// <summary>
        /// Asks the parent conductor to close this screen; with no conductor, closes the attached view
        /// (its DialogResult is set when a result is given, else its Close method is called).
        /// </summary>
        public virtual void TryClose(bool? dialogResult = null)
        {
            if (Parent is IConductor conductor)
            {
                conductor.DeactivateItem(this, true);
                return;
            }
            // Unlike Caliburn.Micro, a writable DialogResult is set without then calling Close. A
            // view with no Close method is also not closed through an IsOpen property.
            foreach (var view in views.Values.ToList())
            {
                var type = view.GetType();
                var close = type.GetMethod("Close", Type.EmptyTypes);
                var result = type.GetProperty("DialogResult");
                if (dialogResult != null && result != null && result.CanWrite)
                {
                    result.SetValue(view, dialogResult);
                    return;
                }
                if (close != null)
                {
                    close.Invoke(view, null);
                    return;
                }
            }
        }

        /// <summary>
        /// Only stores the view. Caliburn.Micro also calls OnViewAttached and schedules
        /// OnViewLoaded, hooks this class lacks.
        /// </summary>
        public void AttachView(object view, object context = null) => views[context ?? DefaultContext] = view;

        public object GetView(object context = null) => views.TryGetValue(context ?? DefaultContext, out var view) ? view : null;
    }

    public static class ScreenExtensions
    {
        public static void TryActivate(object potentialActivatable) => (potentialActivatable as IActivate)?.Activate();

        public static void TryDeactivate(object potentialDeactivatable, bool close) => (potentialDeactivatable as IDeactivate)?.Deactivate(close);

        public static void CloseItem(this IConductor conductor, object item) => conductor.DeactivateItem(item, true);
    }
}
