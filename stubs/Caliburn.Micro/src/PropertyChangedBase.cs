// Stand-in for Caliburn.Micro 3's PropertyChangedBase and BindableCollection (no WPF types, so it loads under Mono).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Caliburn.Micro
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Tells every binding that all properties changed.</summary>
        public virtual void Refresh() => NotifyOfPropertyChange(string.Empty);

        /// <summary>
        /// Raises the event whenever a handler exists. Caliburn.Micro's version also checks an
        /// IsNotifying switch, which this class lacks.
        /// </summary>
        public virtual void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
                Execute.OnUIThread(() => handler(this, new PropertyChangedEventArgs(propertyName)));
        }

        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            NotifyOfPropertyChange(((MemberExpression)body).Member.Name);
        }
    }

    /// <summary>An observable collection whose range changes raise one reset.</summary>
    public class BindableCollection<T> : ObservableCollection<T>
    {
        private bool isNotifying = true;

        public BindableCollection() { }

        public BindableCollection(IEnumerable<T> collection) : base(collection) { }

        public void AddRange(IEnumerable<T> items) => Change(items, Add);

        public void RemoveRange(IEnumerable<T> items) => Change(items, x => Remove(x));

        public void Refresh()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (isNotifying) base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (isNotifying) base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Runs on the caller's thread and always ends with notifications on. Caliburn.Micro runs
        /// range changes on the UI thread and restores the earlier setting.
        /// </summary>
        private void Change(IEnumerable<T> items, Action<T> change)
        {
            isNotifying = false;
            try
            {
                foreach (var item in new List<T>(items)) change(item);
            }
            finally
            {
                isNotifying = true;
            }
            Refresh();
        }
    }
}
