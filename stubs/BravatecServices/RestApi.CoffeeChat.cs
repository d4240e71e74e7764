// Stands in for the Bravatec server side (the coffee-chat part of the REST API under /v1/coffeechat), which cannot be had here.
// Chats, their recipients and who archived them are kept in the Coffee_Chat* tables; attachments are Documents ('CoffeeChat')
// whose files are the blobs documents/<DocumentId>_<FileName>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace BravatecServices
{
    public sealed partial class RestApi
    {
        // A chat as CoffeeChatSummary, seen by @Me: RecipientNames is JSON, Status 0 waiting, 1 accepted (every recipient), 2 completed
        const string ChatSummary =
            "SELECT c.Id, c.StartTime, c.EndTime, " +
            "(SELECT json_group_array(m.Firstname || ' ' || m.Surname) FROM Coffee_Chat_Recipients r JOIN MultiUsers m ON m.MultiUserId = r.MultiUserId WHERE r.CoffeeChatId = c.Id) AS RecipientNames, " +
            "q.Firstname || ' ' || q.Surname AS RequesterName, " +
            "CASE WHEN c.Completed = 1 THEN 2 WHEN NOT EXISTS (SELECT 1 FROM Coffee_Chat_Recipients r WHERE r.CoffeeChatId = c.Id AND r.Accepted = 0) THEN 1 ELSE 0 END AS Status, " +
            "CASE WHEN c.TopicOther IS NOT NULL AND c.TopicOther <> '' THEN c.TopicOther ELSE t.Label END AS Topic, t.Colour AS TopicColour, c.Location, c.Note, " +
            "EXISTS (SELECT 1 FROM Coffee_Chat_Archived a WHERE a.CoffeeChatId = c.Id AND a.MultiUserId = @Me) AS Archived, " +
            "c.RequesterId = @Me AS IsYours " +
            "FROM Coffee_Chats c JOIN MultiUsers q ON q.MultiUserId = c.RequesterId LEFT JOIN Coffee_Chat_Topics t ON t.Id = c.TopicId ";

        const string Mine = "(c.RequesterId = @Me OR EXISTS (SELECT 1 FROM Coffee_Chat_Recipients r WHERE r.CoffeeChatId = c.Id AND r.MultiUserId = @Me))";

        /// <summary>GET /v1/coffeechat[/recipient|/requester|/archived]?page=&amp;pageSize=: a PagedResult of the user's chats.</summary>
        public async Task CoffeeChatList(HttpContext context, string which)
        {
            var user = await Authorise(context);
            if (user == null)
            {
                return;
            }
            var filter = which == "recipient" ? "EXISTS (SELECT 1 FROM Coffee_Chat_Recipients r WHERE r.CoffeeChatId = c.Id AND r.MultiUserId = @Me)"
                : which == "requester" ? "c.RequesterId = @Me" : Mine;
            var archived = which == "archived" ? "" : "NOT ";
            var where = "WHERE " + filter + " AND " + archived + "EXISTS (SELECT 1 FROM Coffee_Chat_Archived a WHERE a.CoffeeChatId = c.Id AND a.MultiUserId = @Me)";
            int.TryParse(context.Request.Query["page"], out var page);
            int.TryParse(context.Request.Query["pageSize"], out var pageSize);
            pageSize = pageSize > 0 ? pageSize : 50;
            var args = Database.Args(("Me", user.Value.MultiUserId), ("Take", pageSize), ("Skip", (Math.Max(page, 1) - 1) * pageSize));
            var total = Convert.ToInt32(_db.Scalar("SELECT count(*) FROM Coffee_Chats c " + where + ";", args));
            var rows = Rows(_db.Run(ChatSummary + where + " ORDER BY c.StartTime DESC, c.Id LIMIT @Take OFFSET @Skip;", args), "RecipientNames");
            await Json(context, 200, new { TotalRecords = total, Data = rows });
        }

        /// <summary>GET /v1/coffeechat/{id}: one of the user's chats as CoffeeChatSummary.</summary>
        public async Task CoffeeChatGet(HttpContext context, long id)
        {
            var user = await Authorise(context);
            if (user == null)
            {
                return;
            }
            var rows = Rows(_db.Run(ChatSummary + "WHERE c.Id = @Id AND " + Mine + ";", Database.Args(("Me", user.Value.MultiUserId), ("Id", id))), "RecipientNames");
            if (rows.Count == 0)
            {
                await Error(context, 404, "The coffee chat was not found.");
                return;
            }
            await Json(context, 200, rows[0]);
        }

        /// <summary>GET /v1/coffeechat/topics: the topics of the user's organisation.</summary>
        public async Task CoffeeChatTopics(HttpContext context)
        {
            var user = await Authorise(context);
            if (user == null)
            {
                return;
            }
            await Json(context, 200, Rows(_db.Run("SELECT t.Id, t.Label FROM Coffee_Chat_Topics t JOIN MultiUsers m ON m.MultiId = t.MultiId " +
                "WHERE m.MultiUserId = @Me ORDER BY t.Id;", Database.Args(("Me", user.Value.MultiUserId)))));
        }

        /// <summary>GET /v1/coffeechat/validrecipients[/{query}]: the active colleagues of the user's organisation (matching the query).</summary>
        public async Task CoffeeChatValidRecipients(HttpContext context, string query)
        {
            var user = await Authorise(context);
            if (user == null)
            {
                return;
            }
            var users = Rows(_db.Run("SELECT o.MultiUserId, o.Firstname, o.Surname FROM MultiUsers m JOIN MultiUsers o ON o.MultiId = m.MultiId " +
                "WHERE m.MultiUserId = @Me AND o.MultiUserId <> @Me AND o.Active = 1 " +
                "AND (@Query IS NULL OR (o.Firstname || ' ' || o.Surname) LIKE '%' || @Query || '%') ORDER BY o.Firstname, o.Surname;",
                Database.Args(("Me", user.Value.MultiUserId), ("Query", string.IsNullOrWhiteSpace(query) ? null : Uri.UnescapeDataString(query)))));
            await Json(context, 200, new { Users = users, RecordCount = users.Count });
        }

        /// <summary>
        /// POST /v1/coffeechat?forceExecute=: books a chat (CoffeeChatRequest) and answers its Id; -1 without booking when
        /// the user or a recipient already has a chat at that time and forceExecute is not true.
        /// </summary>
        public async Task CoffeeChatCreate(HttpContext context)
        {
            var user = await Authorise(context);
            if (user == null)
            {
                return;
            }
            JsonElement request;
            using (var document = await JsonDocument.ParseAsync(context.Request.Body))
            {
                request = document.RootElement.Clone();
            }
            var recipients = request.TryGetProperty("RecipientIds", out var ids) && ids.ValueKind == JsonValueKind.Array
                ? ids.EnumerateArray().Select(i => i.GetInt64()).ToList() : new List<long>();
            if (recipients.Count == 0)
            {
                await Error(context, 400, "A coffee chat needs at least one recipient.");
                return;
            }
            var args = Database.Args(("Me", user.Value.MultiUserId), ("Recipients", JsonSerializer.Serialize(recipients)),
                ("TopicId", Text(request, "TopicId")), ("TopicOther", Text(request, "TopicOther")), ("Location", Text(request, "Location")),
                ("Start", Time(request, "StartTime")), ("End", Time(request, "EndTime")), ("Note", Text(request, "Note")), ("Now", Database.Now()));
            var force = string.Equals(context.Request.Query["forceExecute"], "true", StringComparison.OrdinalIgnoreCase);
            var conflict = Convert.ToInt64(_db.Scalar("SELECT EXISTS (SELECT 1 FROM Coffee_Chats c WHERE c.Completed = 0 AND c.StartTime < @End AND c.EndTime > @Start " +
                "AND (c.RequesterId IN (SELECT @Me UNION SELECT value FROM json_each(@Recipients)) OR EXISTS (SELECT 1 FROM Coffee_Chat_Recipients r " +
                "WHERE r.CoffeeChatId = c.Id AND r.MultiUserId IN (SELECT @Me UNION SELECT value FROM json_each(@Recipients)))));", args)) == 1;
            if (conflict && !force)
            {
                await Json(context, 200, new { Id = -1 });
                return;
            }
            args["Id"] = _db.Scalar("INSERT INTO Coffee_Chats (MultiId, RequesterId, TopicId, TopicOther, Location, StartTime, EndTime, Note, CreateDate) " +
                "SELECT MultiId, MultiUserId, @TopicId, @TopicOther, @Location, @Start, @End, @Note, @Now FROM MultiUsers WHERE MultiUserId = @Me; " +
                "SELECT last_insert_rowid();", args);
            _db.Run("INSERT INTO Coffee_Chat_Recipients (CoffeeChatId, MultiUserId) SELECT @Id, value FROM json_each(@Recipients) WHERE value <> @Me;", args);
            var id = args["Id"];
            await Json(context, 200, new { Id = Convert.ToInt32(id) });
        }

        /// <summary>POST /v1/coffeechat/archive, PUT /v1/coffeechat/unarchive, PUT /v1/coffeechat/complete: the chat ids in the body.</summary>
        public async Task CoffeeChatChange(HttpContext context, string change)
        {
            var user = await Authorise(context);
            if (user == null)
            {
                return;
            }
            string ids;
            using (var reader = new StreamReader(context.Request.Body))
            {
                ids = await reader.ReadToEndAsync();
            }
            var sql = change == "archive"
                ? "INSERT OR IGNORE INTO Coffee_Chat_Archived (CoffeeChatId, MultiUserId) SELECT c.Id, @Me FROM Coffee_Chats c WHERE c.Id IN (SELECT value FROM json_each(@Ids)) AND " + Mine + ";"
                : change == "unarchive"
                    ? "DELETE FROM Coffee_Chat_Archived WHERE MultiUserId = @Me AND CoffeeChatId IN (SELECT value FROM json_each(@Ids));"
                    : "UPDATE Coffee_Chats AS c SET Completed = 1 WHERE c.Id IN (SELECT value FROM json_each(@Ids)) AND " + Mine + ";";
            var changed = _db.Scalar(sql + " SELECT changes();", Database.Args(("Me", user.Value.MultiUserId), ("Ids", ids)));
            await Json(context, 200, Convert.ToInt32(changed));
        }

        /// <summary>PUT /v1/coffeechat/{id}/accept: the user accepts a chat they were asked to.</summary>
        public async Task CoffeeChatAccept(HttpContext context, long id)
        {
            var user = await Authorise(context);
            if (user == null)
            {
                return;
            }
            var changed = _db.Scalar("UPDATE Coffee_Chat_Recipients SET Accepted = 1 WHERE CoffeeChatId = @Id AND MultiUserId = @Me; SELECT changes();",
                Database.Args(("Me", user.Value.MultiUserId), ("Id", id)));
            await Json(context, 200, Convert.ToInt32(changed));
        }

        /// <summary>GET /v1/coffeechat/{id}/attachments: the chat's attachments (CoffeeChatAttachment) with the addresses of their files.</summary>
        public async Task CoffeeChatAttachments(HttpContext context, long id)
        {
            var user = await Authorise(context);
            if (user == null)
            {
                return;
            }
            await Json(context, 200, Rows(_db.Run("SELECT d.DocumentId, d.ItemId AS CoffeeChatId, d.MultiUserId, d.FileName AS Filename, " +
                "@BaseUrl || '/blob/documents/' || d.DocumentId || '_' || replace(d.FileName, ' ', '%20') AS AzureUrl " +
                "FROM Coffee_Chats c JOIN Documents d ON d.DocumentType = 'CoffeeChat' AND d.ItemId = c.Id AND d.Active = 1 " +
                "WHERE c.Id = @Id AND " + Mine + " ORDER BY d.DocumentId;",
                Database.Args(("Me", user.Value.MultiUserId), ("Id", id), ("BaseUrl", context.Request.Scheme + "://" + context.Request.Host.Value)))));
        }

        /// <summary>POST /v1/coffeechat/{id}/attachments (multipart, one file): stores the file as an attachment of one of the user's chats.</summary>
        public async Task CoffeeChatAttach(HttpContext context, long id)
        {
            var user = await Authorise(context);
            if (user == null)
            {
                return;
            }
            var form = await context.Request.ReadFormAsync();
            var file = form.Files.FirstOrDefault();
            if (file == null)
            {
                await Error(context, 400, "No file was sent.");
                return;
            }
            byte[] content;
            using (var buffer = new MemoryStream())
            {
                await file.CopyToAsync(buffer);
                content = buffer.ToArray();
            }
            var fileName = Path.GetFileName(file.FileName);
            var args = Database.Args(("Me", user.Value.MultiUserId), ("Id", id), ("FileName", fileName), ("Now", Database.Now()),
                ("Type", string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType), ("Content", content));
            var documentId = _db.Scalar("INSERT INTO Documents (MultiUserId, ItemId, DocumentType, FileName, Active, CreateId, UploadDate) " +
                "SELECT @Me, c.Id, 'CoffeeChat', @FileName, 1, @Me, @Now FROM Coffee_Chats c WHERE c.Id = @Id AND " + Mine + "; " +
                "SELECT last_insert_rowid() WHERE changes() = 1;", args);
            if (documentId != null)
            {
                args["DocumentId"] = documentId;
                _db.Run("INSERT INTO Blobs (Container, File_Name, Content_Type, Content) VALUES ('documents', @DocumentId || '_' || @FileName, @Type, @Content);", args);
            }
            if (documentId == null)
            {
                await Error(context, 404, "The coffee chat was not found.");
                return;
            }
            await Json(context, 200, Convert.ToInt32(documentId));
        }

        static object Text(JsonElement request, string name)
        {
            if (!request.TryGetProperty(name, out var value) || value.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }

        /// <summary>A time the app sent (local time, as Newtonsoft writes it) as the database keeps times.</summary>
        static object Time(JsonElement request, string name)
        {
            return request.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
                ? DateTime.Parse(value.GetString(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind).ToString(Database.DateFormat)
                : null;
        }

        /// <summary>Rows as objects for the JSON answer; the named columns hold JSON.</summary>
        static List<Dictionary<string, object>> Rows(ResultSet result, params string[] jsonColumns)
        {
            return result.Rows.Select(row =>
            {
                var item = new Dictionary<string, object>();
                for (int i = 0; i < result.Columns.Length; i++)
                {
                    var column = result.Columns[i];
                    item[column] = jsonColumns.Contains(column) && row[i] is string json ? JsonDocument.Parse(json).RootElement.Clone()
                        : column == "Archived" || column == "IsYours" ? (object)(Convert.ToInt64(row[i]) == 1) : row[i];
                }
                return item;
            }).ToList();
        }
    }
}
