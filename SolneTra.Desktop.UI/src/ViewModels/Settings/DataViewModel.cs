/*
 * Backs the Data settings tab: it shows where the database lives and lets the user move it to a
 * chosen folder or back to the default. It can also open that folder, install or remove the Excel
 * add-in, and edit two filter-range user settings. A non-default location is recorded as the
 * encrypted folder path in datalocation.dat in the working folder, and reverting deletes that
 * file. Both location changes confirm with the user, sign out, copy data files through
 * CopyDataFileIfRequired and then restart the application.
 */
using Caliburn.Micro;
using SolneTra.Common.UI;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Desktop.UI.Utilities;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Screen = Caliburn.Micro.Screen;

namespace SolneTra.Desktop.UI.ViewModels.Settings
{
    /// <summary>
    /// Exported through MEF as an ISettingTab so the settings screen can pick it up with the other
    /// tabs; the importing constructor receives its services.
    /// </summary>
    [Export(typeof(ISettingTab))]
    class DataViewModel : Screen, ISettingTab
    {
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        private readonly ExcelAddinHelper excelAddinHelper;
        private bool isAddinInstalled;

        [ImportingConstructor]
        public DataViewModel(IDataRepository dataRepository, IMessagingService messagingService, ILicenceService licenceService)
        {
            this.DisplayName = "Data";
            this.messagingService = messagingService;
            this.dataRepository = dataRepository;
            this.DataStoreLocation = SolneTraFunctions.GetDatabasePath(true);
            // The database id is fetched once here, blocking until the licence service's task
            // completes, and is never refreshed afterwards.
            this.DatabaseId = licenceService.GetDatabaseIdAsync().Result;

            this.excelAddinHelper = new ExcelAddinHelper();
            this.isAddinInstalled = this.excelAddinHelper.IsVatAddinInstalled;

            // ExcelError stays null when Excel is present and IsCorrectVersionInstalled is exactly
            // true. Any other outcome sets a message, and that message is what turns
            // CanInstallAddin off.
            if (!this.excelAddinHelper.IsExcelInstalled)
            {
                this.ExcelError = "Excel is not installed on this PC";
            }
            else if (this.excelAddinHelper.IsCorrectVersionInstalled != true)
            {
                this.ExcelError = "The only supported version for the Excel add-in is Excel 2013 and 2016";
            }
        }

        public int TabId => 1;

        /// <summary>
        /// Only disposes the Excel helper and completes at once. The field keeps pointing at the
        /// disposed helper afterwards.
        /// </summary>
        public Task SaveDetailsAsync()
        {
            if (this.excelAddinHelper != null)
            {
                this.excelAddinHelper.Dispose();
            }

            return Task.CompletedTask;
        }

        public async Task RevertBackToDefaultAsync()
        {
            try
            {
                if (this.messagingService.ShowMessage("Are you sure you wish to change data locations, if you continue the software will automatically restart. Are you sure you wish to continue?", DialogType.Question, "Confirm location change") == DialogResponse.Yes)
                {
                    await this.dataRepository.Users.SignOutAsync();

                    // The source folder is read before datalocation.dat is deleted, and
                    // GetDatabaseFolder is called again after the delete to get the destination.
                    // Moving this line below the delete would make source and destination the same
                    // call.
                    string currentWorkingFileName = SolneTraFunctions.GetDatabaseFolder();
                    string dataLocationFileName = Path.Combine(SolneTraFunctions.GetWorkingFolderPath(), "datalocation.dat");

                    // Without a datalocation.dat, nothing is deleted and the shown location is
                    // kept. If both GetDatabaseFolder calls then return the same folder, every
                    // destination file already exists, so only backups can be made.
                    if (File.Exists(dataLocationFileName))
                    {
                        File.Delete(dataLocationFileName);

                        this.DataStoreLocation = SolneTraFunctions.GetDatabasePath(true);
                        this.NotifyOfPropertyChange(() => this.DataStoreLocation);
                        this.NotifyOfPropertyChange(() => this.IsNotDefaultLoaction);
                    }

                    this.CopyDataFileIfRequired(currentWorkingFileName, SolneTraFunctions.GetDatabaseFolder());

                    // Reached only when every step above succeeded; any exception skips the
                    // restart and is shown by the catch.
                    SolneTraFunctions.RestartApplication();
                }
            }
            catch (Exception ex)
            {
                this.messagingService.DisplayException(ex);
            }
        }

