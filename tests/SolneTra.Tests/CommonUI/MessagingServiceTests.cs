/*
 * Drives MessagingService through a fake window manager and an event catcher to check which
 * messages become dialogs and which become banner events. UserAtWindow records each model it is
 * given. For a dialog it also attaches a plain Window object as the view, activates the model, and
 * runs the User action in place of a person. It then returns whatever DialogResult closing left on
 * that object. Catcher collects every message of one type published on the event aggregator. The
 * test class composes only MessagingService, supplying itself as a logger that drops everything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Caliburn.Micro;
using SolneTra.Common.UI.Events;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Common.UI.Services;
using SolneTra.Common.UI.ViewModels;
using SolneTra.Domain.Interfaces;
using Xunit;

namespace SolneTra.Tests.CommonUI
{
    /// <summary>Stands at the window: shows the dialog's model, lets the test act as the user, returns the window's result.</summary>
    public class UserAtWindow : IWindowManager
    {
        /// <summary>
        /// By default the user does nothing, so the dialog returns the window's initial
        /// DialogResult, which is null.
        /// </summary>
        public Action<object> User = model => { };
        public List<object> Shown = new List<object>();

        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            Shown.Add(rootModel);
            // Caliburn.Micro closes a dialog's view through reflection, using a DialogResult
            // property or a Close method. This small class gives it both, so TryClose(true/false)
            // ends up setting DialogResult here.
            var window = new Window();
            ((IViewAware)rootModel).AttachView(window);
            ScreenExtensions.TryActivate(rootModel);
            User(rootModel);
            return window.DialogResult;
        }

        /// <summary>
        /// Plain windows are only recorded: no view, no activation and no user action.
        /// </summary>
        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null) => Shown.Add(rootModel);

        public class Window
        {
            public bool? DialogResult { get; set; }
            public void Close() { }
        }
    }

    public class Catcher<T> : IHandle<T>
    {
        public List<T> Received = new List<T>();
        public void Handle(T message) => Received.Add(message);
    }

    /// <summary>DisplayException is not run here: its method holds a dynamic call site typed with WPF's ResizeMode, which Mono cannot load.</summary>
    public class MessagingServiceTests : ILogger
    {
        private readonly UserAtWindow window = new UserAtWindow();
        private readonly Catcher<DisplayMessageEvent> banner = new Catcher<DisplayMessageEvent>();
        private readonly IMessagingService service;

        /// <summary>
        /// MEF fills MessagingService's imports from the batch: this fake window manager, this
        /// no-op logger and a real aggregator. The banner catcher is subscribed to that aggregator
        /// before composition.
        /// </summary>
        public MessagingServiceTests()
        {
            var events = new EventAggregator();
            events.Subscribe(banner);
            var container = new CompositionContainer(new TypeCatalog(typeof(MessagingService)));
            var batch = new CompositionBatch();
            batch.AddExportedValue<IWindowManager>(window);
            batch.AddExportedValue<ILogger>(this);
            batch.AddExportedValue<IEventAggregator>(events);
            container.Compose(batch);
            service = container.GetExportedValue<IMessagingService>();
        }

        [Fact]
        public void Question_ReturnsWhatTheUserChose()
        {
            // OK on a question gives Yes. With no caption passed, the dialog's caption is
            // "Confirm".
            window.User = model => ((QuestionDialogViewModel)model).OK();
            Assert.Equal(DialogResponse.Yes, service.ShowMessage("Delete the client?", DialogType.Question));
            Assert.Equal("Confirm", ((QuestionDialogViewModel)window.Shown[0]).Caption);

            // Dismissing gives No. Questions are never published to the banner.
            window.User = model => ((QuestionDialogViewModel)model).DismissMessage();
            Assert.Equal(DialogResponse.No, service.ShowMessage("Delete the client?", DialogType.Question, "Delete"));
            Assert.Empty(banner.Received);
        }

        [Fact]
        public void OtherTypes_GoToTheBannerAndAnswerOk()
        {
            // Any non-question type is published as a DisplayMessageEvent and answers Ok at once,
            // without opening a window.
            Assert.Equal(DialogResponse.Ok, service.ShowMessage("Saved", DialogType.Successs, "Done"));

            var shown = Assert.Single(banner.Received);
            Assert.Equal(DialogType.Successs, shown.DialogType);
            Assert.Equal("Saved", shown.Message);
            Assert.Equal("Done", shown.Caption);
            Assert.False(shown.DisplayLicenceLink);
            Assert.Empty(window.Shown);
        }

        [Fact]
        public void FinalisePeriodDialog_AnswersNowLaterOrCancel()
        {
            // Continue alone means submit now. Negating the immediate choice first and then
            // continuing means defer. Cancel gives Cancel.
            window.User = model => ((FinalisePeriodViewModel)model).Continue();
            Assert.Equal(DialogResponse.SubmitImmediately, service.ShowFinalisePeriodDialog());

            window.User = model =>
            {
                ((FinalisePeriodViewModel)model).NegateProcessImmediately();
                ((FinalisePeriodViewModel)model).Continue();
            };
            Assert.Equal(DialogResponse.DeferSubmission, service.ShowFinalisePeriodDialog());

            window.User = model => ((FinalisePeriodViewModel)model).Cancel();
            Assert.Equal(DialogResponse.Cancel, service.ShowFinalisePeriodDialog(true));
        }

        /// <summary>
        /// Logger calls are accepted and discarded so that MessagingService can log without output.
        /// </summary>
        void ILogger.Error(Exception exception) { }
        void ILogger.Info(string format, params object[] args) { }
        void ILogger.Warn(string format, params object[] args) { }
        void ILogger.ProcedureInitiated() { }
        void ILogger.ProcedureInitiated(string parameterFormat, params object[] args) { }
    }
}
