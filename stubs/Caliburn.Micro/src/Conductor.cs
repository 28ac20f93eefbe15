// Stand-in for Caliburn.Micro 3's Conductor<T> and Conductor<T>.Collection.OneActive (no WPF types).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Caliburn.Micro
{
    /// <summary>Conducts one item at a time; activating another closes the current one if it agrees.</summary>
    public class Conductor<T> : Screen, IConductor where T : class
    {
        private T activeItem;

        public T ActiveItem
        {
            get => activeItem;
            set => ActivateItem(value);
        }

        public virtual void ActivateItem(T item)
        {
            if (item != null && item.Equals(ActiveItem))
            {
                if (IsActive)
                {
                    ScreenExtensions.TryActivate(item);
                    OnActivationProcessed(item, true);
                }
                return;
            }
            AskToClose(new[] { ActiveItem }, canClose =>
            {
                if (canClose) ChangeActiveItem(item, true);
                else OnActivationProcessed(item, false);
            });
        }

        public virtual void DeactivateItem(T item, bool close)
        {
            if (item == null || !item.Equals(ActiveItem)) return;
            AskToClose(new[] { ActiveItem }, canClose =>
            {
                if (canClose) ChangeActiveItem(null, close);
            });
        }

        void IConductor.ActivateItem(object item) => ActivateItem((T)item);

        void IConductor.DeactivateItem(object item, bool close) => DeactivateItem((T)item, close);

        public override void CanClose(Action<bool> callback) => AskToClose(new[] { ActiveItem }, callback);

        protected override void OnActivate() => ScreenExtensions.TryActivate(ActiveItem);

        protected override void OnDeactivate(bool close) => ScreenExtensions.TryDeactivate(ActiveItem, close);

        /// <summary>Called after each activation request, with whether the item became active.</summary>
        protected virtual void OnActivationProcessed(T item, bool success) { }

        /// <summary>Makes this conductor the item's parent.</summary>
        protected virtual T EnsureItem(T newItem)
        {
            if (newItem is IChild child && child.Parent != this)
                child.Parent = this;
            return newItem;
        }

        protected void ChangeActiveItem(T newItem, bool closePrevious)
        {
            ScreenExtensions.TryDeactivate(activeItem, closePrevious);
            newItem = EnsureItem(newItem);
            if (IsActive) ScreenExtensions.TryActivate(newItem);
            activeItem = newItem;
            NotifyOfPropertyChange(nameof(ActiveItem));
            OnActivationProcessed(activeItem, true);
        }

        /// <summary>Asks every guarded item in turn; the answer is true only if all agree.</summary>
        private static void AskToClose(IEnumerable<T> items, Action<bool> callback)
        {
            var canClose = true;
            foreach (var guard in items.OfType<IGuardClose>())
            {
                var answer = false;
                // Only an answer given before CanClose returns is read, so a guard that answers
                // later through its callback counts as refusing. Caliburn.Micro's close strategy
                // waits for each callback.
                guard.CanClose(x => answer = x);
                canClose &= answer;
            }
            callback(canClose);
        }

        public class Collection
        {
            /// <summary>Keeps a list of items, of which one is active.</summary>
            public class OneActive : Conductor<T>
            {
                public OneActive()
                {
                    Items.CollectionChanged += (sender, e) =>
                    {
                        foreach (var child in (e.OldItems ?? new object[0]).OfType<IChild>())
                            child.Parent = null;
                        IEnumerable added = e.Action == NotifyCollectionChangedAction.Reset ? Items : e.NewItems;
                        foreach (var child in (added ?? new object[0]).OfType<IChild>())
                            child.Parent = this;
                    };
                }

                public BindableCollection<T> Items { get; } = new BindableCollection<T>();

                public override void ActivateItem(T item)
                {
                    if (item != null && item.Equals(ActiveItem))
                    {
                        if (IsActive)
                        {
                            ScreenExtensions.TryActivate(item);
                            OnActivationProcessed(item, true);
                        }
                        return;
                    }
                    ChangeActiveItem(item, false);
                }

                /// <summary>Closing the active item activates its neighbour; a closed item leaves Items.</summary>
                public override void DeactivateItem(T item, bool close)
                {
                    if (item == null) return;
                    if (!close)
                    {
                        ScreenExtensions.TryDeactivate(item, false);
                        return;
                    }
                    AskToClose(new[] { item }, canClose =>
                    {
                        if (!canClose) return;
                        if (item.Equals(ActiveItem))
                            ChangeActiveItem(DetermineNextItemToActivate(Items, Items.IndexOf(item)), true);
                        else
                            ScreenExtensions.TryDeactivate(item, true);
                        Items.Remove(item);
                    });
                }

                /// <summary>
                /// When some items refuse, this only reports false. Caliburn.Micro's OneActive also
                /// closes and removes the items that agreed, and activates a neighbour if the
                /// active item was among them.
                /// </summary>
                public override void CanClose(Action<bool> callback) => AskToClose(Items.ToList(), callback);

                protected override void OnDeactivate(bool close)
                {
                    if (!close)
                    {
                        ScreenExtensions.TryDeactivate(ActiveItem, false);
                        return;
                    }
                    foreach (var item in Items.ToList())
                        ScreenExtensions.TryDeactivate(item, true);
                    Items.Clear();
                }

                /// <summary>Adds a new item to Items; a null item is replaced by the neighbour of the active one.</summary>
                protected override T EnsureItem(T newItem)
                {
                    if (newItem == null)
                        newItem = DetermineNextItemToActivate(Items, ActiveItem != null ? Items.IndexOf(ActiveItem) : 0);
                    else if (Items.IndexOf(newItem) == -1)
                        Items.Add(newItem);
                    else
                        newItem = Items[Items.IndexOf(newItem)];
                    return base.EnsureItem(newItem);
                }

                /// <summary>The item before the closed one, or the second item when the first closes.</summary>
                protected virtual T DetermineNextItemToActivate(IList<T> list, int lastIndex)
                {
                    var previous = lastIndex - 1;
                    if (previous == -1 && list.Count > 1) return list[1];
                    if (previous > -1 && previous < list.Count - 1) return list[previous];
                    return null;
                }
            }
        }
    }
}
