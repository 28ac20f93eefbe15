/*
 * Sends a free-text feedback message by email through IMailManager, labelled by a mode number that
 * the caller picks. Caliburn's Can-prefix convention makes CanSendAsync the guard for SendAsync,
 * so sending is disabled while the message is empty or a send is still running. A successful send
 * shows a confirmation and closes the parent screen. A failed send turns sending back on and
 * displays the exception.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Interfaces.Services;

namespace SolneTra.Desktop.UI.ViewModels.Help
{
    internal class EmailFeedbackViewModel : Screen
    {
        /// <summary>
        /// Picks the Description text: 1 gives "Report a bug", 2 "Provide feedback", 3 "Request an
        /// enhancement", and any other value gives "Unknown mode".
        /// </summary>
        private readonly int mode;
        private string message;
        private readonly IMailManager mailManager;
        private readonly IMessagingService messagingService;
        private bool isSending;

        public EmailFeedbackViewModel(IMailManager mailManager, IMessagingService messagingService, int mode, string displayName, string email)
        {
            this.mailManager = mailManager;
            this.messagingService = messagingService;
            this.mode = mode;
            UserDisplayName = displayName;
            Email = email;
        }
        
        public string Message
        {
            get => message;
            set
            {
                if (message == value) return;
                message = value;
                NotifyOfPropertyChange(nameof(Message));
                // CanSendAsync depends on Message, so the guard has to be re-evaluated on every
                // edit or the button would keep its old state.
                NotifyOfPropertyChange(() => CanSendAsync);
            }
        }

        public string UserDisplayName { get; }

        public string Email { get; }

        public string Description
        {
            get
            {
                switch (mode)
                {
                    case 1:
                        return "Report a bug";
                    case 2:
                        return "Provide feedback";
                    case 3:
                        return "Request an enhancement";
                    default:
                        return "Unknown mode";
                }
            }
        }

        public bool CanSendAsync => !string.IsNullOrEmpty(Message) && !isSending;

        public async Task SendAsync()
        {
            try
            {
                // Set before the await so that the guard goes false at once and a second click
                // cannot start a duplicate send while the first is pending.
                isSending = true;
                NotifyOfPropertyChange(() => CanSendAsync);
                // The mode's Description text is sent with the message, so the mail carries the
                // kind of feedback chosen.
                await mailManager.MailFeedbackAsync(Description, Email, UserDisplayName, Message);
                messagingService.ShowMessage("Your message was successfully sent", DialogType.Message);
                // isSending is not reset on success because the screen is closed right after.
                Cancel();
            }
            catch (Exception ex)
            {
                isSending = false;
                NotifyOfPropertyChange(() => CanSendAsync);
                messagingService.DisplayException(ex);
            }
        }

        public void Cancel()
        {
            if (Parent is Screen screen)
            {
                screen.TryClose(false);
            }
        }
    }
}
