/*
 * Drives the bulk VAT import end to end. A CSV of box rows is written, and the import service is
 * composed by MEF with the test's dialog service. Each screen the service opens is answered as a
 * user would: choose the file, create the offered clients, ignore bad rows and process the rest.
 * The view models met along the way are kept so the tests can check what was offered, reported and
 * processed. The database and the returns held by the HMRC server are then checked. Each test
 * first buys a licence and adds HMRC obligations that the rows' period ends fall in.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces.Imports;
using SolneTra.Import.Csv;
using SolneTra.Import.Csv.ViewModels;
using SolneTra.Tests.Api;
using Xunit;

namespace SolneTra.Tests.Import
{
    /// <summary>
    /// The shared Database collection stops xUnit from running these tests in parallel with other
    /// tests that use the same database.
    /// </summary>
    [Collection("Database")]
    public class BulkImportTests : ApiTest
    {
        private readonly UserAtDialogs dialogs = new UserAtDialogs();
        /// <summary>
        /// Each of these is set by the user callback when its screen appears and stays null until
        /// then, so an assertion on a screen that never opened fails on null.
        /// </summary>
        private NewClientListViewModel offered;
        private RowImportErrorsViewModel reported;
        private ProcessImportsViewModel processed;

        /// <summary>Runs the bulk import on a mapped CSV of these rows, the test acting as the user who creates the new clients.</summary>
        private bool Import(params string[] rows)
        {
            // Every call uses the same temp path, so each import overwrites the previous file.
            var path = Path.Combine(Path.GetTempPath(), "SolneTraBulkImport.csv");
            // The header names the columns in the order the rows give them: VAT number, period
            // end, the nine boxes, then company name.
            File.WriteAllLines(path, new[] { "VAT Number,Period End,Box 1,Box 2,Box 3,Box 4,Box 5,Box 6,Box 7,Box 8,Box 9,Company Name" }.Concat(rows));
            // The callback is set before the import starts, because every screen shown through
            // DisplayDialog is handed to it.
            dialogs.User = screen =>
            {
                // Matching on the view model's type answers the screens in whatever order they
                // come. A screen of any other type is left alone, and DisplayDialog then returns
                // null.
                switch (screen)
                {
                    case BulkVatImportContainerViewModel file:
                        (file.Path, file.FirstRowIsHeader, file.CreateNewClients) = (path, true, true);
                        file.Next();
                        // Click runs the async command on the thread pool and blocks until it
                        // ends, so the dialog returns only after that step has finished.
                        UserAtDialogs.Click(file.ImportAsync);
                        break;
                    case NewClientListViewModel clients:
                        // The offered list is kept so the test can check which VAT numbers were
                        // new, and then every client is created.
                        UserAtDialogs.Click((offered = clients).CreateClientsAsync);
                        break;
                    case RowImportErrorsViewModel errors:
                        (reported = errors).IgnoreAndContinue();
                        break;
                    case ProcessImportsViewModel process:
                        UserAtDialogs.Click((processed = process).ProcessAsync);
                        break;
                }
            };
            // Only the bulk service's type is catalogued. Its imports must be met by the exported
            // values below, otherwise MEF throws on composition.
            var container = new CompositionContainer(new TypeCatalog(typeof(VatImportBulkService)));
            container.ComposeExportedValue<IMessagingService>(dialogs);
            container.ComposeExportedValue(Data);
            container.ComposeExportedValue(Domain);
            return container.GetExportedValue<IVatImportBulkService>().Import();
        }

        [Fact]
        public async Task MappedCsv_NewClientsCreatedBadRowsReportedAndTheRestSubmitted()
        {
            await BuyLicenceAsync();
            // The quarter runs from three months before the first of this month to the day before
            // that first.
            var start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-3);
            var end = start.AddMonths(3).AddDays(-1);
            // Both obligations cover the same quarter and are due 37 days after it ends, so each
            // valid row's period end matches one of them.
            Server.Hmrc.AddObligation(Vrn, "18A1", start, end, end.AddDays(37));
            Server.Hmrc.AddObligation("987654321", "18A2", start, end, end.AddDays(37));

            // Row 1 is the existing client and row 2 a VAT number the database lacks. Row 3 has
            // both an unreadable date and a non-numeric Box 1.
            Assert.True(Import(
                $"{Vrn},{end:yyyy-MM-dd},1000.50,0,1000.50,400.25,600.25,5000,2000,0,0,Acme Ltd",
                $"987654321,{end:yyyy-MM-dd},100,0,100,150,-50,500,750,0,0,Newco Ltd",
                $"{Vrn},the end,abc,0,0,0,0,0,0,0,0,Acme Ltd"));

            Assert.Empty(dialogs.Errors);
            // Only the unknown VAT number is offered, named from its row's Company Name column.
            Assert.Equal(("987654321", "Newco Ltd"), (offered.NewClients.Single().VatNumber, offered.NewClients.Single().ClientName));
            var badRow = reported.Rows.Single();
            // RowIndex counts data rows from 1 after the header, so the third data row is 3.
            Assert.Equal(3, badRow.RowIndex);
            // Box errors are expected before the date error, although the date column comes first.
            Assert.Equal(new[] { "Box 1 is not a valid monetary value", "'Period End' is not a valid date" }, badRow.Errors);
            Assert.Equal(("2 of 3 periods imported", ""), (processed.SuccessMessage, processed.FailedMessage));
            Assert.Equal(1000.50m, (decimal)Server.Hmrc.GetReturn(Vrn, "18A1")["vatDueSales"]);
            // Row 2's Box 5 is -50, but HMRC is expected to hold 50.
            Assert.Equal(50m, (decimal)Server.Hmrc.GetReturn("987654321", "18A2")["netVatDue"]);
            var newco = await Data.Clients.GetClientFromVatNumberAsync("987654321");
            Assert.Equal(PeriodStatus.Accepted, (await Data.VAT.GetUpdatePeriodsAsync(newco.Id)).Single().Status);
            var history = (await Data.VAT.GetBulkImportHistoryAsync()).Single();
            // All three rows are counted, with two accepted and none rejected; the row dropped at
            // the error screen does not count as rejected.
            Assert.Equal((3, 2, 0), (history.TotalRows, history.TotalAccepted, history.TotalRejected));
        }

        [Fact]
        public async Task NewClientWithTwoPeriods_FinaliseLater_BothFinalisedAndNoneSubmitted()
        {
            await BuyLicenceAsync();
            // The two consecutive quarters start six months before the first of this month, and
            // each is due one month after it ends.
            var start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-6);
            Server.Hmrc.AddObligation("987654321", "18A1", start, start.AddMonths(3).AddDays(-1), start.AddMonths(4));
            Server.Hmrc.AddObligation("987654321", "18A2", start.AddMonths(3), start.AddMonths(6).AddDays(-1), start.AddMonths(7));
            // Deferring at the finalise prompt is expected to finalise the periods without sending
            // them.
            dialogs.Finalise = DialogResponse.DeferSubmission;

            Assert.True(Import(
                $"987654321,{start.AddMonths(3).AddDays(-1):yyyy-MM-dd},100,0,100,150,-50,500,750,0,0,Newco Ltd",
                $"987654321,{start.AddMonths(6).AddDays(-1):yyyy-MM-dd},200,0,200,50,150,1000,250,0,0,Newco Ltd"));

            Assert.Equal(("2 of 2 periods imported", ""), (processed.SuccessMessage, processed.FailedMessage));
            var newco = await Data.Clients.GetClientFromVatNumberAsync("987654321");
            Assert.Equal(new[] { PeriodStatus.Finalised, PeriodStatus.Finalised }, (await Data.VAT.GetUpdatePeriodsAsync(newco.Id)).Select(x => x.Status).ToArray());
            // No return exists on the HMRC server for the first period, so deferring sent nothing.
            Assert.Null(Server.Hmrc.GetReturn("987654321", "18A1"));
        }
    }
}
