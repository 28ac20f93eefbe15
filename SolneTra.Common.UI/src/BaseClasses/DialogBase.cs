/*
 * Keeps per-property validation errors for a dialog's view model and exposes them through
 * INotifyDataErrorInfo, keyed by property name in a concurrent dictionary. Validate gets the model
 * from GetModel, checks it with the IEntityValidations service resolved from IoC and replaces the
 * stored errors, raising ErrorsChanged for each key it touches. GetErrors rechecks the requested
 * property before it answers. OkAsync wraps Validate, and RefreshDialogView signals the view
 * through CanOk and RefreshDialog.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Common.UI.BaseClasses
{
    public class DialogBase<T> : Screen, INotifyDataErrorInfo where T : class, new()
    {
        /// <summary>
        /// Builds a new list on each read, so a list already returned does not change when errors
        /// change later.
        /// </summary>
        public List<DataValidation> Errors => validationErrors.Values.ToList();

        public DialogBase() { }

        private readonly ConcurrentDictionary<string, DataValidation> validationErrors = new ConcurrentDictionary<string, DataValidation>();

        public event Action RefreshDialog;

        public bool DisplayCaption { get; set; } = true;

        public bool AllowMultipleAdds { get; set; }

        public virtual string MultipleAddButtonDescription => "Save and add new";
        public virtual bool CanOk => true;

        /// <summary>
        /// Returns null here, so the base Validate clears all errors and passes; subclasses supply
        /// the model to check.
        /// </summary>
        public virtual T GetModel()
        {
            return null;
        }
        public virtual bool Validate()
        {
            var model = GetModel();

            if (model == null)
                ClearExistingValidations();
            else
            {
                // Resolves the validator on every call and passes its whole result to
                // SetValidationErrorList.
                SetValidationErrorList(IoC.Get<IEntityValidations>().ValidateEntity(model).ToList());

                if (HasErrors)
                {
                    DisplayValidationList = true;
                    RefreshDialogView();
                }
            }

            NotifyOfPropertyChange(() => Errors);

            return !HasErrors;
        }

        private bool displayValidationList;
        public bool DisplayValidationList
        {
            get => displayValidationList;
            set
            {
                if (displayValidationList != value)
                {
                    displayValidationList = value;
                    NotifyOfPropertyChange(() => DisplayValidationList);
                }
            }
        }

        public virtual async Task<bool> OkAsync()
        {
            // GetModel and the validator run on a thread-pool thread rather than on the caller's
            // thread.
            var validationResult = await Task.Run(() => Validate());

            if (validationResult)
                return true;

            return false;
        }

        public virtual Task SaveAndAddAgainAsync()
        {
            return Task.FromResult<object>(null);
        }

        public void RefreshDialogView()
        {
            NotifyOfPropertyChange(() => CanOk);
            RefreshDialog?.Invoke();
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public bool HasErrors => validationErrors.Any();

        public IEnumerable GetErrors(string propertyName)
        {
            // A null or empty name asks for entity-level errors; an empty string is returned,
            // which enumerates as no errors.
            if (string.IsNullOrEmpty(propertyName))
                return string.Empty;

            // Rechecks this property first, so the answer reflects the model's current value and
            // not only the last full Validate.
            RecheckValidationForProperty(propertyName);

            if (!validationErrors.ContainsKey(propertyName))
                return string.Empty;

            validationErrors.TryGetValue(propertyName, out var validation);
            return new[] { validation.ErrorMessage };
        }

        public void ClearExistingValidations()
        {
            foreach (var error in validationErrors.ToList())
            {
                validationErrors.TryRemove(error.Key, out _);
                OnErrorsChanged(error.Key);
            }
        }

        /// <summary>
        /// First drops stored keys that are missing from validations, then adds each entry; TryAdd
        /// keeps any entry already stored under that name, and ErrorsChanged still fires for it.
        /// Example: stored {Name, Phone} and new [Name, Email] give {Name (earlier entry), Email},
        /// with events for Phone, Name and Email.
        /// </summary>
        public void SetValidationErrorList(List<DataValidation> validations)
        {
            foreach (var error in validationErrors.ToList())
            {
                if (!validations.Any(x => x.PropertyName.Equals(error.Key)))
                {
                    validationErrors.TryRemove(error.Key, out _);
                    OnErrorsChanged(error.Key);
                }
            }

            foreach (var validate in validations)
            {
                validationErrors.TryAdd(validate.PropertyName, validate);
                OnErrorsChanged(validate.PropertyName);
            }
        }

        /// <summary>
        /// Adds or removes only this property's entry, using the per-property validator; an entry
        /// that is already stored is not replaced, and no ErrorsChanged is raised here.
        /// </summary>
        private void RecheckValidationForProperty(string propertyName)
        {
            var validation = IoC.Get<IEntityValidations>().ValidateProperty(GetModel(), propertyName);
            if (validation is null)
            {
                if (Errors.Any(x => x.PropertyName.Equals(propertyName)))
                {
                    validationErrors.TryRemove(propertyName, out _);
                    return;
                }
            }
            else if (!Errors.Any(x => x.PropertyName.Equals(propertyName)))
                validationErrors.TryAdd(propertyName, validation);
        }
    }
}
