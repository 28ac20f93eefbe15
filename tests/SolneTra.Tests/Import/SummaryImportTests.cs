/*
 * Tests the four single-period summary importers, each picked by its Name from the
 * IVatImportSummaryService exports of a MEF container. All four are fed the same nine box figures,
 * as a Sage CSV, a hand-built Solar workbook, a plain CSV or clipboard text. UserAtDialogs lets
 * the test answer each importer's screen by setting the path or text and running its import
 * command. After each run, the summary saved for a fresh period must match the expected figures,
 * and the import usage record must count the source once. A short file must instead raise one
 * error and save nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI.BaseClasses;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Imports;
using SolneTra.Domain.Models;
using SolneTra.Tests.Data;
using Xunit;
using SageImport = SolneTra.Import.Sage.ViewModels.SummaryImportViewModel;
using SolarImport = SolneTra.Import.Solar.ViewModels.SummaryImportViewModel;

namespace SolneTra.Tests.Import
{
    /// <summary>Stands in for the dialogs (SolneTra.Common.UI's WPF messaging service does not load under Mono): the test acts as the user on each screen shown.</summary>
    public class UserAtDialogs : IMessagingService
    {
        /// <summary>
        /// Called with each screen that DisplayDialog shows. The default does nothing, which leaves
        /// the dialog result null.
        /// </summary>
        public Action<Screen> User = screen => { };
        /// <summary>
        /// Messages and exceptions are collected rather than shown, so tests can assert on them.
        /// </summary>
        public List<string> Messages = new List<string>();
        public List<Exception> Errors = new List<Exception>();

        /// <summary>Runs a screen's action as a click would, off the test's synchronisation context.</summary>
        public static void Click(Func<Task> action) => Task.Run(action).Wait();

        /// <summary>
        /// The screen gets a parent Window whose TryClose records the result instead of closing
        /// anything. The recorded value, or null if nothing was recorded, is what this returns.
        /// </summary>
        public bool? DisplayDialog(Screen dialog, bool displayCaption = true)
        {
            var window = new Window();
            dialog.Parent = window;
            User(dialog);
            return window.Result;
        }

        public DialogResponse ShowMessage(string message, DialogType dialogueType, string header = null, bool displayLicence = false)
        {
            // Every message is answered Ok, whatever its type.
            Messages.Add(message);
            return DialogResponse.Ok;
        }

        /// <summary>
        /// The answer given at the finalise prompt. A test sets DeferSubmission to have periods
        /// finalised without being sent.
        /// </summary>
        public DialogResponse Finalise = DialogResponse.SubmitImmediately;
        public DialogResponse ShowFinalisePeriodDialog(bool fromBulkImport = false) => Finalise;
        /// <summary>
        /// Calls to these overloads throw, so a flow that uses one fails the test.
        /// </summary>
        public bool? DisplayDialog<T>(DialogBase<T> dialog) where T : class, new() => throw new NotSupportedException();
        public bool? DisplayDialog<T>(bool displayCaption = false) where T : Screen => throw new NotSupportedException();
        public bool? DisplayWindow(Screen window, bool isModal = false) => throw new NotSupportedException();
        /// <summary>
        /// Exceptions are recorded instead of thrown; tests assert that the list is empty or holds
        /// exactly one.
        /// </summary>
        public void DisplayException(Exception ex) => Errors.Add(ex);
        public void DisplayValidationErrors(IEnumerable<DataValidation> validations) { }

        private class Window : Screen
        {
            /// <summary>
            /// Stays null until TryClose is called.
            /// </summary>
            public bool? Result;
            public override void TryClose(bool? dialogResult = null) => Result = dialogResult;
        }
    }

    /// <summary>The four summary importers as the VAT period screen gets them from MEF, each run on a file or text of one period's nine boxes.</summary>
    [Collection("Database")]
    public class SummaryImportTests : DatabaseTest
    {
        /// <summary>
        /// Box 5 is given as negative, but the saved summary is expected to hold 600.25. Box 6's
        /// 5000.99 is expected to be saved as 5000.
        /// </summary>
        private static readonly string[] Boxes = { "1000.50", "0", "1000.50", "400.25", "-600.25", "5000.99", "2000", "0", "0" };
        private readonly UserAtDialogs dialogs = new UserAtDialogs();
        /// <summary>
        /// The folder is created on construction; files of the same name are overwritten.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SolneTraImportTests")).FullName;
        private int periodId;

        /// <summary>
        /// Each call signs in, saves a client and adds one period, keeping the period's id for
        /// AssertSavedAsync.
        /// </summary>
        private async Task<VatSummaryEntity> ImportAsync(string source, Action<Screen> user)
        {
            await SignInOwnerAsync();
            var client = await Data.Clients.SaveClientDetailsAsync(Business("Acme Ltd", "123456789"));
            periodId = (await Data.VAT.AddVatPeriodAsync(new VatUpdatePeriodEntity { ClientId = client.Id, PeriodStart = new DateTime(2024, 1, 1), PeriodEnd = new DateTime(2024, 3, 31), HmrcStatus = "O" })).Id;
            // All four importers share the catalogue, so they are told apart by Name; Single
            // throws if none or several match.
            var catalog = new TypeCatalog(typeof(SolneTra.Import.Sage.SageSummaryImport), typeof(SolneTra.Import.Solar.SolarSummaryImport), typeof(SolneTra.Import.Csv.CsvSummaryImport), typeof(SolneTra.Import.VatClipboardImport));
            var container = new CompositionContainer(catalog);
            container.ComposeExportedValue<IMessagingService>(dialogs);
            container.ComposeExportedValue(Data);
            // The user callback is set before Import, so it is in place when the importer opens
            // its screen.
            dialogs.User = user;
            // The summary is returned as Import gives it, or null on failure, which is what
            // MalformedFile checks.
            return container.GetExportedValues<IVatImportSummaryService>().Single(x => x.Name == source).Import(periodId);
        }

        private async Task AssertSavedAsync(VatSummaryEntity imported, string process)
        {
            // Errors are checked first, so a failed import shows its exception rather than a
            // mismatch on the figures.
            Assert.Empty(dialogs.Errors);
            var saved = await Data.VAT.GetVatSummaryAsync(periodId);
            var expected = new[] { 1000.50m, 0m, 1000.50m, 400.25m, 600.25m, 5000m, 2000m, 0m, 0m };
            // The figures are compared in box order, 1 to 9.
            Assert.Equal(expected, new[] { saved.VatDueSales, saved.VatDueAcquisitions, saved.TotalVatDue, saved.VatReclaimedCurrPeriod, saved.NetVatDue, saved.TotalValueSalesExVAT, saved.TotalValuePurchasesExVAT, saved.TotalValueGoodsSuppliedExVAT, saved.TotalAcquisitionsExVAT });
            Assert.Equal(saved.NetVatDue, imported.NetVatDue);
            // The usage record must hold the source with a count of 1, e.g. "[Sage=1]".
            Assert.Contains($"[{process}=1]", await Data.VAT.GetImportUsageAsync());
        }

        private string WriteFile(string name, IEnumerable<string> lines)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>A workbook of one sheet: each row a label in column A (a number cell where the label is a number) and an amount in column E.</summary>
        private string WriteWorkbook(params (string Label, string Amount)[] rows)
        {
            // The file name is fixed, so each call replaces the workbook.
            var path = Path.Combine(folder, "solar.xlsx");
            // The package holds three parts: the workbook listing one sheet, the relationship
            // pointing its rId1 at the sheet, and the sheet's rows.
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                // The writer is disposed after each entry, because an archive in create mode
                // allows only one entry to be open at a time.
                void Add(string name, string xml) { using (var writer = new StreamWriter(zip.CreateEntry(name).Open())) writer.Write(xml); }
                const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main", rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
                Add("xl/workbook.xml", $"<workbook xmlns=\"{main}\" xmlns:r=\"{rel}\"><sheets><sheet name=\"VAT\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                Add("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{rel}/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
                // Tuple i becomes sheet row i+1, so the third tuple fills A3 and E3. A label that
                // parses as a decimal becomes a number cell; any other label becomes an inline
                // string.
                Add("xl/worksheets/sheet1.xml", $"<worksheet xmlns=\"{main}\"><sheetData>" + string.Concat(rows.Select((x, i) =>
                    $"<row r=\"{i + 1}\">" + (decimal.TryParse(x.Label, out _) ? $"<c r=\"A{i + 1}\"><v>{x.Label}</v></c>" : $"<c r=\"A{i + 1}\" t=\"inlineStr\"><is><t>{x.Label}</t></is></c>") +
                    $"<c r=\"E{i + 1}\"><v>{x.Amount}</v></c></row>")) + "</sheetData></worksheet>");
            }
            return path;
        }

        [Fact]
        public async Task Sage_ReadsTheAmountColumnOfTheNineBoxRows()
        {
            // Each line holds a box label, a description and the amount, with the amount in the
            // third column.
            var path = WriteFile("sage.csv", Boxes.Select((x, i) => $"Box {i + 1},VAT return line {i + 1},{x}"));
            var imported = await ImportAsync("Sage Accounts", screen => { ((SageImport)screen).Path = path; UserAtDialogs.Click(((SageImport)screen).ImportAsync); });
            await AssertSavedAsync(imported, "Sage");
        }

        [Fact]
        public async Task Solar_ReadsTheBoxRowsOfTheWorkbook()
        {
            // Two heading rows come before the boxes, so Box 1 falls on sheet row 3. The first
            // heading row becomes a number cell.
            var path = WriteWorkbook(new[] { ("2024", "0"), ("VAT return for period 01/01/2024 to 31/03/2024", "0") }.Concat(Boxes.Select((x, i) => ($"Box {i + 1}", x))).ToArray());
            var imported = await ImportAsync("Solar Accounts", screen => { ((SolarImport)screen).Path = path; UserAtDialogs.Click(((SolarImport)screen).ImportAsync); });
            await AssertSavedAsync(imported, "Solar");
        }

        [Fact]
        public async Task Csv_ReadsTheLastValueOfEachRowAfterTheHeader()
        {
            // The amounts are quoted, and FirstRowIsHeader marks the "Box,Amount" line as a
            // header.
            var path = WriteFile("summary.csv", new[] { "Box,Amount" }.Concat(Boxes.Select((x, i) => $"Box {i + 1},\"{x}\"")));
            var imported = await ImportAsync("CSV File", screen =>
            {
                var vm = (SolneTra.Import.Csv.ViewModels.SummaryVatImportViewModel)screen;
                vm.Path = path;
                vm.FirstRowIsHeader = true;
                UserAtDialogs.Click(vm.ImportAsync);
            });
            await AssertSavedAsync(imported, "CSV");
        }

        [Fact]
        public async Task Clipboard_ReadsNineLines()
        {
            var text = string.Join(Environment.NewLine, Boxes);
            // The clipboard screen is given the text directly: nine lines joined by the platform
            // newline.
            var imported = await ImportAsync("Clipboard", screen => UserAtDialogs.Click(() => ((SolneTra.Import.ViewModels.ImportFromClipboardViewModel)screen).ImportTextAsync(text)));
            await AssertSavedAsync(imported, "Clipboard");
        }

        [Fact]
        public async Task MalformedFile_IsReportedAndNothingSaved()
        {
            // Only three box rows are written, fewer than the nine the importer's error asks for.
            var path = WriteFile("short.csv", Boxes.Take(3).Select((x, i) => $"Box {i + 1},line,{x}"));
            var imported = await ImportAsync("Sage Accounts", screen => { ((SageImport)screen).Path = path; UserAtDialogs.Click(((SageImport)screen).ImportAsync); });

            // A failed import returns null, reports a single exception about the row count and
            // stores no summary.
            Assert.Null(imported);
            Assert.Contains("row count of at least 9", Assert.Single(dialogs.Errors).Message);
            Assert.Null(await Data.VAT.GetVatSummaryAsync(periodId));
        }
    }
}
