/*
 * Drives a general message dialog whose buttons and icon depend on the dialog type. Initalise must
 * be called before showing it. It defaults the response to Cancel, enables OK or Yes and No
 * together with one icon, and uses a fixed title when no header is given. Each button method
 * stores its choice in Response and closes the screen.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;

namespace SolneTra.Common.UI.ViewModels
{
    internal class MessageDialogViewModel : Screen
    {
        public void Initalise(string message, string header, DialogType dialogueType)
        {
            // Cancel stays as the response if the dialog is closed without pressing a button.
            Response = DialogResponse.Cancel;

            // Set for default button
            switch (dialogueType)
            {
                case DialogType.Message:
                    DisplayOk = true;
                    DisplayInfoIcon = true;
                    break;
                case DialogType.Error:
                    DisplayOk = true;
                    DisplayErrorIcon = true;
                    break;
                case DialogType.Question:
                    DisplayYes = DisplayNo = true;
                    DisplayQuestionIcon = true;
                    break;
            }

            DisplayName = string.IsNullOrEmpty(header) ? "SolneTra" : header;
            Body = message;
        }

        public string Body { get; private set; }

        public bool DisplayOk { get; private set; }

        public bool DisplayYes { get; private set; }

        public bool DisplayNo { get; private set; }

        public bool DisplayCancel { get; private set; }

        public DialogResponse Response { get; set; }

        public bool DisplayQuestionIcon { get; private set; }

        public bool DisplayErrorIcon { get; private set; }

        public bool DisplayInfoIcon { get; private set; }

        public void Yes()
        {
            Response = DialogResponse.Yes;
            // TryClose(null) closes without a dialog result, so the choice is carried only by
            // Response.
            TryClose(null);
        }

        public void No()
        {
            Response = DialogResponse.No;
            TryClose(null);
        }

        public void Ok()
        {
            Response = DialogResponse.Ok;
            TryClose(null);
        }

        public void Cancel()
        {
            Response = DialogResponse.Cancel;
            TryClose(null);
        }
    }
}
