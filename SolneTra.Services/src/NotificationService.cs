/*
 * Sends records about this installation to DynamoDB tables: terms acceptance, a new account's
 * contact details, changes to those details, a monthly telemetry snapshot, and deletion of the
 * account items tied to a database id. Each public method checks for an internet connection, wraps
 * the AWS key and secret from settings, and builds a client configured by DynamoDbConfig. It then
 * issues one request, or a query followed by deletes. The terms, create and update methods throw
 * when offline and let service errors reach the caller. The telemetry and delete methods return
 * quietly when offline and log any exception instead of throwing.
 */
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.Runtime;
using SolneTra.Domain;
using SolneTra.Domain.Helpers;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace SolneTra.Services
{
    [Export(typeof(INotificationService))]
    internal class NotificationService : INotificationService
    {
        private readonly IDataRepository dataRepository;
        private readonly ILogger logger;

        /// <summary>
        /// MEF supplies the repository and logger through this importing constructor when it builds
        /// the exported INotificationService.
        /// </summary>
        [ImportingConstructor]
        public NotificationService(IDataRepository dataRepository, ILogger logger)
        {
            this.dataRepository = dataRepository;
            this.logger = logger;
        }


        /// <summary>
        /// Writes one UserTaCAccepted item keyed by globalId. PutItem replaces any item with the
        /// same key, so a repeated acceptance with that id overwrites the earlier record. The user
        /// and machine names come from the local session.
        /// </summary>
        public async Task TermsAcceptanceAsync(string email, string databaseId, string globalId)
        {
            logger.ProcedureInitiated("TermsAcceptanceAsync");
            // Being offline is raised as an InvalidOperationException and nothing is kept to retry
            // later.
            if (SolneTraFunctions.IsConnectedToInternet() == false)
            {
                throw new InvalidOperationException("Unable to preform action as there is no internet connection");
            }
            using (SecureStringWrapper apiKey = new SecureStringWrapper(dataRepository.Settings.AwsSettings.AwsApiKey))
            {
                using (SecureStringWrapper apiSecrete = new SecureStringWrapper(dataRepository.Settings.AwsSettings.AwsApiSecret))
                {
                    AmazonDynamoDBClient client = new AmazonDynamoDBClient(apiKey.ToString(), apiSecrete.ToString(), DynamoDbConfig());
                    // DateAccepted is the local time passed through Convert.ToString, so its
                    // layout follows the current culture rather than a fixed pattern.
                    var item = new Dictionary<string, AttributeValue>
                    {
                        ["Id"] = new AttributeValue { S = globalId },
                        ["EmailAddress"] = new AttributeValue { S = email },
                        ["DatabaseId"] = new AttributeValue { S = databaseId },
                        ["DateAccepted"] = new AttributeValue { S = Convert.ToString(DateTime.Now) },
                        ["UserName"] = new AttributeValue { S = Environment.UserName },
                        ["MachineName"] = new AttributeValue { S = Environment.MachineName }
                    };

                    PutItemRequest request = new PutItemRequest
                    {
                        TableName = "UserTaCAccepted",
                        Item = item
                    };
                    await client.PutItemAsync(request);
                    logger.Info("Information successfully uploaded");
                }
            }
        }

        /// <summary>
        /// Creates the Clients item for a new account, keyed by the company details' Id. DatabaseId
        /// is stored alongside so GetAllCompanyDetailsFromDatabaseIdAsync can later find the item
        /// through the DatabaseId-index.
        /// </summary>
        public async Task AccountCreatedAsync(CompanyDetailsModel details, string databaseId)
        {
            logger.ProcedureInitiated("AccountCreatedAsync");
            if (SolneTraFunctions.IsConnectedToInternet() == false)
            {
                throw new InvalidOperationException("Unable to preform action as there is no internet connection");
            }
            using (SecureStringWrapper apiKey = new SecureStringWrapper(dataRepository.Settings.AwsSettings.AwsApiKey))
            {
                using (SecureStringWrapper apiSecrete = new SecureStringWrapper(dataRepository.Settings.AwsSettings.AwsApiSecret))
                {
                    AmazonDynamoDBClient client = new AmazonDynamoDBClient(apiKey.ToString(), apiSecrete.ToString(), DynamoDbConfig());
                    var item = new Dictionary<string, AttributeValue>
                    {
                        ["Id"] = new AttributeValue { S = details.Id.ToString() },
                        ["DateCreated"] = new AttributeValue { S = Convert.ToString(DateTime.Now) },
                    };

                    // The below won't throw if the string is null or empty
                    AddStringAttribute(item, "DatabaseId", databaseId);
                    AddStringAttribute(item, "Title", details.Title);
                    AddStringAttribute(item, "Surname", details.Surname);
                    AddStringAttribute(item, "FirstName", details.FirstName);
                    AddStringAttribute(item, "CompanyName", details.CompanyName);
                    AddStringAttribute(item, "Email", details.Email);
                    AddStringAttribute(item, "Telephone", details.Telephone);
                    AddStringAttribute(item, "Mobile", details.Mobile);
                    AddStringAttribute(item, "AddressLine1", details.AddressLine1);
                    AddStringAttribute(item, "AddressLine2", details.AddressLine2);
                    AddStringAttribute(item, "Town", details.Town);
                    AddStringAttribute(item, "County", details.County);
                    AddStringAttribute(item, "Postcode", details.Postcode);

                    // PutItem replaces the whole item, so calling this again for an existing Id
                    // drops any attribute whose value is now null or empty.
                    PutItemRequest request = new PutItemRequest
                    {
                        TableName = "Clients",
                        Item = item
                    };

                    await client.PutItemAsync(request);
                    logger.Info("Information successfully uploaded");
                }
            }
        }

        /// <summary>
        /// Overwrites the contact fields that have text on the existing Clients item with the given
        /// Id, leaving the others, DatabaseId and DateCreated as they were.
        /// </summary>
        public async Task AccountUpdatedAsync(CompanyDetailsModel details)
        {
            logger.ProcedureInitiated("AccountUpdatedAsync");
            if (SolneTraFunctions.IsConnectedToInternet() == false)
            {
                throw new InvalidOperationException("Unable to preform action as there is no internet connection");
            }
            using (SecureStringWrapper apiKey = new SecureStringWrapper(dataRepository.Settings.AwsSettings.AwsApiKey))
            {
                using (SecureStringWrapper apiSecrete = new SecureStringWrapper(dataRepository.Settings.AwsSettings.AwsApiSecret))
                {
                    AmazonDynamoDBClient client = new AmazonDynamoDBClient(apiKey.ToString(), apiSecrete.ToString(), DynamoDbConfig());
                    
                    // Maps placeholder names to the real attribute names. Each "#x" key here needs
                    // a matching ":newx" key in itemvalue, because the two are paired through
                    // their shared suffix when the request is built.
                    var item = new Dictionary<string, string>
                    {
                        { "#ttl", "Title" },
                        { "#sn", "Surname" },
                        { "#fn", "FirstName" },
                        { "#cn", "CompanyName" },
                        { "#e", "Email" },
                        { "#tel", "Telephone" },
                        { "#mob", "Mobile" },
                        { "#add1", "AddressLine1" },
                        { "#add2", "AddressLine2" },
                        { "#to", "Town" },
                        { "#c", "County" },
                        { "#pc", "Postcode" }
                    };

                    var itemvalue = new Dictionary<string, AttributeValue>
                    {
                        { ":newttl", new AttributeValue { S = details.Title } },
                        { ":newsn", new AttributeValue { S = details.Surname } },
                        { ":newfn", new AttributeValue { S = details.FirstName } },
                        { ":newcn", new AttributeValue { S = details.CompanyName } },
                        { ":newe", new AttributeValue { S = details.Email } },
                        { ":newtel", new AttributeValue { S = details.Telephone } },
                        { ":newmob", new AttributeValue { S = details.Mobile } },
                        { ":newadd1", new AttributeValue { S = details.AddressLine1 } },
                        { ":newadd2", new AttributeValue { S = details.AddressLine2 } },
                        { ":newto", new AttributeValue { S = details.Town } },
                        { ":newc", new AttributeValue { S = details.County } },
                        { ":newpc", new AttributeValue { S = details.Postcode } }
                    };

                    // As in AccountCreatedAsync, a field is only sent when it has text: DynamoDB
                    // refuses a null or empty value.
                    var sentValues = itemvalue.Where(x => string.IsNullOrEmpty(x.Value.S) == false).ToDictionary(x => x.Key, x => x.Value);
                    // Removing ":new" leaves the shared suffix, for example ":newto" becomes "to".
                    var sent = sentValues.Keys.Select(x => x.Substring(":new".Length)).ToList();

                    // Only names whose suffix was sent are passed, since DynamoDB rejects
                    // expression names or values that the expression does not use. Worked case: if
                    // only Title and Town have text, sent is ttl and to, the names are #ttl and
                    // #to, and the expression is "SET #ttl = :newttl, #to = :newto".
                    var request = new UpdateItemRequest
                    {
                        Key = new Dictionary<string, AttributeValue>
                        {
                            { "Id", new AttributeValue { S = details.Id.ToString() } }
                        },
                        TableName = "Clients",
                        ExpressionAttributeNames = item.Where(x => sent.Contains(x.Key.Substring(1))).ToDictionary(x => x.Key, x => x.Value),
                        ExpressionAttributeValues = sentValues,
                        UpdateExpression = "SET " + string.Join(", ", sent.Select(x => $"#{x} = :new{x}"))
                    };

                    // UpdateItem creates the item if no item has this Id. In that case the item
                    // holds only the Id and the fields that were sent.
                    await client.UpdateItemAsync(request);
                    logger.Info("Information successfully uploaded");
                }
            }
        }

        /// <summary>
        /// Uploads at most one telemetry snapshot a month, or at once after an ftu.mode marker file
        /// appears beside the assembly. Evaluation mode never uploads. Every failure, including a
        /// setting that does not parse as a date, is logged and swallowed.
        /// </summary>
        public async Task SendTelemetryDetailsAsync()
        {
            logger.ProcedureInitiated();
            try
            {
                if (SolneTraFunctions.IsConnectedToInternet() == false)
                {
                    return;
                }
                if (dataRepository.Settings.IsRunningEvaluationMode == false)
                {
                    DateTime lastUpload = DateTime.MinValue;
                    // LastTelemetryUpload holds a date in dd-MM-yyyy form. An empty setting leaves
                    // MinValue, so the first run is always due.
                    string dateAsString = dataRepository.Settings.GetSetting("LastTelemetryUpload");
                    if (string.IsNullOrEmpty(dateAsString) == false)
                    {
                        lastUpload = DateTime.ParseExact(dateAsString, "dd-MM-yyyy", null);
                    }
                    string strFilename = string.Empty;
                    bool bForceTelemetryUpload = false;
                    try
                    {
                        // The marker is looked for in the folder of the executing assembly, taken
                        // from its CodeBase URI.
                        strFilename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName((new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath)), "ftu.mode");
                        // Used to check if this is a first time run after an upgrade, in which case the telemetry data should be uploaded (overwriting any already uploaded)
                        bForceTelemetryUpload = System.IO.File.Exists(strFilename);
                        if (bForceTelemetryUpload == true)
                        {
                            // Deleting the marker makes the forced upload happen once. If the
                            // check or the delete throws, the catch clears the flag, so a marker
                            // that cannot be removed does not force an upload.
                            System.IO.File.Delete(strFilename);
                        }
                    }
                    catch
                    {
                        bForceTelemetryUpload = false;
                    }

                    // An upload is due when today is strictly after one month past the last date.
                    // A last upload on the 15th allows the next one from the 16th of the following
                    // month. AddMonths clamps, so a date on the 31st moves to the last day of a
                    // shorter month. The force flag alone also makes it due.
                    if (DateTime.Now.Date > lastUpload.AddMonths(1) | bForceTelemetryUpload == true)
                    {
                        logger.Info("Upload of telemetry data required (forceTelemetryUpload = " + bForceTelemetryUpload + ")");
                        SolneTra.Services.Helpers.TelemetryHelper telemetry = new Helpers.TelemetryHelper(dataRepository, logger);
                        if (await telemetry.CollectDataAsync() == true)
                        {
                            using (SecureStringWrapper apiKey = new SecureStringWrapper(dataRepository.Settings.AwsSettings.AwsApiKey))
                            {
                                using (SecureStringWrapper apiSecrete = new SecureStringWrapper(dataRepository.Settings.AwsSettings.AwsApiSecret))
                                {
                                    using (AmazonDynamoDBClient client = new AmazonDynamoDBClient(apiKey.ToString(), apiSecrete.ToString(), DynamoDbConfig()))
                                    {
                                        var item = new Dictionary<string, AttributeValue>();
                                        // The database id is the item key, so each upload replaces
                                        // this installation's previous TelemetryData item instead
                                        // of adding to a history.
                                        item["Id"] = new AttributeValue { S = await dataRepository.GetDatabaseIdAsync() };
                                        // In a .NET custom format the '/' is the current culture's
                                        // date separator, so the stored text can vary between
                                        // machines.
                                        item["DateUpdated"] = new AttributeValue { S = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") };
                                        // Counts go in as DynamoDB number attributes, which are
                                        // carried as their decimal text.
                                        item["TotalClients"] = new AttributeValue { N = telemetry.TotalClientCount.ToString() };
                                        item["Soletrades"] = new AttributeValue { N = telemetry.SoleTradeCount.ToString() };
                                        item["Partnerships"] = new AttributeValue { N = telemetry.PartnershipCount.ToString() };
                                        item["LimitedCompanies"] = new AttributeValue { N = telemetry.LimitedCompanyCount.ToString() };
                                        item["NumberOfUsers"] = new AttributeValue { N = telemetry.NumberOfUsers.ToString() };
                                        item["NumberOfRoles"] = new AttributeValue { N = telemetry.NumberOfRoles.ToString() };
                                        item["PendingSubmissions"] = new AttributeValue { N = telemetry.PendingSubmissions.ToString() };
                                        item["AcceptedSubmissions"] = new AttributeValue { N = telemetry.AcceptedSubmissions.ToString() };
                                        item["RejectedSubmissions"] = new AttributeValue { N = telemetry.RejectedSubmissions.ToString() };
                                        item["ImportUsage"] = new AttributeValue { S = telemetry.ImportUsage };
                                        item["AppVersion"] = new AttributeValue { S = telemetry.Version };
                                        item["UsingEvaluation"] = new AttributeValue { S = telemetry.UsingEvaluation };

                                        PutItemRequest request = new PutItemRequest
                                        {
                                            TableName = "TelemetryData",
                                            Item = item
                                        };

                                        await client.PutItemAsync(request);
                                        logger.Info("Information successfully uploaded");
                                    }
                                }
                            }
                        }
                        // Only the date is kept, so the monthly check compares whole days.
                        await dataRepository.Settings.SaveSettingAsync("LastTelemetryUpload", DateTime.Now.ToString("dd-MM-yyyy"));
                        logger.Info("Telemetry data successfully uploaded");
                    }
                    else
                    {
                        logger.Info("No telemetry data upload required as within time period");
                    }
                }
                else
                {
                    logger.Info("No telemetry data upload as running running in evaluation mode");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Removes every Clients item whose DatabaseId matches, with one DeleteItem per id the
        /// index query returns. Items deleted before a later failure stay deleted, and the failure
        /// is only logged.
        /// </summary>
        public async Task DeleteDetailsForDatabaseIdAsync(string databaseId)
        {
            logger.ProcedureInitiated();
            try
            {
                if (SolneTraFunctions.IsConnectedToInternet() == false)
                {
                    return;
                }
                using (SecureStringWrapper apiKey = new SecureStringWrapper(dataRepository.Settings.AwsSettings.AwsApiKey))
                {
                    using (SecureStringWrapper apiSecrete = new SecureStringWrapper(dataRepository.Settings.AwsSettings.AwsApiSecret))
                    {
                        using (AmazonDynamoDBClient client = new AmazonDynamoDBClient(apiKey.ToString(), apiSecrete.ToString(), DynamoDbConfig()))
                        {
                            List<string> lstCompanyIds = await GetAllCompanyDetailsFromDatabaseIdAsync(client, databaseId);
                            foreach (string id in lstCompanyIds)
                            {
                                var item = new Dictionary<string, AttributeValue>
                                {
                                    ["Id"] = new AttributeValue { S = id }
                                };
                                DeleteItemRequest request = new DeleteItemRequest
                                {
                                    TableName = "Clients",
                                    Key = item
                                };
                                await client.DeleteItemAsync(request);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// DynamoDB in EU (London), or at the address the DynamoDbUrl app setting names.
        /// </summary>
        private static AmazonDynamoDBConfig DynamoDbConfig()
        {
            var url = System.Configuration.ConfigurationManager.AppSettings["DynamoDbUrl"];
            // When DynamoDbUrl is set, the client sends requests to that endpoint while still
            // signing them for eu-west-2.
            return string.IsNullOrEmpty(url) ? new AmazonDynamoDBConfig { RegionEndpoint = Amazon.RegionEndpoint.EUWest2 } : new AmazonDynamoDBConfig { ServiceURL = url, AuthenticationRegion = "eu-west-2" };
        }

        /// <summary>
        /// Skips the attribute when the key or value is null or empty, which keeps empty strings
        /// out of the put item. A key already present would still throw from Dictionary.Add.
        /// </summary>
        private void AddStringAttribute(Dictionary<string, AttributeValue> lst, string key, string value)
        {
            if (string.IsNullOrEmpty(key) == false && string.IsNullOrEmpty(value) == false)
            {
                lst.Add(key, new AttributeValue { S = value });
            }
        }

        /// <summary>
        /// Queries the DatabaseId-index and projects only Id, so each returned item carries just
        /// the key needed for deletion. A database id with no items gives an empty list.
        /// </summary>
        private async Task<List<string>> GetAllCompanyDetailsFromDatabaseIdAsync(AmazonDynamoDBClient client, string databaseId)
        {
            List<string> lst = new List<string>();

            var request = new QueryRequest
            {
                TableName = "Clients",
                IndexName = "DatabaseId-index",
                KeyConditionExpression = "DatabaseId = :v_dbId",
                ExpressionAttributeValues = new Dictionary<string, AttributeValue>
                {
                    { ":v_dbId", new AttributeValue { S = databaseId } }
                },
                ProjectionExpression = "Id"
            };

            var response = await client.QueryAsync(request);

            foreach (Dictionary<string, AttributeValue> dic in response.Items)
            {
                lst.Add(dic["Id"].S);
            }
            return lst;
        }
    }
}
