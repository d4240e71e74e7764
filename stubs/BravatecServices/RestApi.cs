// Stands in for the Bravatec server side (the REST API under /v1), which cannot be had here.
// Every request carries "Authorization: Bearer <token from the account site>" and "ApplicationKey: <key>".
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace BravatecServices
{
    public sealed partial class RestApi
    {
        readonly Database _db;
        readonly AccountSite _accounts;

        public RestApi(Database db, AccountSite accounts)
        {
            _db = db;
            _accounts = accounts;
        }

        /// <summary>The caller's token when the application key and the bearer token are good; otherwise writes the refusal and returns null.</summary>
        async Task<(long MultiUserId, long SingleId)?> Authorise(HttpContext context)
        {
            var key = (string)context.Request.Headers["ApplicationKey"];
            if (string.IsNullOrEmpty(key) || _db.Scalar("SELECT ApplicationId FROM Applications WHERE ApplicationKey = @Key;", Database.Args(("Key", key))) == null)
            {
                await Error(context, 403, "The application key is not recognised.");
                return null;
            }
            var header = (string)context.Request.Headers["Authorization"] ?? "";
            var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : "";
            var check = _accounts.CheckToken(token);
            if (check.State == AccountSite.TokenState.Expired)
            {
                // The app logs out on a 401 that says the token expired
                context.Response.Headers["Token_Expired"] = "true";
                await Error(context, 401, "The token has expired.");
                return null;
            }
            if (check.State != AccountSite.TokenState.Valid)
            {
                await Error(context, 401, "The token is not valid.");
                return null;
            }
            return (check.MultiUserId, check.SingleId);
        }

        /// <summary>GET /v1/account/token/validate: 200 while the token is good.</summary>
        public async Task ValidateToken(HttpContext context)
        {
            if (await Authorise(context) == null)
            {
                return;
            }
            await Json(context, 200, true);
        }

        /// <summary>GET /v1/account/user/sso?url=...: a one-time SSO guid for the token's user (LookupResult.Description),
        /// which the app exchanges for a data-service session with AuthenticateViaSSO.</summary>
        public async Task UserSso(HttpContext context)
        {
            var user = await Authorise(context);
            if (user == null)
            {
                return;
            }
            var now = DateTime.UtcNow;
            var guid = Guid.NewGuid().ToString();
            _db.Run("INSERT INTO SSO (Session_Guid, MultiUserId, SingleId, Client_Guid, Key, Created, Expires) " +
                "VALUES (@Guid, nullif(@MultiUserId, 0), nullif(@SingleId, 0), 'Account token', @Url, @Now, @Expires);",
                Database.Args(("Guid", guid), ("MultiUserId", user.Value.MultiUserId), ("SingleId", user.Value.SingleId),
                    ("Url", (string)context.Request.Query["url"]), ("Now", now.ToString(Database.DateFormat)),
                    ("Expires", now.AddMinutes(5).ToString(Database.DateFormat))));
            await Json(context, 200, new { Description = guid });
        }

        static Task Error(HttpContext context, int status, string message)
        {
            return Json(context, status, new { Message = message });
        }

        static async Task Json(HttpContext context, int status, object value)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(JsonSerializer.Serialize(value));
        }
    }
}
