/*
 * Loads an encrypted key/value settings file from the working folder once, at construction, and
 * hands values out as read-only SecureStrings. Each line of locals.dat is decrypted and split into
 * a key and a value. GetValue decrypts the stored value a second time and turns it into
 * characters. Read failures go to a message box instead of being thrown, so a reader can exist
 * with an empty or partly filled map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolneTra.Domain;

namespace SolneTra.Data
{
    internal class LocalSettingsReader
    {
        /// <summary>
        /// Keys are LocalSettingFileKey names as text; values stay encrypted until GetValue asks
        /// for them.
        /// </summary>
        private readonly Dictionary<string, string> data;

        public LocalSettingsReader()
        {
            data = new Dictionary<string, string>();
            
            ReadSettingsFile();
        }

        public System.Security.SecureString GetValue(LocalSettingFileKey key)
        {
            var ss = new System.Security.SecureString();

            if (data.ContainsKey(key.ToString()))
            {
                // The decrypted value is a list of character codes separated by semicolons; for
                // example "72;105" gives 'H' then 'i'. A piece that isn't a whole number from 0 to
                // 255 makes Convert.ToByte throw out of this method.
                var decryptedValue = SolneTraFunctions.Decrypt(data[key.ToString()]);
                    
                foreach (var s in decryptedValue.Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries))
                {
                    ss.AppendChar(Convert.ToChar(Convert.ToByte(s)));
                }
            }

            // A missing key still returns an empty, read-only string.
            ss.MakeReadOnly();

            return ss;
        }

        private void ReadSettingsFile()
        {
            try
            {
                var fileName = Path.Combine(SolneTraFunctions.GetWorkingFolderPath(), "locals.dat");

                if (!File.Exists(fileName))
                {
                    throw new InvalidOperationException($"Unable to locate settings file ‘{fileName}’");
                }

                // File.ReadLines reads lazily, so an error part way through is caught below too,
                // and lines read before it stay in the map.
                var lines = File.ReadLines(fileName);

                foreach (var line in lines)
                {
                    ReadLine(line);
                }
            }
            catch (Exception ex)
            {
                ShowReadError(ex);
            }
        }

        // Kept apart (and not inlined) so that reading the file needs WPF only when it fails: a
        // runtime without WPF (Mono) cannot compile a method naming MessageBox.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ShowReadError(Exception ex)
        {
            System.Windows.MessageBox.Show("An error occurred while attempting to read settings file. The error thrown was: " +
                                           Environment.NewLine + Environment.NewLine +
                                           "Error: " + ex.Message, "Load settings failed",
                                           System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }

        private void ReadLine(string line)
        {
            var parts = SolneTraFunctions.Decrypt(line).Split(new[] { "=::=" }, StringSplitOptions.RemoveEmptyEntries);

            // Lines that don't split into exactly two non-empty parts are skipped, such as "a=::="
            // or "a=::=b=::=c"; a repeated key keeps its last value.
            if (parts.Length == 2)
            {
                data[parts[0]] = parts[1];
            }
        }
    }
}
