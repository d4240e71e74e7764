// Stands in for the Bravatec server side (the MobileDataAccess WCF data service, Service1.svc), which cannot be had here.
// Each method, stored procedure and MIRIVO method is an SQL file: methods/<Method>.sql, procedures/<Procedure>.sql,
// mirivo/<method>.sql. Leading comment lines of a file may say how it answers:
//   -- reply: list | dataset | value | object | array   (default list)
//   -- session: none                                      (the method needs no live session)
//   -- json: Column, Column                               (these text columns hold JSON, written as it is)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;

namespace BravatecServices
{
    public sealed class DataService
    {
        public const string SessionExpired = "Session has expired.";

        static readonly JsonWriterOptions WriterOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly Regex MicrosoftDate = new Regex(@"^/Date\((-?\d+)([+-]\d{4})?\)/$", RegexOptions.Compiled);

        readonly Database _db;
        readonly string _root;

        public DataService(Database db, string root)
        {
            _db = db;
            _root = root;
        }

        sealed class Script
        {
            public string Sql;
            public string Reply = "list";
            public bool NeedsSession = true;
            public HashSet<string> JsonColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        sealed class Fault : Exception
        {
            public int Status;
            public Fault(int status, string message) : base(message) { Status = status; }
        }

        public async Task Handle(HttpContext context)
        {
            var method = context.Request.Path.Value.TrimEnd('/');
            method = method.Substring(method.LastIndexOf('/') + 1);
            var called = method;
            try
            {
                var body = Decode(await ReadBody(context.Request));
                var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                Script script;
                string session;
                using (var document = JsonDocument.Parse(string.IsNullOrWhiteSpace(body) ? "{}" : body))
                {
                    var root = document.RootElement;
                    session = root.TryGetProperty("Session", out var s) && s.ValueKind == JsonValueKind.String ? s.GetString() : null;
                    if (method == "CallProcedure" || method == "CallMIRIVO")
                    {
                        var nameMember = method == "CallProcedure" ? "ProcedureName" : "MethodName";
                        var name = root.TryGetProperty(nameMember, out var n) ? n.GetString() : null;
                        called = method + " " + name;
                        if (!_db.TouchSession(session))
                        {
                            throw new Fault(400, SessionExpired);
                        }
                        var folder = method == "CallProcedure" ? "procedures" : "mirivo";
                        script = Load(folder, name);
                        if (script == null)
                        {
                            throw new Fault(500, method == "CallProcedure"
                                ? "Could not find stored procedure '" + name + "'."
                                : "Could not find MIRIVO method '" + name + "'.");
                        }
                        if (root.TryGetProperty("Params", out var list) && list.ValueKind == JsonValueKind.Array)
                        {
                            foreach (var p in list.EnumerateArray())
                            {
                                if (p.TryGetProperty("Name", out var pn) && pn.ValueKind == JsonValueKind.String)
                                {
                                    var value = p.TryGetProperty("Value", out var pv) ? ToValue(pv) : null;
                                    // CallProcedure turns every null into the string "null"
                                    if (method == "CallProcedure" && value is string text && text == "null")
                                    {
                                        value = null;
                                    }
                                    args[pn.GetString().Trim()] = value;
                                }
                            }
                        }
                    }
                    else
                    {
                        script = Load("methods", method);
                        if (script == null)
                        {
                            throw new Fault(404, "Endpoint not found.");
                        }
                        if (script.NeedsSession && !_db.TouchSession(session))
                        {
                            throw new Fault(400, SessionExpired);
                        }
                        if (root.ValueKind == JsonValueKind.Object)
                        {
                            foreach (var member in root.EnumerateObject())
                            {
                                args[member.Name.Trim()] = ToValue(member.Value);
                            }
                        }
                    }
                }

                var now = DateTime.UtcNow;
                args["Session"] = session;
                args["Now"] = now.ToString(Database.DateFormat);
                args["SessionExpires"] = now.AddMinutes(_db.SessionMinutes).ToString(Database.DateFormat);
                args["NewGuid"] = Guid.NewGuid().ToString();
                args["BaseUrl"] = context.Request.Scheme + "://" + context.Request.Host.Value;

                var result = _db.Run(script.Sql, args);
                await Write(context, 200, Reply(method, script, result));
            }
            catch (Fault fault)
            {
                Console.Error.WriteLine(called + ": " + fault.Message);
                await Write(context, fault.Status, ErrorBody(fault.Message));
            }
            catch (SqliteException ex)
            {
                Console.Error.WriteLine(called + ": " + ex.Message);
                await Write(context, 500, ErrorBody(ex.Message));
            }
            catch (JsonException ex)
            {
                Console.Error.WriteLine(called + ": " + ex.Message);
                await Write(context, 400, ErrorBody("The request body is not valid JSON: " + ex.Message));
            }
        }

