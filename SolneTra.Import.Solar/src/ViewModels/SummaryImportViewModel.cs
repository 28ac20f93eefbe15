/*
 * Imports a VAT summary from an Excel spreadsheet. Browse sets Path, which enables ImportAsync.
 * ImportAsync reads the "box" rows, maps boxes 1 to 9 onto a VatSummaryEntity and validates it. It
 * then saves the entity, records that the Solar import was used, and closes the parent with true.
 * Cancel closes the parent with false. Any exception is shown through the messaging service, and
 * the dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

using Caliburn.Micro;

using Microsoft.Win32;

using ExcelDataReader;

using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;


namespace SolneTra.Import.Solar.ViewModels
{
	class SummaryImportViewModel : Screen
	{
		readonly IDataRepository dataRepository;
		readonly IMessagingService messagingService;
		readonly int periodId;
		string path;


		public SummaryImportViewModel(IDataRepository dataRepository, IMessagingService messagingService, int periodId)
		{
			this.dataRepository = dataRepository;
			this.messagingService = messagingService;
			this.periodId = periodId;
		}

		/// <summary>
		/// Under the Caliburn.Micro "Can" prefix convention, this guards ImportAsync. The Path
		/// setter raises the change notification so bound controls re-check it.
		/// </summary>
		public bool CanImportAsync => !string.IsNullOrEmpty(Path);
		public async Task ImportAsync()
		{
			try
			{
				var rows = ReadFile(Path);
				// Boxes 1 to 5 keep pence. Boxes 6 to 9 are truncated to whole pounds.
				VatSummaryEntity vat = new VatSummaryEntity
				{
					VatPeriodId = periodId,
					VatDueSales = GetAmountForBox(rows, 1),
					VatDueAcquisitions = GetAmountForBox(rows, 2),
					TotalVatDue = GetAmountForBox(rows, 3),
					VatReclaimedCurrPeriod = GetAmountForBox(rows, 4),
					NetVatDue = SolneTraFunctions.SetVatNetDueAmount(GetAmountForBox(rows, 5)),
					TotalValueSalesExVAT = GetAmountForBox(rows, 6, true),
					TotalValuePurchasesExVAT = GetAmountForBox(rows, 7, true),
					TotalValueGoodsSuppliedExVAT = GetAmountForBox(rows, 8, true),
					TotalAcquisitionsExVAT = GetAmountForBox(rows, 9, true),
				};

				// Each validation message becomes an inner exception. The import then jumps to the
				// catch before anything is saved.
				var validation = vat.Validate();
				if (validation.Any())
				{
					throw new AggregateException(validation.Select(x => new Exception(x)));
				}

				await dataRepository.VAT.UpdateVatSummaryAsync(vat);
				await dataRepository.VAT.AddImportUsageAsync(ImportProcess.Solar);

				// This is set before closing, so the caller can read it after a true dialog
				// result.
				VatSummary = vat;
				var parent = this.Parent as Screen;
				parent?.TryClose(true);
			}
			catch (Exception ex)
			{
				messagingService.DisplayException(ex);
			}
		}
		public VatSummaryEntity VatSummary { get; private set; }
		public void Browse()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "Excel files|*.xlsx;*.xls";
			if (dlg.ShowDialog() == true)
			{
				Path = dlg.FileName;
			}
		}
		public void Cancel()
		{
			var parent = this.Parent as Screen;
			parent?.TryClose(false);
		}
		public string Path
		{
			get { return path; }
			set
			{
				if (path != value)
				{
					path = value;
					NotifyOfPropertyChange();
					NotifyOfPropertyChange(() => CanImportAsync);
				}
			}
		}
		List<ImportRow> ReadFile(string path)
		{
			List<ImportRow> rows = new List<ImportRow>();
			if (!File.Exists(path)) { throw new InvalidOperationException($"File not found '{path}'"); }

			using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
			{
				using (var reader = ExcelReaderFactory.CreateReader(stream))
				{
					// This is checked once on the opened sheet, because column index 4 holds the
					// amount read for every box row.
					if (reader.FieldCount < 5)
					{
						throw new InvalidOperationException("The import file is not valid (expecting a field count of at least 5)");
					}
					while (reader.Read())
					{
						var c1 = reader.GetValue(0)?.ToString();
						if (!string.IsNullOrEmpty(c1))
						{
							string lowerCase = c1.Trim().ToLower();
							// A period heading such as "vat return period 1 jan to 31 mar" is
							// never treated as a box row.
							if (lowerCase.Contains(" period ") && lowerCase.Contains(" to "))
							{
								List<string> splitString = lowerCase.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries).ToList();
								int splitStringIndex = splitString.FindIndex(x => x == "to");
								if (splitStringIndex > 0)
								{
									var endDateString = splitString[splitStringIndex + 1];
									DateTime endDate;
									DateTime.TryParse(endDateString, out endDate);
								}
							}
							else
							{
								// A row is kept only if its first cell starts with "box" and its
								// fifth column is numeric. Other rows are skipped silently.
								if (lowerCase.StartsWith("box") && reader.GetFieldType(4) == typeof(double))
								{
									rows.Add(new ImportRow(lowerCase, (decimal)reader.GetDouble(4)));
								}
							}
						}
					}
				}
			}
			return rows;
		}
		decimal GetAmountForBox(List<ImportRow> items, int boxId, bool wholePoundOnly = false)
		{
			// Labels are lower case with spaces removed, so "Box 6 Total" matches "box6" by
			// prefix. If several rows match, the last one wins.
			var item = items.LastOrDefault(x => x.Label.StartsWith($"box{boxId}"));
			if (item != null)
			{
				if (!wholePoundOnly) { return item.Amount; }
				// Truncation goes toward zero, so 1234.99 becomes 1234 and -5.70 becomes -5.
				return Math.Truncate(item.Amount);
			}
			// A missing box aborts the whole import through the catch in ImportAsync.
			throw new InvalidOperationException($"Unable to extract a value for Box {boxId}");
		}
	}


	class ImportRow
	{
		public ImportRow(string label, decimal amount)
		{
			// For example, "box 4 vat reclaimed" is stored as "box4vatreclaimed", which lets the
			// prefix lookup ignore spacing.
			Label = label.Replace(" ", string.Empty);
			Amount = amount;
		}

		public string Label { get; private set; }
		public decimal Amount { get; private set; }
	}
}
