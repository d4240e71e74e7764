// Stands in for the Bravatec server side (its Azure blob storage and the industry-news article links), which cannot be had here.
// Files are kept in the Blobs table and served at the addresses GetAzureStorageUrl and the procedures hand out.
using System;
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

        /// <summary>GET /blob/{container}/{file}</summary>
        public async Task Blob(HttpContext context, string container, string file)
        {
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
