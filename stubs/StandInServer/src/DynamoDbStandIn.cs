// Stand-in for AWS DynamoDB's low-level API (JSON 1.0 protocol, operation in the X-Amz-Target header) as the
// AWSSDK.DynamoDBv2 client of SolneTra.Services NotificationService calls it: PutItem, UpdateItem (SET), Query on a global
// secondary index, DeleteItem; tables held in memory; errors as {"__type","message"}. Request signatures are not checked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolneTra.StandIn
{
    public sealed class DynamoDbStandIn
    {
        private const string AmzJson = "application/x-amz-json-1.0";
        private static readonly string[] Types = { "S", "N", "B", "SS", "NS", "BS", "M", "L", "NULL", "BOOL" };
        private readonly Dictionary<string, Table> tables = new Dictionary<string, Table>();

        private sealed class Table
        {
            public string HashKey;
            public Dictionary<string, string> Indexes = new Dictionary<string, string>();
            public Dictionary<string, JObject> Items = new Dictionary<string, JObject>();
        }

        private sealed class DynamoException : Exception
        {
            public DynamoException(string type, string message) : base(message) { Type = type; }
            public string Type { get; }
        }

        /// <summary>Creates a table keyed by a string hash key; each index as "IndexName:HashAttribute".</summary>
        public void CreateTable(string name, string hashKey, params string[] indexes)
        {
            lock (tables) tables[name] = new Table { HashKey = hashKey, Indexes = indexes.Select(i => i.Split(':')).ToDictionary(p => p[0], p => p[1]) };
        }

        /// <summary>An item as stored (attribute name to DynamoDB-typed value), or null.</summary>
        public JObject GetItem(string table, string key)
        {
            lock (tables) return tables.TryGetValue(table, out var t) && t.Items.TryGetValue(key, out var item) ? (JObject)item.DeepClone() : null;
        }

        public int Count(string table)
        {
            lock (tables) return tables[table].Items.Count;
        }

        internal Reply Handle(string target, string body)
        {
            try
            {
                var request = JObject.Parse(body);
                lock (tables)
                {
                    var operation = target.StartsWith("DynamoDB_20120810.") ? target.Substring(18) : "";
                    JObject result;
                    switch (operation)
                    {
                        case "PutItem": result = PutItem(request); break;
                        case "UpdateItem": result = UpdateItem(request); break;
                        case "Query": result = Query(request); break;
                        case "DeleteItem": result = DeleteItem(request); break;
                        default: throw new DynamoException("UnknownOperationException", null);
                    }
                    var reply = new Reply(200, result.ToString(Formatting.None), AmzJson);
                    reply.Headers["x-amzn-RequestId"] = Guid.NewGuid().ToString("N");
                    return reply;
                }
            }
            catch (DynamoException ex)
            {
                var prefix = ex.Type == "UnknownOperationException" ? "com.amazon.coral.service#" : "com.amazonaws.dynamodb.v20120810#";
                return new Reply(400, new JObject { ["__type"] = prefix + ex.Type, ["message"] = ex.Message }.ToString(Formatting.None), AmzJson);
            }
            catch (JsonException)
            {
                return new Reply(400, "{\"__type\":\"com.amazon.coral.service#SerializationException\"}", AmzJson);
            }
        }

        private JObject PutItem(JObject request)
        {
            var table = GetTable(request);
            var item = request["Item"] as JObject ?? throw Validation("1 validation error detected: Value null at 'item' failed to satisfy constraint: Member must not be null");
            foreach (var p in item.Properties()) CheckValue(p.Value);
            // This stub has no item size limit; DynamoDB rejects items over 400 KB.
            table.Items[KeyOf(table, item)] = item;
            return new JObject();
        }

        private JObject UpdateItem(JObject request)
        {
            var table = GetTable(request);
            var keyObject = request["Key"] as JObject ?? throw Validation("The provided key element does not match the schema");
            var key = KeyOf(table, keyObject);
            var names = request["ExpressionAttributeNames"] as JObject ?? new JObject();
            var values = request["ExpressionAttributeValues"] as JObject ?? new JObject();
            var expression = (string)request["UpdateExpression"] ?? "";
            var m = Regex.Match(expression, @"^\s*SET\s+(.+)$", RegexOptions.IgnoreCase);
            if (!m.Success) throw Validation("Invalid UpdateExpression: Syntax error; only SET actions are held here");

            var item = table.Items.TryGetValue(key, out var existing) ? (JObject)existing.DeepClone() : (JObject)keyObject.DeepClone();
            // Each action must be a bare path = :value. DynamoDB's SET also takes arithmetic and
            // functions such as if_not_exists, which this stub rejects.
            foreach (var action in m.Groups[1].Value.Split(','))
            {
                var parts = action.Split('=');
                if (parts.Length != 2) throw Validation("Invalid UpdateExpression: Syntax error; token: \"" + action.Trim() + "\"");
                var name = ResolveName(parts[0].Trim(), names);
                var value = values[parts[1].Trim()] ?? throw Validation("Invalid UpdateExpression: An expression attribute value used in expression is not defined; attribute value: " + parts[1].Trim());
                CheckValue(value);
                if (name == table.HashKey) throw Validation("One or more parameter values were invalid: Cannot update attribute " + name + ". This attribute is part of the key");
                item[name] = value;
            }
            table.Items[key] = item;
            return new JObject();
        }

        private JObject Query(JObject request)
        {
            var table = GetTable(request);
            var names = request["ExpressionAttributeNames"] as JObject ?? new JObject();
            var values = request["ExpressionAttributeValues"] as JObject ?? new JObject();
            var index = (string)request["IndexName"];
            string keyAttribute = table.HashKey;
            if (index != null && !table.Indexes.TryGetValue(index, out keyAttribute))
                throw Validation("The table does not have the specified index: " + index);
            var m = Regex.Match((string)request["KeyConditionExpression"] ?? "", @"^\s*(\S+)\s*=\s*(:\S+)\s*$");
            if (!m.Success) throw Validation("Invalid KeyConditionExpression: only an equality on the hash key is held here");
            if (ResolveName(m.Groups[1].Value, names) != keyAttribute) throw Validation("Query condition missed key schema element: " + keyAttribute);
            var wanted = values[m.Groups[2].Value] ?? throw Validation("Value provided in ExpressionAttributeValues unused in expressions: keys: {" + m.Groups[2].Value + "}");

            var projection = ((string)request["ProjectionExpression"])?.Split(',').Select(p => ResolveName(p.Trim(), names)).ToList();
            // Every match comes back in one page, with no 1 MB limit and no LastEvaluatedKey;
            // DynamoDB pages a Query.
            var items = table.Items.Values.Where(i => JToken.DeepEquals(i[keyAttribute], wanted))
                .Select(i => projection == null ? i : new JObject(i.Properties().Where(p => projection.Contains(p.Name)))).ToList();
            return new JObject { ["Count"] = items.Count, ["Items"] = new JArray(items), ["ScannedCount"] = items.Count };
        }

        private JObject DeleteItem(JObject request)
        {
            var table = GetTable(request);
            table.Items.Remove(KeyOf(table, request["Key"] as JObject ?? throw Validation("The provided key element does not match the schema")));
            return new JObject();
        }

        private Table GetTable(JObject request)
        {
            var name = (string)request["TableName"];
            return name != null && tables.TryGetValue(name, out var table) ? table : throw new DynamoException("ResourceNotFoundException", "Requested resource not found");
        }

        private static string KeyOf(Table table, JObject item)
        {
            var key = (string)item[table.HashKey]?["S"];
            if (string.IsNullOrEmpty(key)) throw Validation("One or more parameter values were invalid: Missing the key " + table.HashKey + " in the item");
            return key;
        }

        private static string ResolveName(string name, JObject names) =>
            name.StartsWith("#") ? (string)names[name] ?? throw Validation("Invalid expression: An expression attribute name used in the document path is not defined; attribute name: " + name) : name;

        private static void CheckValue(JToken value)
        {
            var set = (value as JObject)?.Properties().Where(p => Types.Contains(p.Name) && p.Value.Type != JTokenType.Null).ToList();
            if (set == null || set.Count != 1)
                throw Validation("One or more parameter values were invalid: Supplied AttributeValue is empty, must contain exactly one of the supported datatypes");
        }

        private static DynamoException Validation(string message) => new DynamoException("ValidationException", message);
    }
}
