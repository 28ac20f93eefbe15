/*
 * Routes every user-facing message, question, dialog and error through a window manager and an
 * event aggregator. Questions open a blocking dialog whose result becomes Yes or No, while other
 * messages are published as a DisplayMessageEvent on the UI thread. Screens are wrapped in dialog
 * view models before the window manager shows them. Exceptions are logged first and then turned
 * into display text according to their type, so aggregate, validation, HMRC API and licence errors
 * each get their own layout.
 */
using System;
using System.ComponentModel.Composition;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Windows;

using Caliburn.Micro;

using SolneTra.Common.UI.BaseClasses;
using SolneTra.Common.UI.Events;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Common.UI.ViewModels;
using SolneTra.Domain;
using SolneTra.Domain.Exceptions;
using SolneTra.Domain.Interfaces;
using SolneTra.Hmrc.Domain.Exceptions;

namespace SolneTra.Common.UI.Services
{
    /// <summary>
    /// Central point for messages, errors and dialogs.
    /// </summary>
    [Export(typeof(IMessagingService))]
    internal class MessagingService : IMessagingService
    {
        /// <summary>
        /// Opens every dialog and window in this class; ShowDialog returns true when confirmed,
        /// false or null otherwise.
        /// </summary>
        private readonly IWindowManager windowManager;
        private readonly ILogger logger;
        /// <summary>
        /// Carries non-question messages to whatever listens for DisplayMessageEvent.
        /// </summary>
        private readonly IEventAggregator eventAggregator;

        [ImportingConstructor]
        public MessagingService(IWindowManager windowManager, ILogger logger, IEventAggregator eventAggregator)
        {
            // Each dependency is checked at construction, so a missing one fails during
            // composition instead of on the first message.
            this.windowManager = windowManager ?? throw new ArgumentNullException("windowManager");
            this.logger = logger ?? throw new ArgumentNullException("logger");
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException("eventAggregator");
        }


        public DialogResponse ShowMessage(string message, DialogType dialogueType, string header = null, bool displayLicence = false)
        {
            // Questions show a blocking dialog; other types are published as an event and always
            // report Ok at once.
            if (dialogueType == DialogType.Question)
            {
                var result = windowManager.ShowDialog(
                    new QuestionDialogViewModel(message, header));
                // A closed dialog with null result counts as No.
                return result.GetValueOrDefault()
                    ? DialogResponse.Yes
                    : DialogResponse.No;
            }
            else
            {
                // Ok here only means the message was handed on; it does not reflect anything the
                // user did.
                eventAggregator.PublishOnUIThread(new DisplayMessageEvent(dialogueType, message, header, displayLicence));
                return DialogResponse.Ok;
            }
        }

        public DialogResponse ShowFinalisePeriodDialog(bool fromBulkImport = false)
        {
            // Starting from Cancel covers both a false and a null dialog result.
            var response = DialogResponse.Cancel;
            var viewModel = new FinalisePeriodViewModel(fromBulkImport);
            var result = windowManager.ShowDialog(viewModel);

            // Only a confirmed dialog gives FinaliseNow or FinaliseLater; anything else gives
            // Cancel.
            if (result.GetValueOrDefault())
            {
                // ProcessImmediately is read after the dialog has closed: true gives
                // SubmitImmediately, false gives DeferSubmission.
                response = viewModel.ProcessImmediately ? DialogResponse.SubmitImmediately : DialogResponse.DeferSubmission;
            }

            return response;
        }

        public bool? DisplayDialog<T>(DialogBase<T> dialog) where T : class, new()
        {
            // The dialog's result is passed back unchanged, including null.
            return windowManager.ShowDialog(new CustomDialogViewModel<T>(dialog));
        }

        /// <summary>
        /// Defaults to no caption, while the Screen overload below defaults to showing one.
        /// </summary>
        public bool? DisplayDialog<T>(bool displayCaption = false) where T : Screen
        {
            // Resolves the screen from the container, so T must be registered there.
            return DisplayDialog(IoC.Get<T>(), displayCaption);
        }

        public bool? DisplayDialog(Screen dialog, bool displayCaption = true)
        {
            // Window settings are passed as a dynamic object matched to window property names.
            dynamic settings = new ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The null argument leaves the dialog without a context value; the settings are
            // applied to the created window.
            return windowManager.ShowDialog(new DialogViewModel(dialog, displayCaption), null, settings);
        }

