/*
 * Chooses icon resources and client-type values from a client's concrete type. It also finds the
 * current working folder of client data files through a password-protected Jet config database.
 * The folder lookup reads the current WorkingFolders row, maps the "[default]" marker to a fixed
 * folder under CommonApplicationData, and returns an empty string when the lookup fails; the two
 * file helpers build on that result.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using SolneTra.Common.UI;
using SolneTra.Common.UI.Helpers;
using SolneTra.Domain;
using SolneTra.Domain.Models;

namespace SolneTra.Desktop.UI.Utilities
{
    public static class Functions
    {
        #region Public Properties

        public static double LeftWidthOffset { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Individuals get the male icon only for ClientGenders.Male and the female icon otherwise;
        /// businesses map by type; any other client, null included, gets the generic individual
        /// icon. A missing resource, or one that is not a DrawingImage, gives null.
        /// </summary>
        public static DrawingImage GetProfileImage(ClientEntity client)
        {
            DrawingImage image = null;
            if(client is IndividualEntity individual)
            {
                if(individual.Gender == ClientGenders.Male)
                {
                    image = SolneTraDesign.Instance["IndividualMaleIcon"] as DrawingImage;
                }
                else
                {
                    image = SolneTraDesign.Instance["IndividualFemaleIcon"] as DrawingImage;
                }
            }
            else if(client is BusinessEntity business)
            {
                var resource = string.Empty;

                switch(business.BusinessType)
                {
                    case BusinessType.SoleTrader:
                        resource = "SoleTradeIcon";
                        break;

                    case BusinessType.Partnership:
                        resource = "PartnershipIcon";
                        break;

                    default:
                        resource = "CompanyIcon";
                    break;
                }

                // Dark-foreground themes use the suffixed variant, e.g. a partnership gives
                // "PartnershipIconDark".
                if(ColourThemeHelper.UseDarkForeground)
                {
                    resource += "Dark";
                }

                image = SolneTraDesign.Instance[resource] as DrawingImage;
            }
            else
            {
                image = SolneTraDesign.Instance["IndividualIcon"] as DrawingImage; ;
            }

            return image;
        }

        /// <summary>
        /// Same mapping as the icon choice; a null or other client falls back to Individual.
        /// </summary>
        public static ClientType GetClientType(ClientEntity client)
        {
            if(client is IndividualEntity)
            {
                return ClientType.Individual;
            }
            else if(client is BusinessEntity business)
            {
                switch (business.BusinessType)
                {
                    case BusinessType.SoleTrader:
                        return ClientType.SoleTrade;

                    case BusinessType.Partnership:
                        return ClientType.Partnership;

                    default:
                        return ClientType.Company;
                }
            }

            return ClientType.Individual;
        }

        /// <summary>
        /// True only when the folder exists and holds a file whose full path, as GetFiles returns
        /// it, ends in ".dat" and contains "client", both checks case-sensitive; an empty path from
        /// a failed lookup gives false.
        /// </summary>
        public static async Task<bool> HasVspClientFilesAsync()
        {
            var path = await GetVatClientDetailsPathAsync();

            return Directory.Exists(path) && Directory.GetFiles(path).Any(x => x.EndsWith(".dat") && x.Contains("client"));
        }

        public static async Task<string> GetVatClientFileAsync()
        {
            var vatClientDetailsPath = await GetVatClientDetailsPathAsync();

            // After a failed lookup the folder is empty, and Path.Combine then returns the bare
            // relative name "folder.dat".
            return Path.Combine(vatClientDetailsPath, "folder.dat");
        }

        public static async Task<string> GetVatClientDetailsPathAsync()
        {
            var path = string.Empty;

            // Any failure, such as a missing database file, is swallowed, and the method returns
            // whatever path was set by then, normally empty.
            try
            {
                using (var connection = new OleDbConnection(GetConfigDBConnectionString()))
                {
                    connection.Open();

                    using (var com = new OleDbCommand())
                    {
                        com.Connection = connection;
                        com.CommandText = "SELECT FolderPath FROM WorkingFolders WHERE IsCurrent=True";
                        com.CommandType = CommandType.Text;
                        // ExecuteScalar gives the first column of the first row; with no current
                        // row it gives null, which Convert.ToString turns into an empty string.
                        path = Convert.ToString(await com.ExecuteScalarAsync());
                    }
                }

                // Compared after ToLower, so "[DEFAULT]" also maps to the fixed folder.
                if (path.ToLower() == "[default]")
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"FenroTor\VAT SolneTra\Clients");
                }
            }
            catch
            {
                //do nothing
            }

            return path;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The database is config.dat in a program folder under CommonApplicationData, opened with
        /// the Jet 4.0 OLE DB provider and a database password.
        /// </summary>
        private static string GetConfigDBConnectionString()
        {
            var configDbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"FenroTor\VAT SolneTra\config.dat");

            return
                "Provider=Microsoft.Jet.OLEDB.4.0;" +
                "Data Source=" + configDbPath + ";" +
                @"Jet OLEDB:Database Password=<config-db-password>";
        }

        #endregion
    }
}
