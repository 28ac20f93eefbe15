/*
 * Hosts a DialogBase<T> as the active item of a conductor and exposes its state and commands to
 * the dialog shell's buttons. Most properties read straight through to the hosted view, and the
 * view's RefreshDialog event triggers Refresh so the shell re-reads all of them. Ok pushes any
 * pending edit in the focused text box into its source and asks the view to complete. The dialog
 * closes with true only if the view reports success, and Cancel closes it with false.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

using Caliburn.Micro;

using SolneTra.Common.UI.BaseClasses;

namespace SolneTra.Common.UI.ViewModels
{
    internal class CustomDialogViewModel<T> : Conductor<DialogBase<T>> where T : class, new()
    {
        public CustomDialogViewModel(DialogBase<T> view)
        {
            View = view;

            // Rejects a null view before its DisplayName or events are touched.
            if (View == null)
            {
                throw new ArgumentException("view");
            }

            DisplayName = view.DisplayName;
            View.RefreshDialog += RefreshDialogView;

            ActivateItem(view);
        }

        private void RefreshDialogView()
        {
            Refresh();
        }

        public bool AllowMultipleAdds
        {
            get { return View.AllowMultipleAdds; }
        }

        public bool CanOk
        {
            get { return View.CanOk; }
        }

        public bool CanSaveAndAddAgain
        {
            // Uses the view's CanOk guard, so Save and add again is enabled under the same
            // condition as Ok.
            get { return View.CanOk; }
        }

        public string MultipleAddButtonDescription
        {
            get { return View.MultipleAddButtonDescription.ToUpper(); }
        }

        public virtual void Cancel()
        {
            TryClose(false);
        }

        public async Task Ok()
        {
            // TextBox.Text bindings push to their source on lost focus by default, so the focused
            // box's pending text is pushed explicitly before OkAsync reads the data.
            var focusedElement = Keyboard.FocusedElement as TextBox;

            focusedElement?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();

            // When OkAsync returns false the dialog stays open.
            if (await View.OkAsync())
            {
                TryClose(true);
            }
        }

        public virtual async void SaveAndAddAgain()
        {
            await View.SaveAndAddAgainAsync();
        }

        public void CloseValidationList()
        {
            DisplayValidationList = false;
        }

        public bool DisplayValidationList
        {
            get { return View.DisplayValidationList; }
            set
            {
                // Notifies only on an actual change.
                if (View.DisplayValidationList != value)
                {
                    View.DisplayValidationList = value;
                    NotifyOfPropertyChange(() => DisplayValidationList);
                }
            }
        }

        public bool DisplayCaption
        {
            get { return View.DisplayCaption; }
        }

        public DialogBase<T> View { get; private set; }
    }
}