        static async Task<byte[]> ReadBody(HttpRequest request)
        {
            using (var buffer = new MemoryStream())
            {
                await request.Body.CopyToAsync(buffer);
                return buffer.ToArray();
            }
        }

        /// <summary>Android and iOS send UTF-16LE without a byte order mark (every second byte zero), others ASCII.</summary>
        static string Decode(byte[] raw)
        {
            if (raw.Length >= 2 && raw[0] == 0xFF && raw[1] == 0xFE)
            {
                return Encoding.Unicode.GetString(raw, 2, raw.Length - 2);
            }
            if (raw.Length > 1 && raw[1] == 0)
            {
                return Encoding.Unicode.GetString(raw);
            }
            var text = Encoding.UTF8.GetString(raw);
            return text.TrimStart('\uFEFF');
        }

        /// <summary>A JSON value as an SQL parameter: text, integer, real, 1/0, NULL, or JSON text for lists and objects.</summary>
        static object ToValue(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String:
                    var text = value.GetString();
                    var date = MicrosoftDate.Match(text);
                    if (date.Success)
                    {
                        return DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(date.Groups[1].Value, CultureInfo.InvariantCulture))
                            .UtcDateTime.ToString(Database.DateFormat);
                    }
                    return text;
                case JsonValueKind.Number:
                    return value.TryGetInt64(out var whole) ? whole : (object)value.GetDouble();
                case JsonValueKind.True:
                    return 1L;
                case JsonValueKind.False:
                    return 0L;
                case JsonValueKind.Null:
                case JsonValueKind.Undefined:
                    return null;
                default:
                    return value.GetRawText();
            }
        }

        Script Load(string folder, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            // [ActivityCentre].Get_Feed -> ActivityCentre.Get_Feed.sql
            var fileName = name.Replace("[", "").Replace("]", "").Trim();
            if (fileName.Length == 0 || fileName.IndexOfAny(new[] { '/', '\\' }) >= 0 || fileName.Contains(".."))
            {
                return null;
            }
            var path = Path.Combine(_root, folder, fileName + ".sql");
            if (!File.Exists(path))
            {
                return null;
            }
            var script = new Script { Sql = File.ReadAllText(path) };
            foreach (var line in script.Sql.Split('\n').Select(l => l.Trim()).TakeWhile(l => l.StartsWith("--")))
            {
                var header = line.Substring(2).Trim();
                var colon = header.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                var key = header.Substring(0, colon).Trim().ToLowerInvariant();
                var value = header.Substring(colon + 1).Trim();
                if (key == "reply")
                {
                    script.Reply = value.ToLowerInvariant();
                }
                else if (key == "session")
                {
                    script.NeedsSession = value.ToLowerInvariant() != "none";
                }
                else if (key == "json")
                {
                    foreach (var column in value.Split(',').Select(c => c.Trim()).Where(c => c.Length > 0))
                    {
                        script.JsonColumns.Add(column);
                    }
                }
            }
            return script;
        }

