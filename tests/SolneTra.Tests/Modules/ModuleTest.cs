/*
 * Prepares the client modules for tests. Once the API test base has started, a MEF container built
 * from the module view models, practice stats, audit log, navigation and printing types receives
 * the data, domain, event aggregator and Desk. Each home screen module is then initialised for the
 * signed-in client. Desk answers every question Yes and records messages, errors and opened
 * windows. PeriodWithBoxesAsync adds an HMRC obligation, syncs it into a period and saves its
 * boxes and liability. Printed reads back the text of the last report window Desk received.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;
using PdfSharp.Pdf;
using SolneTra.Common.UI.BaseClasses;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Common.UI.Services;
using SolneTra.Common.UI.ViewModels.Audit;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using SolneTra.Printing;
using SolneTra.Printing.Base;
using SolneTra.Printing.ViewModels;
using SolneTra.Tests.Api;
using SolneTra.Tests.Printing;
using SolneTra.VAT.Model;

namespace SolneTra.Tests.Modules
{
    /// <summary>The user at the module screens: answers questions Yes, keeps what is shown.</summary>
    internal class Desk : IMessagingService
    {
        /// <summary>
        /// These lists record entries in order of arrival; Printed takes the last window.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        public readonly List<Exception> Errors = new List<Exception>();
        public readonly List<Screen> Windows = new List<Screen>();

        public DialogResponse ShowMessage(string message, DialogType dialogueType, string header = null, bool displayLicence = false)
        {
            Messages.Add(message);
            // Questions get Yes, so any confirmation the modules ask for is accepted; every other
            // message gets Ok.
            return dialogueType == DialogType.Question ? DialogResponse.Yes : DialogResponse.Ok;
        }

        /// <summary>
        /// Windows are kept instead of shown, and each one counts as opened successfully.
        /// </summary>
        public bool? DisplayWindow(Screen window, bool isModal = false) { Windows.Add(window); return true; }
        public void DisplayException(Exception ex) => Errors.Add(ex);
        /// <summary>
        /// The finalise prompt is always answered DeferSubmission.
        /// </summary>
        public DialogResponse ShowFinalisePeriodDialog(bool fromBulkImport = false) => DialogResponse.DeferSubmission;
        /// <summary>
        /// All dialogs return null, as if closed without a result.
        /// </summary>
        public bool? DisplayDialog<T>(DialogBase<T> dialog) where T : class, new() => null;
        public bool? DisplayDialog<T>(bool displayCaption = false) where T : Screen => null;
        public bool? DisplayDialog(Screen dialog, bool displayCaption = true) => null;
        public void DisplayValidationErrors(IEnumerable<DataValidation> validations) { }
    }

    /// <summary>
    /// The client modules as the desktop program composes them (by a TypeCatalog, since their assemblies
    /// hold WPF types), on the HMRC stand-in, for the signed-in owner's business client.
    /// </summary>
    public abstract class ModuleTest : ApiTest
    {
        /// <summary>
        /// The first day of the month three months before this one. As a static it is computed once
        /// per run.
        /// </summary>
        protected static readonly DateTime QuarterStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-3);
        internal readonly Desk Desk = new Desk();
        protected IEnumerable<IClientHomeScreen> Modules;
        protected IModulePracticeStats Stats;
        protected IPrintingService Printing;

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            var container = new CompositionContainer(new TypeCatalog(typeof(Blank.ViewModels.ClientHomeScreenViewModel), typeof(Payments.ViewModels.ClientHomeScreenViewModel),
                typeof(Submissions.ViewModels.ClientHomeScreenViewModel), typeof(VAT.ModulePracticeStats), typeof(ClientAuditLogsViewModel), typeof(ScreenNavigationService), typeof(PrintingService)));
            // The shared services go into one batch, so Compose meets the modules' imports of them
            // together.
            var batch = new CompositionBatch();
            batch.AddExportedValue(Data);
            batch.AddExportedValue(Domain);
            batch.AddExportedValue<IEventAggregator>(Events);
            batch.AddExportedValue<IMessagingService>(Desk);
            container.Compose(batch);
            Modules = container.GetExportedValues<IClientHomeScreen>();
            Stats = container.GetExportedValue<IModulePracticeStats>();
            Printing = container.GetExportedValue<IPrintingService>();
            // The current client is set to the same id that every module is initialised with
            // below.
            Data.CurrentClientId = Client.Id;
            foreach (var module in Modules) module.Initialise(Client.Id);
        }

        /// <summary>
        /// Throws unless exactly one module is of type T.
        /// </summary>
        protected T Module<T>() => Modules.OfType<T>().Single();

        /// <summary>An HMRC obligation synced into a period whose nine boxes are typed in, as the period screen saves them on leaving.</summary>
        internal async Task<(VatUpdatePeriodEntity Period, VatPeriod Boxes)> PeriodWithBoxesAsync(decimal sales, decimal reclaimed, string key = "18A1", DateTime? due = null)
        {
            // Key 18A1 takes the quarter starting at QuarterStart; any other key takes the quarter
            // before it.
            var start = key == "18A1" ? QuarterStart : QuarterStart.AddMonths(-3);
            // Unless given, the due date is four months and six days after the quarter's start.
            Server.Hmrc.AddObligation(Vrn, key, start, start.AddMonths(3).AddDays(-1), due ?? start.AddMonths(4).AddDays(6));
            // Obligations are synced into the client's periods before the new one is looked up by
            // its key.
            await Domain.CheckObligationPeriodsAsync(Client.Id, true, false, true);
            var period = (await Data.VAT.GetUpdatePeriodsAsync(Client.Id)).Single(x => x.HmrcPeriodId == key);
            // Box 6 is set to five times the sales VAT, so sales of 100 give a Box 6 of 500.
            var boxes = new VatPeriod(period.HmrcPeriodId, await Data.VAT.GetVatSummaryAsync(period.Id)) { VatDueSales = sales, VatReclaimedCurrPeriod = reclaimed, TotalValueSalesExVAT = sales * 5 };
            boxes.CalculateSummary();
            // The boxes are saved, and the liability is stored as the NetVatDue that
            // CalculateSummary produced.
            await Data.VAT.UpdateVatSummaryAsync(boxes.GetModel(period.Id));
            await Data.VAT.UpdatePeriodLiabilityAsync(period.Id, boxes.NetVatDue);
            return (period, boxes);
        }

        /// <summary>The text of the report last opened in the PDF viewer, as "Save as PDF" writes it.</summary>
        protected string Printed()
        {
            // The last window Desk received must be the PDF viewer, otherwise the cast throws.
            var document = ((PdfViewerViewModel)Desk.Windows.Last()).PrintDocument;
            document.RenderPage(false);
            // The rendered document lives in PrintingBase's private pdfDoc field and is read by
            // reflection.
            var pdf = (PdfDocument)typeof(PrintingBase).GetField("pdfDoc", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(document);
            var stream = new MemoryStream();
            // Passing false leaves the memory stream open so it can be read back.
            pdf.Save(stream, false);
            return PrintingServiceTests.PdfText(stream);
        }
    }
}
