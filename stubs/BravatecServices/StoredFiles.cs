// Stands in for the Bravatec server side (its Azure blob storage, the industry-news article links and the console's certificate
// handler), which cannot be had here. Files are kept in the Blobs table and served at the addresses GetAzureStorageUrl and the
// procedures hand out.
using System;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace BravatecServices
{
    public sealed class StoredFiles
    {
        readonly Database _db;

        public StoredFiles(Database db)
        {
            _db = db;
        }

        /// <summary>GET /blob/{container}/{file}, with an access query (sp, se, sig) when it has one: refused once expired or altered</summary>
        public async Task Blob(HttpContext context, string container, string file)
        {
            var query = context.Request.Query;
            // Only the signature and its expiry (se) are checked here, and only when a sig is
            // present; sp is ignored and an unsigned request is served. Azure blob storage also
            // enforces the permissions named in sp and refuses an unsigned request to a private
            // container.
            if (query.ContainsKey("sig") && (string.CompareOrdinal(query["se"], Database.Now()) <= 0 || query["sig"] != _db.StorageSignature(container, file, query["se"])))
            {
                context.Response.StatusCode = 403;
                return;
            }
            var result = _db.Run("SELECT Content_Type, Content FROM Blobs WHERE Container = @Container AND File_Name = @File;",
                Database.Args(("Container", container), ("File", file)));
            if (result.Rows.Count == 0)
            {
                context.Response.StatusCode = 404;
                return;
            }
            var content = (byte[])result.Rows[0][1];
            context.Response.ContentType = (string)result.Rows[0][0];
            context.Response.ContentLength = content.Length;
            await context.Response.Body.WriteAsync(content, 0, content.Length);
        }

        /// <summary>
        /// GET /xconsole/Certificate.ashx?SessionId={sso guid minted for the certificate handler}: the certificate its key names
        /// ("Event-{MultiUserId}-{EventCourseId}" or "{SingleId}-{MultiUserId}-{ProductId}[-{CustomCourseId}]"), who passed what and when
        /// </summary>
        public async Task Certificate(HttpContext context)
        {
            var key = _db.Scalar("SELECT Key FROM SSO WHERE Session_Guid = @Guid AND Client_Guid = 'MobileConsoleToCertificateHandler';",
                Database.Args(("Guid", (string)context.Request.Query["SessionId"]))) as string;
            var parts = (key ?? "").Split('-');
            var result = new ResultSet();
            if (parts.Length >= 3 && long.TryParse(parts[1], out var user) && long.TryParse(parts[2], out var course))
            {
                result = _db.Run(parts[0] == "Event"
                    ? "SELECT mu.Firstname || ' ' || mu.Surname, n.Description, coalesce(ec.EventEndDate, ec.EventDate) FROM EventBookings b " +
                        "JOIN EventCourses ec ON ec.EventCourseId = b.EventCourseId JOIN EventCourseNames n ON n.EventCourseNamesId = ec.EventCourseNamesId " +
                        "JOIN MultiUsers mu ON mu.MultiUserId = b.MultiUserId WHERE b.MultiUserId = @User AND b.EventCourseId = @Course AND b.Passed = 1 AND b.CancelledDate IS NULL;"
                    : "SELECT mu.Firstname || ' ' || mu.Surname, p.Title, r.Last_Accessed FROM Course_Results r JOIN Products p ON p.ProductId = r.ProductId " +
                        "JOIN MultiUsers mu ON mu.MultiUserId = r.MultiUserId WHERE r.MultiUserId = @User AND r.ProductId = @Course AND r.Status = 'Passed';",
                    Database.Args(("User", user), ("Course", course)));
            }
            if (result.Rows.Count == 0)
            {
                context.Response.StatusCode = 404;
                return;
            }
            var row = result.Rows[0];
            var passed = DateTime.Parse((string)row[2], CultureInfo.InvariantCulture).ToString("d MMMM yyyy", CultureInfo.InvariantCulture);
            context.Response.ContentType = "text/html; charset=utf-8";
            await context.Response.WriteAsync("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Certificate</title></head><body><h1>Certificate</h1>" +
                "<p>This is to certify that</p><h2>" + WebUtility.HtmlEncode((string)row[0]) + "</h2><p>has passed</p><h2>" + WebUtility.HtmlEncode((string)row[1]) +
                "</h2><p>on " + passed + "</p></body></html>");
        }

        /// <summary>GET /news/{id}: the industry-news article that GetIndustryNews links to.</summary>
        public async Task NewsArticle(HttpContext context, long id)
        {
            var result = _db.Run("SELECT Title, Content, Create_Date FROM Industry_News WHERE Id = @Id;", Database.Args(("Id", id)));
            if (result.Rows.Count == 0)
            {
                context.Response.StatusCode = 404;
                return;
            }
            var row = result.Rows[0];
            context.Response.ContentType = "text/html; charset=utf-8";
            await context.Response.WriteAsync("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode((string)row[0]) +
                "</title></head><body><h1>" + WebUtility.HtmlEncode((string)row[0]) + "</h1><p>" + WebUtility.HtmlEncode((string)row[2]) +
                "</p>" + (string)row[1] + "</body></html>");
        }
    }
}
