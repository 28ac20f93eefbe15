/*
 * Asks for a confirmation: OK closes the screen with true, while Cancel and DismissMessage both
 * close it with false. The caption falls back to Confirm when it is null or empty.
 */
using Caliburn.Micro;

namespace SolneTra.Common.UI.ViewModels
{
    public class QuestionDialogViewModel : Screen
    {
        public QuestionDialogViewModel(string message, string caption = null)
        {
            Message = message;

            if (string.IsNullOrEmpty(caption))
            {
                Caption = "Confirm";
            }
            else
            {
                Caption = caption;
            }
        }

        public void OK()
        {
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
        
        /// <summary>
        /// Delegates to Cancel, so dismissing counts as a negative answer.
        /// </summary>
        public void DismissMessage()
        {
            Cancel();
        }

        public string Message { get; }

        public string Caption { get; }
    }
}
