/*
 * Saves and loads a BoxConfigModel as JSON under a fixed file name in the folder from
 * SolneTraFunctions.GetDatabaseFolder, so what the save method writes is what the load method
 * reads back. Both methods catch every exception and show its message in an error dialog, then
 * return normally.
 */
namespace SolneTra.ExcelVATBridge
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using Domain;
    using Newtonsoft.Json;

    /// <summary>
    /// Contains helper methods.
    /// </summary>
    static class Functions
    {
        private const string ConfiguationFileName = "ExcelVatMapping.json";

        /// <summary>
        /// Persists the configuation.
        /// </summary>
        public static void SaveBoxConfiguation(BoxConfigModel model)
        {
            try
            {
                // File.CreateText replaces any existing file, so each save overwrites the whole
                // stored model.
                using (StreamWriter file = File.CreateText(Path.Combine(SolneTraFunctions.GetDatabaseFolder(), ConfiguationFileName)))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(file, model);
                }
            }
            catch (Exception ex)
            {
                // The method still returns normally here, so callers see no difference between a
                // completed and a failed save.
                MessageBox.Show(ex.Message, "SaveBoxConfiguation", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Loads the configuation.
        /// </summary>
        public static BoxConfigModel LoadBoxConfiguation()
        {
            // Returned unchanged when the file does not exist or reading it throws, giving a model
            // with every value null.
            BoxConfigModel model = new BoxConfigModel();
            try
            {
                var configFilePath = Path.Combine(SolneTraFunctions.GetDatabaseFolder(), ConfiguationFileName);
                if (File.Exists(configFilePath))
                {
                    using (var sr = new StreamReader(configFilePath))
                    {
                        model = JsonConvert.DeserializeObject<BoxConfigModel>(sr.ReadToEnd());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    ex.Message,
                    "LoadBoxConfiguation",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }

            return model;
        }
    }
}
