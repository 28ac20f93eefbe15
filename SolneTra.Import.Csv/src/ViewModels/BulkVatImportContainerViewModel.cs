/*
 * Drives a two-stage CSV import wizard. In stage 0 the user picks a file, and Next reads its first
 * row into one RowMappingViewModel per column, restoring the user's saved mapping when the column
 * count matches. In stage 1 each column is assigned a field. ImportAsync then checks the required
 * fields, reads every data row into ImportPeriodData with per-row errors, saves the chosen mapping
 * ids for the logged-in user and closes the parent screen with true. The file is opened again on
 * import, and callers read RowsToImport, CreateNewClients and DoAutoSubmission after the dialog
 * closes.
 */
using Caliburn.Micro;
using ExcelDataReader;
using Microsoft.Win32;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;
using SolneTra.Import.Csv.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace SolneTra.Import.Csv.ViewModels
{
    internal class BulkVatImportContainerViewModel : Screen
    {
        /// <summary>
        /// Per-user settings key for the mapping ids, stored in column order as a semicolon list
        /// such as "3;1;2;".
        /// </summary>
        private const string SettingKey = "SAVEDMAPPING";
        private readonly IMessagingService messagingService;
        private readonly IDataRepository dataRepository;
        /// <summary>
        /// Saved mapping ids by column position. It stays null when no setting exists or the
        /// setting holds no ids.
        /// </summary>
        private readonly List<int> mappings;
        private string path;
        private bool firstRowIsHeader;
        private bool createNewClients;
        private bool isBusy;
        /// <summary>
        /// The stage is 0 while picking the file and 1 while mapping columns.
        /// </summary>
        private int importStage;

        /// <summary>
        /// Defaults to true. The bulk service reads it after the dialog closes to decide whether to
        /// prompt for finalising.
        /// </summary>
        public bool DoAutoSubmission { get; set; } = true;

        public BulkVatImportContainerViewModel(IMessagingService messagingService, IDataRepository dataRepository)
        {
            this.messagingService = messagingService;
            this.dataRepository = dataRepository;

            // The saved value is read for the logged-in user, so a user must be logged in when the
            // wizard is built.
            var mappingList = dataRepository.Settings.GetSetting(dataRepository.Users.LoggedInUser.Id, SettingKey);
            if (!string.IsNullOrEmpty(mappingList))
            {
                // A non-numeric entry makes int.Parse throw. The exception is swallowed so the
                // wizard still opens, and any ids parsed before it remain in mappings.
                try
                {
                    // RemoveEmptyEntries drops the empty item that the trailing ";" written by
                    // ImportAsync leaves.
                    var ids = mappingList.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    if (ids.Any())
                    {
                        mappings = new List<int>();
                        foreach (var id in ids)
                            mappings.Add(int.Parse(id));
                    }
                }
                catch
                {
                }
            }
        }

        public List<RowMappingViewModel> ImportMappings { get; set; }

        /// <summary>
        /// Set only by ImportAsync after the rows are read. It stays null if the wizard is
        /// cancelled.
        /// </summary>
        public IEnumerable<ImportPeriodData> RowsToImport { get; private set; }

        public string Path
        {
            get => path; set
            {
                if (path != value)
                {
                    path = value;
                    NotifyOfPropertyChange("Path");
                    // Caliburn.Micro uses CanNext as the guard for Next, so the guard is re-raised
                    // whenever Path changes.
                    NotifyOfPropertyChange(() => CanNext);
                }
            }
        }
        public int ImportStage
        {
            get => importStage; set
            {
                if (importStage != value)
                {
                    importStage = value;
                    // A stage change alters all three guards, so each is re-raised.
                    NotifyOfPropertyChange("ImportStage");
                    NotifyOfPropertyChange(() => CanPrevious);
                    NotifyOfPropertyChange(() => CanNext);
                    NotifyOfPropertyChange(() => CanImport);
                }
            }
        }
        public bool FirstRowIsHeader
        {
            get { return firstRowIsHeader; }
            set
            {
                if (firstRowIsHeader != value)
                {
                    firstRowIsHeader = value;
                    NotifyOfPropertyChange("FirstRowIsHeader");
                }
            }
        }
        public bool CreateNewClients
        {
            get { return createNewClients; }
            set
            {
                if (createNewClients != value)
                {
                    createNewClients = value;
                    NotifyOfPropertyChange("CreateNewClients");
                }
            }
        }
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    NotifyOfPropertyChange("IsBusy");
                }
            }
        }

        public bool CanPrevious => ImportStage != 0;

        /// <summary>
        /// Next is enabled only in the file stage, and only once a path is set.
        /// </summary>
        public bool CanNext => ImportStage == 0 && !string.IsNullOrEmpty(Path);

        public bool CanImport => ImportStage == 1;

        public void Previous()
        {
            if (ImportStage != 0)
                ImportStage--;
        }
        public void Next()
        {
            // Next does nothing in stage 1. From stage 0 the file is reloaded, so the columns
            // always reflect the current Path.
            if (ImportStage != 1)
            {
                if (LoadFile())
                {
                    // Saved ids are applied by position. For example, "3;1;2;" with three columns
                    // gives column 0 mapping 3, column 1 mapping 1 and column 2 mapping 2. An id
                    // with no matching entry leaves that column's selection null. A different
                    // column count ignores the saved ids entirely.
                    if (mappings != null && mappings.Count == ImportMappings.Count)
                    {
                        for (int index = 0; index < mappings.Count; index++)
                            ImportMappings[index].SelectedMapping = ImportMappings[index].Mappings.FirstOrDefault(x => (int)x.MappingId == mappings[index]);
                    }
                    // ImportMappings raises no change notification itself, so the new list is
                    // announced here before the stage moves.
                    NotifyOfPropertyChange(() => ImportMappings);

                    // The stage advances only when LoadFile succeeds, which keeps the wizard on
                    // the file stage after an error.
                    ImportStage++;
                }
            }
        }
        public async Task ImportAsync()
        {
            try
            {
                var errors = ValidateMappings();
                // Validation errors are collected into one message and leave the wizard open in
                // the mapping stage.
                if (errors.Any())
                {
                    var sb = new StringBuilder("The mappings contain the following errors:");
                    sb.AppendLine();
                    sb.AppendLine();
                    errors.ForEach(x =>
                    {
                        sb.AppendLine(x);
                    });
                    messagingService.ShowMessage(sb.ToString(), DialogType.Message);
                }
                else
                {
                    // Rows are read before the mapping is saved or the dialog closed. A read
                    // failure therefore saves nothing and keeps the wizard open.
                    RowsToImport = await ReadFileContentsAsync();

                    var sb = new StringBuilder();
                    // Ids are written in column order, matching the positional restore in Next.
                    foreach (var mapping in ImportMappings)
                    {
                        sb.Append(((int)mapping.SelectedMapping.MappingId).ToString());
                        sb.Append(";");
                    }
                    await dataRepository.Settings.SaveSettingAsync(dataRepository.Users.LoggedInUser.Id, SettingKey, sb.ToString());

                    // Closing the parent with true is what makes DisplayDialog return true to
                    // VatImportBulkService.
                    if (Parent is Screen screen)
                        screen.TryClose(true);
                }
            }
            catch (Exception ex)
            {
                // Any failure shows here and leaves the dialog open. This includes an exception
                // from GetColumnIndexForMapping, a file error or a failed client lookup.
                messagingService.DisplayException(ex);
            }
        }
        public void Browse()
        {
            var dlg = new OpenFileDialog
            {
                Filter = "CSV Files|*.csv;"
            };

            var result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, and only true replaces the current path.
            if (result == true)
                Path = dlg.FileName;
        }

        public void Cancel()
        {
            // Closing with false makes the caller treat the wizard as cancelled.
            if (Parent is Screen screen)
                screen.TryClose(false);
        }

        private bool LoadFile()
        {
            bool loaded = false;
            try
            {
                if (File.Exists(Path))
                {
                    using (var stream = File.Open(Path, FileMode.Open, FileAccess.Read))
                    using (var excelReader = ExcelReaderFactory.CreateCsvReader(stream))
                    {
                        // The first row always supplies the column count and captions, whatever
                        // FirstRowIsHeader says. A file with no rows reports that and stays on
                        // stage 0.
                        if (excelReader.Read())
                        {
                            ImportMappings = new List<RowMappingViewModel>();

                            for (int i = 0; i < excelReader.FieldCount; i++)
                                ImportMappings.Add(new RowMappingViewModel(i, excelReader.GetString(i)));
                            loaded = true;
                        }
                        else
                        {
                            messagingService.ShowMessage("The import file contains no rows", DialogType.Message);
                        }
                    }
                }
                else
                {
                    messagingService.ShowMessage("Unable to load csv file", DialogType.Message);
                }
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }
            return loaded;
        }

        private List<string> ValidateMappings()
        {
            var errors = new List<string>();
            // Mapping ids 1 to 11 must each be chosen by exactly one column. Descriptions for the
            // messages come from the first column's mapping list.
            for (int mappingId = 1; mappingId <= 11; mappingId++)
            {
                var count = ImportMappings.Count(x => (int)x.SelectedMapping.MappingId == mappingId);
                if (count == 0)
                    errors.Add("‘" + ImportMappings.First().Mappings.First(x => (int)x.MappingId == mappingId).Description + "’ has not been mapped to a column");
                else if (count > 1)
                    errors.Add("‘" + ImportMappings.First().Mappings.First(x => (int)x.MappingId == mappingId).Description + "’ has been mapped to multiple columns");
            }
            return errors;
        }
        private async Task<List<ImportPeriodData>> ReadFileContentsAsync()
        {
            var contents = new List<ImportPeriodData>();

            var rowIndex = 0;
            // A value of -1 means no column is mapped to the company name. That field is optional,
            // unlike those looked up through GetColumnIndexForMapping.
            var companyNameIdex = -1;
            // Each lookup throws InvalidOperationException if its field has no column.
            var vatNbrIndex = GetColumnIndexForMapping(VatPeriodMappingId.VatNumber);
            var periodEndIndex = GetColumnIndexForMapping(VatPeriodMappingId.PeriodEnd);
            var box1Index = GetColumnIndexForMapping(VatPeriodMappingId.Box1);
            var box2Index = GetColumnIndexForMapping(VatPeriodMappingId.Box2);
            var box3Index = GetColumnIndexForMapping(VatPeriodMappingId.Box3);
            var box4Index = GetColumnIndexForMapping(VatPeriodMappingId.Box4);
            var box5Index = GetColumnIndexForMapping(VatPeriodMappingId.Box5);
            var box6Index = GetColumnIndexForMapping(VatPeriodMappingId.Box6);
            var box7Index = GetColumnIndexForMapping(VatPeriodMappingId.Box7);
            var box8Index = GetColumnIndexForMapping(VatPeriodMappingId.Box8);
            var box9Index = GetColumnIndexForMapping(VatPeriodMappingId.Box9);
            var companyNameMapping = ImportMappings.FirstOrDefault(x => x.SelectedMapping.MappingId == VatPeriodMappingId.CompanyName);

            if (companyNameMapping != null)
                companyNameIdex = companyNameMapping.ColumnIndex;


            using (var stream = File.Open(Path, FileMode.Open, FileAccess.Read))
            using (var dataReader = ExcelReaderFactory.CreateCsvReader(stream))
            {
                // With the header option on, the first row is skipped so its captions are not
                // parsed as values.
                if (firstRowIsHeader)
                    dataReader.Read();

                while (dataReader.Read())
                {
                    // RowIndex counts data rows from 1, so a skipped header row is not counted.
                    var period = new ImportPeriodData
                    {
                        RowIndex = ++rowIndex,
                        VatNumber = dataReader.GetString(vatNbrIndex)
                    };
                    var client = await dataRepository.Clients.GetClientFromVatNumberAsync(period.VatNumber);
                    // ClientId and ClientName are set only when the VAT number matches an existing
                    // client. Otherwise they keep ImportPeriodData's defaults.
                    if (client != null)
                    {
                        period.ClientId = client.Id;
                        period.ClientName = client.DisplayName;
                    }
                    // A mapped company-name column overrides the matched client's display name.
                    if (companyNameIdex != -1)
                        period.ClientName = dataReader.GetString(companyNameIdex);
                    // An unparseable box value becomes 0 and adds an error, but the row is still
                    // kept.
                    period.Box1 = ExtractValue(dataReader.GetString(box1Index), period.Errors, "Box 1");
                    period.Box2 = ExtractValue(dataReader.GetString(box2Index), period.Errors, "Box 2");
                    period.Box3 = ExtractValue(dataReader.GetString(box3Index), period.Errors, "Box 3");
                    period.Box4 = ExtractValue(dataReader.GetString(box4Index), period.Errors, "Box 4");
                    period.Box5 = SolneTraFunctions.SetVatNetDueAmount(ExtractValue(dataReader.GetString(box5Index), period.Errors, "Box 5"));
                    // Boxes 6 to 9 keep only the whole part: 1234.56 becomes 1234 and -7.9 becomes
                    // -7.
                    period.Box6 = decimal.Truncate(ExtractValue(dataReader.GetString(box6Index), period.Errors, "Box 6"));
                    period.Box7 = decimal.Truncate(ExtractValue(dataReader.GetString(box7Index), period.Errors, "Box 7"));
                    period.Box8 = decimal.Truncate(ExtractValue(dataReader.GetString(box8Index), period.Errors, "Box 8"));
                    period.Box9 = decimal.Truncate(ExtractValue(dataReader.GetString(box9Index), period.Errors, "Box 9"));
                    // DateTime.TryParse uses the current culture. On failure PeriodEnd is left
                    // unset and an error is recorded.
                    if (DateTime.TryParse(dataReader.GetString(periodEndIndex), out var endDate))
                        period.PeriodEnd = endDate;
                    else
                        period.Errors.Add("'Period End' is not a valid date");
                    // Rows with errors are added as well, leaving the caller to act on
                    // period.Errors.
                    contents.Add(period);
                }
            }
            return contents;
        }

        private int GetColumnIndexForMapping(VatPeriodMappingId mappingId)
        {
            var mapping = ImportMappings.FirstOrDefault(x => x.SelectedMapping.MappingId == mappingId);
            if (mapping != null)
                return mapping.ColumnIndex;
            throw new InvalidOperationException("Mapping for ‘" + mappingId.ToString() + "’ not found");
        }
        /// <summary>
        /// ConvertToMoneyAmount signals an unparseable value with decimal.MinValue. Here that
        /// becomes 0 plus an error naming the column. For example, "abc" in Box 3 adds "Box 3 is
        /// not a valid monetary value" and returns 0.
        /// </summary>
        private decimal ExtractValue(string value, List<string> errors, string columnName)
        {
            var converted = SolneTraFunctions.ConvertToMoneyAmount(value);

            if (converted != decimal.MinValue)
                return converted;

            errors.Add(columnName + " is not a valid monetary value");
            return 0;
        }
    }
}
