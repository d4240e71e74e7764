// Stands in for the Bravatec server side (data service, REST API, account site and file storage), which cannot be had here.
// Run: dotnet run --project stubs/BravatecServices -- --urls http://127.0.0.1:5080 [--db <file>] [--session-minutes 60] [--token-minutes 43200]
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace BravatecServices
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// The server with a fresh database (at --db, default a new temporary file, deleted again when the server stops),
        /// listening where --urls says (default http://127.0.0.1:5080). Start it with StartAsync, stop it with StopAsync.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var root = AppContext.BaseDirectory;
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = root });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            }

            var dbPath = builder.Configuration["db"];
            var temporary = string.IsNullOrEmpty(dbPath);
            if (temporary)
            {
                dbPath = Path.Combine(Path.GetTempPath(), "bravatec-services-" + Guid.NewGuid().ToString("N") + ".db");
            }
            var db = Database.Create(Path.GetFullPath(dbPath), root,
                builder.Configuration.GetValue("session-minutes", 60),
                builder.Configuration.GetValue("token-minutes", 43200));

            var app = builder.Build();
            if (temporary)
            {
                app.Lifetime.ApplicationStopped.Register(() => File.Delete(db.FilePath));
            }

            var dataService = new DataService(db, root);
            var accounts = new AccountSite(db);
            var api = new RestApi(db, accounts);
            var files = new StoredFiles(db);

            // The data service (…/MobileDataAccess/Service1.svc/<Method>) routes on the last path segment, whatever comes before it
            app.MapPost("/{**path}", (HttpContext context) => dataService.Handle(context));

            app.MapGet("/v1/account/token/validate", (HttpContext context) => api.ValidateToken(context));
            app.MapGet("/v1/account/user/sso", (HttpContext context) => api.UserSso(context));
            foreach (var list in new[] { "recipient", "requester", "archived" })
            {
                app.MapGet("/v1/coffeechat/" + list, (HttpContext context) => api.CoffeeChatList(context, list));
            }
            app.MapGet("/v1/coffeechat", (HttpContext context) => api.CoffeeChatList(context, "all"));
            app.MapPost("/v1/coffeechat", (HttpContext context) => api.CoffeeChatCreate(context));
            app.MapGet("/v1/coffeechat/topics", (HttpContext context) => api.CoffeeChatTopics(context));
            app.MapGet("/v1/coffeechat/validrecipients", (HttpContext context) => api.CoffeeChatValidRecipients(context, null));
            app.MapGet("/v1/coffeechat/validrecipients/{query}", (HttpContext context, string query) => api.CoffeeChatValidRecipients(context, query));
            app.MapPost("/v1/coffeechat/archive", (HttpContext context) => api.CoffeeChatChange(context, "archive"));
            app.MapPut("/v1/coffeechat/unarchive", (HttpContext context) => api.CoffeeChatChange(context, "unarchive"));
            app.MapPut("/v1/coffeechat/complete", (HttpContext context) => api.CoffeeChatChange(context, "complete"));
            app.MapGet("/v1/coffeechat/{id:long}", (HttpContext context, long id) => api.CoffeeChatGet(context, id));
            app.MapPut("/v1/coffeechat/{id:long}/accept", (HttpContext context, long id) => api.CoffeeChatAccept(context, id));
            app.MapGet("/v1/coffeechat/{id:long}/attachments", (HttpContext context, long id) => api.CoffeeChatAttachments(context, id));
            app.MapPost("/v1/coffeechat/{id:long}/attachments", (HttpContext context, long id) => api.CoffeeChatAttach(context, id));

            app.MapGet("/Account/Login", (HttpContext context) => accounts.LoginPage(context));
            app.MapPost("/Account/Login", (HttpContext context) => accounts.Login(context));
            app.MapGet("/Security", (HttpContext context) => accounts.SecurityPage(context));
            app.MapPost("/Security", (HttpContext context) => accounts.ChangePassword(context));

            app.MapGet("/blob/{container}/{**file}", (HttpContext context, string container, string file) => files.Blob(context, container, file));
            app.MapGet("/news/{id:long}", (HttpContext context, long id) => files.NewsArticle(context, id));
            app.MapGet("/xconsole/Certificate.ashx", (HttpContext context) => files.Certificate(context));

            return app;
        }
    }
}