        public bool? DisplayWindow(Screen window, bool isModal = false)
        {
            // A modal window returns its dialog result, while a modeless one returns null at once
            // because ShowWindow does not wait.
            if (isModal)
            {
                return windowManager.ShowDialog(window);
            }

            windowManager.ShowWindow(window);
            return null;
        }

        /// <summary>
        /// A null exception is ignored; anything else is logged before it is shown.
        /// </summary>
        public void DisplayException(Exception ex)
        {
            if (ex != null)
            {
                // Logging comes before any branch, so every non-null exception is logged whatever
                // its type.
                logger.Error(ex);

                // An AggregateException is checked first, so an HmrcApiException inside it goes
                // through this branch and never gets the HMRC heading or additional errors from
                // the branch below.
                if (ex is AggregateException)
                {
                    var aggregation = ex as AggregateException;
                    // Example: inner exceptions A, null, B give a count of 3, so the text reads
                    // "Error 1: A" then "Error 2: B".
                    var errorNo = 1;

                    // The aggregate's own message heads the text; with the AppendLine before each
                    // entry, a blank line separates it from the first error.
                    var message = new StringBuilder(aggregation.Message);
                    message.AppendLine();

                    // "Error n:" prefixes appear only with more than one inner exception;
                    // numbering skips nulls.
                    var addError = aggregation.InnerExceptions.Count > 1;

                    foreach (var e in aggregation.InnerExceptions)
                    {
                        if (e != null)
                        {
                            message.AppendLine();

                            if (addError)
                            {
                                message.Append($"Error {errorNo}: ");
                            }

                            if (e is HmrcApiException)
                            {
                                var apiException = e as HmrcApiException;
                                // API errors use ToString to include their full detail.
                                message.AppendLine(apiException.ToString());
                            }
                            else
                            {
                                // Only the inner exception's own message is used here, not its
                                // inner chain as in ExtractErrors.
                                message.AppendLine(e.Message);
                            }

                            errorNo++;
                        }
                    }

                    ShowMessage(message.ToString(), DialogType.Error);
                }
                else if (ex is DataValidationException)
                {
                    dynamic popupSettings = new ExpandoObject();
                    popupSettings.ResizeMode = ResizeMode.NoResize;

                    // Validation failures are shown as a list in a captionless dialog instead of
                    // as error text.
                    DisplayDialog(new DataValidationViewModel((ex as DataValidationException).Validations), false);
                }
                else if (ex is HmrcApiException)
                {
                    var hmrcException = ex as HmrcApiException;
                    // Example: a message "Bad request" becomes "An error occurred while calling
                    // the HMRC API: Bad request".
                    var message = new StringBuilder("An error occurred while calling the HMRC API: " + hmrcException.Message);

                    if (hmrcException.AdditionalErrors.Any())
                    {
                        message.AppendLine();
                        message.AppendLine();
                        message.AppendLine("Additional information:");

                        foreach (var apiError in hmrcException.AdditionalErrors)
                        {
                            if (apiError != null)
                            {
                                // Additional messages are appended with no separator between them.
                                message.Append(apiError.Message);
                            }
                        }
                    }

                    // Additional errors that are all null still leave the "Additional
                    // information:" heading in place.
                    ShowMessage(message.ToString(), DialogType.Error);
                }
                else if (ex is InvalidLicenceException)
                {
                    // Licence errors ask the message display to show licence details.
                    ShowMessage(ExtractErrors(ex), DialogType.Error,null, true);
                }
                else
                {
                    // Any other exception shows its whole inner-exception chain as one error
                    // message.
                    ShowMessage(ExtractErrors(ex), DialogType.Error);
                }
            }
        }

        public void DisplayValidationErrors(System.Collections.Generic.IEnumerable<DataValidation> validations)
        {
            var validationViewModel = new DataValidationViewModel(validations);

            // Uses the same display path as the DataValidationException branch of
            // DisplayException.
            DisplayDialog(validationViewModel, false);
        }

        /// <summary>
        /// Joins the message chain down all inner exceptions, separated by blank lines.
        /// </summary>
        private string ExtractErrors(Exception ex)
        {
            // A null exception yields an empty string; this only happens for an inner exception,
            // since DisplayException never passes null.
            string message = string.Empty;

            if (ex != null)
            {
                message = ex.Message;

                if (ex.InnerException != null)
                {
                    // Example: an outer "A" with inner "B" gives "A", two line breaks, then "B";
                    // deeper chains recurse the same way.
                    message += Environment.NewLine + Environment.NewLine + ExtractErrors(ex.InnerException);
                }
            }

            return message;
        }
    }
}
