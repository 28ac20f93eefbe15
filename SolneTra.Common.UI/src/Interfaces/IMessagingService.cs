/*
 * Declares the dialog outcome and dialog kind enums and the messaging service that shows messages,
 * dialogs, windows, exceptions and validation lists. The DisplayDialog overloads return a nullable
 * bool, and the DialogBase overload carries the same class-with-parameterless-constructor
 * constraint as DialogBase itself.
 */
using SolneTra.Common.UI.BaseClasses;
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using SolneTra.Domain;

namespace SolneTra.Common.UI.Interfaces
{
    public enum DialogResponse
    {
        Ok,
        Yes,
        No,
        Cancel,
        SubmitImmediately,
        DeferSubmission
    }

    public enum DialogType
    {
        Message,
        Error,
        Question,
        Successs
    }

    public interface IMessagingService
    {
        DialogResponse ShowMessage(string message, DialogType dialogueType, string header = null, bool displayLicence = false);

        DialogResponse ShowFinalisePeriodDialog(bool fromBulkImport = false);

        bool? DisplayDialog<T>(DialogBase<T> dialog) where T : class, new();

        bool? DisplayDialog<T>(bool displayCaption = false) where T : Screen;

        bool? DisplayDialog(Screen dialog, bool displayCaption = true);

        bool? DisplayWindow(Screen window, bool isModal = false);

        void DisplayException(Exception ex);

        void DisplayValidationErrors(IEnumerable<DataValidation> validations);
    }
}