        public async Task ChangeDataLocationAsync()
        {
            try
            {
                if (this.messagingService.ShowMessage("Are you sure you wish to change data locations, if you continue the software will automatically restart. Are you sure you wish to continue?", DialogType.Question, "Confirm location change") == DialogResponse.Yes)
                {
                    using (var dialog = new FolderBrowserDialog())
                    {
                        dialog.Description = "Select the new MTD SolneTra data folder:";

                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            await this.dataRepository.Users.SignOutAsync();

                            string dataLocationFileName = Path.Combine(SolneTraFunctions.GetWorkingFolderPath(), "datalocation.dat");

                            // The copy happens before datalocation.dat is replaced, so
                            // GetDatabaseFolder is read while the old record is still in place.
                            this.CopyDataFileIfRequired(SolneTraFunctions.GetDatabaseFolder(), dialog.SelectedPath);

                            if (File.Exists(dataLocationFileName))
                            {
                                File.Delete(dataLocationFileName);
                            }

                            // The new folder is written encrypted as a single line. The file's
                            // presence alone is what IsNotDefaultLoaction reports.
                            using (TextWriter tr = new StreamWriter(dataLocationFileName))
                            {
                                await tr.WriteLineAsync(SolneTraFunctions.Encrypt(dialog.SelectedPath));
                            }

                            // DataStoreLocation is a plain auto-property, so both bound properties
                            // are notified by hand before the restart.
                            this.DataStoreLocation = SolneTraFunctions.GetDatabasePath(true);
                            this.NotifyOfPropertyChange(() => this.DataStoreLocation);
                            this.NotifyOfPropertyChange(() => this.IsNotDefaultLoaction);

                            SolneTraFunctions.RestartApplication();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.messagingService.DisplayException(ex);
            }
        }

        public void OpenDataLocation()
        {
            string directory = Path.GetDirectoryName(SolneTraFunctions.GetDatabasePath(false));

            if (Directory.Exists(directory))
            {
                Process.Start(directory);
            }
        }

        public string DataStoreLocation { get; set; }

        /// <summary>
        /// Checks the disk on every read, so bindings only see a change when a notification is
        /// raised after the file is written or deleted.
        /// </summary>
        public bool IsNotDefaultLoaction => File.Exists(Path.Combine(SolneTraFunctions.GetWorkingFolderPath(), "datalocation.dat"));

        public string DatabaseId { get; private set; }

        public string ExcelError { get; }

        public bool IsAddinInstalled
        {
            get
            {
                return this.isAddinInstalled;
            }

            set
            {
                if (this.isAddinInstalled != value)
                {
                    this.isAddinInstalled = value;
                    this.NotifyOfPropertyChange(() => this.IsAddinInstalled);
                }
            }
        }

        public void InstallAddin()
        {
            try
            {
                // The flag becomes true only after InstallVatAddin returns without throwing; a
                // failure leaves it false and shows the exception.
                if (!this.IsAddinInstalled && this.messagingService.ShowMessage("Are you sure you wish to install the Excel add-in?", DialogType.Question) == DialogResponse.Yes)
                {
                    // A new helper: the tab's own one is disposed when the tab is left (SaveDetailsAsync).
                    using (var helper = new ExcelAddinHelper()) helper.InstallVatAddin();

                    this.IsAddinInstalled = true;
                    this.messagingService.ShowMessage("MTD SolneTra Excel add-in successfully installed", DialogType.Message);
                }
            }
            catch (Exception ex)
            {
                this.messagingService.DisplayException(ex);
            }
        }

        public void UninstallAddin()
        {
            try
            {
                // Mirrors InstallAddin: the flag clears only after UninstallVatAddin returns
                // without throwing.
                if (this.IsAddinInstalled && this.messagingService.ShowMessage("Are you sure you wish to uninstall the Excel add-in?", DialogType.Question) == DialogResponse.Yes)
                {
                    using (var helper = new ExcelAddinHelper()) helper.UninstallVatAddin();

                    this.IsAddinInstalled = false;
                    this.messagingService.ShowMessage("MTD SolneTra Excel add-in successfully uninstalled", DialogType.Message);
                }
            }
            catch (Exception ex)
            {
                this.messagingService.DisplayException(ex);
            }
        }

        public bool CanInstallAddin => string.IsNullOrEmpty(this.ExcelError);

        /// <summary>
        /// Reads and writes go straight to the repository's user settings object, with no change
        /// notification raised here; the same holds for FilterRangePayments.
        /// </summary>
        public int FilterRangeVATPeriods
        {
            get => this.dataRepository.Settings.UserSettings.FilterRangeVATPeriods;
            set => this.dataRepository.Settings.UserSettings.FilterRangeVATPeriods = value;
        }

        public int FilterRangePayments
        {
            get => this.dataRepository.Settings.UserSettings.FilterRangePayments;
            set => this.dataRepository.Settings.UserSettings.FilterRangePayments = value;
        }

        /// <summary>
        /// Copies the data files from sourceFolder to destinationFolder, never overwriting a file
        /// already at the destination. The mapping file is copied silently, the data file only
        /// after the user agrees, and the eval file only together with an agreed data copy.
        /// </summary>
        private void CopyDataFileIfRequired(string sourceFolder, string destinationFolder)
        {
            string sourceDataFile = Path.Combine(sourceFolder, "solnetra.dat");
            string sourceEvalFile = Path.Combine(sourceFolder, "solnetra_eval.dat");
            string sourceMappingFile = Path.Combine(sourceFolder, "ExcelVatMapping.json");

            string destinationDataFile = Path.Combine(destinationFolder, "solnetra.dat");
            string destinationEvalFile = Path.Combine(destinationFolder, "solnetra_eval.dat");
            string destinationMappingFile = Path.Combine(destinationFolder, "ExcelVatMapping.json");

            // Backups are taken only when sourceFolder equals the working folder path as an exact
            // string. The suffix is _bak_ followed by day, month, two-digit year, an underscore,
            // then hours, minutes and seconds. Each copy reads the clock separately, so the
            // suffixes can differ by a second.
            if (sourceFolder == SolneTraFunctions.GetWorkingFolderPath())
            {
                File.Copy(sourceDataFile, $"{sourceDataFile }_bak_{DateTime.Now.ToString("ddMMyy_HHmmss")}");
                if (File.Exists(sourceEvalFile))
                    File.Copy(sourceEvalFile, $"{sourceEvalFile }_bak_{DateTime.Now.ToString("ddMMyy_HHmmss")}");
                if (File.Exists(sourceMappingFile))
                    File.Copy(sourceMappingFile, $"{sourceMappingFile }_bak_{DateTime.Now.ToString("ddMMyy_HHmmss")}");
            }

            if (File.Exists(sourceMappingFile) && File.Exists(destinationMappingFile) == false)
            {
                File.Copy(sourceMappingFile, destinationMappingFile);
            }

            // The prompt appears only when the destination lacks a data file and the source has
            // one; answering no copies neither the data file nor the eval file.
            if (File.Exists(destinationDataFile) == false && File.Exists(sourceDataFile))
            {
                if (this.messagingService.ShowMessage($"Do you wish to copy the client data file from your current folder to the new folder?", DialogType.Question) == DialogResponse.Yes)
                {
                    File.Copy(sourceDataFile, destinationDataFile);

                    if (File.Exists(destinationEvalFile) == false && File.Exists(sourceEvalFile))
                    {
                        File.Copy(sourceEvalFile, destinationEvalFile);
                    }
                }
            }
        }
    }
}
