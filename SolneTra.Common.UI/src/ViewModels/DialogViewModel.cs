/*
 * Wraps any screen in a dialog conductor, takes the screen's display name as its own and activates
 * the screen as its single content item. DisplayCaption is fixed at construction for the shell to
 * bind to.
 */
using System;

using Caliburn.Micro;

namespace SolneTra.Common.UI.ViewModels
{
    internal class DialogViewModel : Conductor<Screen>
    {
        public DialogViewModel(Screen view, bool displayCaption)
        {
            if (view == null)
            {
                throw new ArgumentException("view");
            }

            DisplayName = view.DisplayName;
            DisplayCaption = displayCaption;

            ActivateItem(view);
        }

        public bool DisplayCaption { get; private set; }
    }
}