        /// <summary>{"<Method>Result": X}, compact, with X in the shape the app's parser for this call expects.</summary>
        static byte[] Reply(string method, Script script, ResultSet result)
        {
            using (var buffer = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(buffer, WriterOptions))
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName(method + "Result");
                    switch (script.Reply)
                    {
                        case "dataset":
                            // A string holding {"ProcedureDataTable":[rows]} (GetDataSet)
                            writer.WriteStringValue(Json(w =>
                            {
                                w.WriteStartObject();
                                w.WritePropertyName("ProcedureDataTable");
                                WriteRows(w, script, result);
                                w.WriteEndObject();
                            }));
                            break;
                        case "value":
                            // The first column of the first row (StringResult, IntResult, BoolResult)
                            if (result.Rows.Count == 0 || result.Columns.Length == 0)
                            {
                                writer.WriteNullValue();
                            }
                            else
                            {
                                WriteValue(writer, script, result.Columns[0], result.Rows[0][0]);
                            }
                            break;
                        case "object":
                            // The first row as an object (SessionObject and the like)
                            if (result.Rows.Count == 0)
                            {
                                writer.WriteNullValue();
                            }
                            else
                            {
                                WriteRow(writer, script, result.Columns, result.Rows[0]);
                            }
                            break;
                        case "array":
                            // A plain array of rows (GetList with JsonStringData = false). Quotes and backslashes inside strings
                            // go as \u0022 and \u005c, so that GetList with JsonStringData = true (which un-escapes \" and \\
                            // before parsing) reads the same rows: GetAzureNewsDateRange is read both ways
                            writer.WriteRawValue(Json(w => WriteRows(w, script, result)).Replace("\\\\", "\\u005c").Replace("\\\"", "\\u0022"));
                            break;
                        default:
                            // The WCF double-encoded table: a string holding the compact array of rows (GetList)
                            writer.WriteStringValue(Json(w => WriteRows(w, script, result)));
                            break;
                    }
                    writer.WriteEndObject();
                }
                return buffer.ToArray();
            }
        }

        static string Json(Action<Utf8JsonWriter> write)
        {
            using (var buffer = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(buffer, WriterOptions))
                {
                    write(writer);
                }
                return Encoding.UTF8.GetString(buffer.ToArray());
            }
        }

        static void WriteRows(Utf8JsonWriter writer, Script script, ResultSet result)
        {
            writer.WriteStartArray();
            foreach (var row in result.Rows)
            {
                WriteRow(writer, script, result.Columns, row);
            }
            writer.WriteEndArray();
        }

        /// <summary>A row as an object. NULL columns are left out: a null breaks the app's non-nullable members, a missing key does not.</summary>
        static void WriteRow(Utf8JsonWriter writer, Script script, string[] columns, object[] row)
        {
            writer.WriteStartObject();
            for (int i = 0; i < columns.Length; i++)
            {
                if (row[i] == null)
                {
                    continue;
                }
                writer.WritePropertyName(columns[i]);
                WriteValue(writer, script, columns[i], row[i]);
            }
            writer.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter writer, Script script, string column, object value)
        {
            switch (value)
            {
                case null:
                    writer.WriteNullValue();
                    break;
                case long whole:
                    writer.WriteNumberValue(whole);
                    break;
                case double real:
                    writer.WriteNumberValue(real);
                    break;
                case byte[] bytes:
                    writer.WriteBase64StringValue(bytes);
                    break;
                case string text when script.JsonColumns.Contains(column):
                    writer.WriteRawValue(text);
                    break;
                default:
                    writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
            }
        }

        /// <summary>The WCF fault body the app reads the Message of (ExceptionDetail must stay null).</summary>
        public static byte[] ErrorBody(string message)
        {
            // The app cuts the message out up to the next quote, so it must hold none
            message = (message ?? "").Replace('"', '\'').Replace('\r', ' ').Replace('\n', ' ');
            return Encoding.UTF8.GetBytes(Json(w =>
            {
                w.WriteStartObject();
                w.WriteNull("ExceptionDetail");
                w.WriteString("ExceptionType", "System.ServiceModel.FaultException");
                w.WriteString("Message", message);
                w.WriteNull("StackTrace");
                w.WriteEndObject();
            }));
        }

        static async Task Write(HttpContext context, int status, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength = body.Length;
            await context.Response.Body.WriteAsync(body, 0, body.Length);
        }
    }
}
