/*
 * Exported through MEF as a VAT summary import service named "Solar Accounts". Import opens a
 * SummaryImportViewModel for the given period as a dialog through the messaging service. It
 * returns the view model's VatSummary only when the dialog result is true, and returns null
 * otherwise.
 */
using System.ComponentModel.Composition;

using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Interfaces;

using SolneTra.Import.Solar.ViewModels;


namespace SolneTra.Import.Solar
{
	[Export(typeof(SolneTra.Domain.Interfaces.Imports.IVatImportSummaryService))]
	class SolarSummaryImport : SolneTra.Domain.Interfaces.Imports.IVatImportSummaryService
	{
		readonly IMessagingService messagingService;
		readonly IDataRepository dataRepository;

		[ImportingConstructor]
		public SolarSummaryImport(IMessagingService messagingService, IDataRepository dataRepository)
		{
			this.messagingService = messagingService;
			this.dataRepository = dataRepository;
		}

		public string Name
		{
			get { return "Solar Accounts"; }
		}

		public string IconKind
		{
			get { return "FileExcel"; }
		}
		public SolneTra.Domain.Models.VatSummaryEntity Import(int periodId)
		{
			var importViewModel = new SummaryImportViewModel(dataRepository, messagingService, periodId);
			var dialog = messagingService.DisplayDialog(importViewModel, false);
			// A null or false result, such as a cancel or a closed window, yields null.
			if (dialog.HasValue && dialog.Value) { return importViewModel.VatSummary; }
			return null;
		}
	}
}
