/*
 * Tracks unsaved edits on a Caliburn.Micro screen. It records every public writable instance
 * property as a string, and on each PropertyChanged it compares that property's current string
 * with the recorded one. InitialiseChangeTracker must run first, because it creates the
 * changed-name list and the snapshot dictionary that the other methods use. Each notification adds
 * or removes one name, and IsDirty is true while any names remain, so editing a value and then
 * restoring it clears the flag. The optional callback runs after each recomputation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;

namespace SolneTra.Common.UI.BaseClasses
{
    public abstract class ChangeTrackingModel : Screen
    {
        /// <summary>
        /// Names of properties whose current string differs from the snapshot. Names are never
        /// duplicated, so one removal undoes one change.
        /// </summary>
        private List<string> changedPreoprties;

        private Dictionary<string, string> originalPropertyValues;

        /// <summary>
        /// This is a plain auto-property, so setting it raises no notification of its own; the
        /// optional callback is the way to react to it.
        /// </summary>
        public bool IsDirty { get; set; }

        private Action propertyChangedAction;

        #region Methods

        public void InitialiseChangeTracker(Action propertyChangedAction = null)
        {
            this.propertyChangedAction = propertyChangedAction;
            this.changedPreoprties = new List<string>();
            this.originalPropertyValues = new Dictionary<string, string>();
            this.SetOriginalValue();
            this.PropertyChanged += this.ChangeTrackerPropertyChanged;
        }

        public void StopTracking()
        {
            if(this.changedPreoprties != null) this.changedPreoprties.Clear();
            if(this.originalPropertyValues != null) this.originalPropertyValues.Clear();
            this.PropertyChanged -= this.ChangeTrackerPropertyChanged;
        }

        /// <summary>
        /// Must follow InitialiseChangeTracker, because the snapshot is written into the dictionary
        /// created there. It does not resubscribe, so after StopTracking it refreshes the snapshot
        /// without resuming tracking.
        /// </summary>
        public void ResetTracking()
        {
            if(this.changedPreoprties != null) this.changedPreoprties.Clear();
            if(this.originalPropertyValues != null) this.originalPropertyValues.Clear();
            this.SetOriginalValue();
            IsDirty = false;

            this.propertyChangedAction?.Invoke();
        }

        private void SetOriginalValue()
        {
            foreach(var viewModelProperty in this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if(viewModelProperty.CanWrite == false) continue;
                // IsDirty is skipped so the tracker's own flag never counts as an edit. Inherited
                // writable properties are still included.
                if(viewModelProperty.Name == "IsDirty") continue;
                var value = viewModelProperty.GetValue(this);
                // Values are compared as strings, with null stored as "null". A reference type
                // without its own ToString compares by type name, so swapping in a new instance of
                // that type is not seen as a change.
                this.originalPropertyValues.Add(viewModelProperty.Name, value == null ? "null" : value.ToString());
            }
        }

        private void ChangeTrackerPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var viewModelProperty = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(x => x.Name == propertyChangedEventArgs.PropertyName);
            // Notifications for names not in the snapshot, such as read-only properties, are
            // ignored and leave IsDirty and the callback untouched.
            if(viewModelProperty != null && this.originalPropertyValues.ContainsKey(propertyChangedEventArgs.PropertyName))
            {
                var currentValue = viewModelProperty.GetValue(this);
                if((currentValue == null ? "null" : currentValue.ToString()) != this.originalPropertyValues[propertyChangedEventArgs.PropertyName])
                {
                    if(this.changedPreoprties.Contains(propertyChangedEventArgs.PropertyName) == false)
                    {
                        this.changedPreoprties.Add(propertyChangedEventArgs.PropertyName);
                    }
                }
                else
                {
                    if(this.changedPreoprties.Contains(propertyChangedEventArgs.PropertyName))
                    {
                        this.changedPreoprties.Remove(propertyChangedEventArgs.PropertyName);
                    }
                }

                this.IsDirty = this.changedPreoprties.Any();
                this.propertyChangedAction?.Invoke();
            }
        }
        #endregion
    }
}
