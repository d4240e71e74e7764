// Stands in for the Bravatec server side (the hosted account site: sign-in and account security pages), which cannot be had here.
// Sign-in checks the user name and password held in the database and sends the browser back to the app's
// ReturnUrl with Token=<new token>[&persistent=true]; the token is what the REST API takes as its bearer token.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace BravatecServices
{
    public sealed class AccountSite
    {
        readonly Database _db;

        public AccountSite(Database db)
        {
            _db = db;
        }

        public enum TokenState { Unknown, Expired, Valid }

        /// <summary>The state of a token and, when it is known, whose it is.</summary>
        public (TokenState State, long MultiUserId, long SingleId, bool Persistent) CheckToken(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return (TokenState.Unknown, 0, 0, false);
            }
            var result = _db.Run("SELECT coalesce(MultiUserId, 0), coalesce(SingleId, 0), Persistent, Expires > @Now FROM ApiTokens WHERE Token = @Token;",
                Database.Args(("Token", token), ("Now", Database.Now())));
            if (result.Rows.Count == 0)
            {
                return (TokenState.Unknown, 0, 0, false);
            }
            var row = result.Rows[0];
            var state = Convert.ToInt64(row[3]) == 1 ? TokenState.Valid : TokenState.Expired;
            return (state, Convert.ToInt64(row[0]), Convert.ToInt64(row[1]), Convert.ToInt64(row[2]) == 1);
        }

        string IssueToken(long multiUserId, long singleId, bool persistent)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            var now = DateTime.UtcNow;
            _db.Run("INSERT INTO ApiTokens (Token, MultiUserId, SingleId, Persistent, Created, Expires) VALUES (@Token, nullif(@MultiUserId, 0), nullif(@SingleId, 0), @Persistent, @Now, @Expires);",
                Database.Args(("Token", token), ("MultiUserId", multiUserId), ("SingleId", singleId), ("Persistent", persistent ? 1L : 0L),
                    ("Now", now.ToString(Database.DateFormat)), ("Expires", now.AddMinutes(_db.TokenMinutes).ToString(Database.DateFormat))));
            return token;
        }

        static string WithToken(string returnUrl, string token, bool persistent)
        {
            // The app takes everything after "Token=" (less "&persistent=true") as the token
            var url = string.IsNullOrEmpty(returnUrl) ? "/" : returnUrl;
            return url + (url.Contains("?") ? "&" : "?") + "Token=" + token + (persistent ? "&persistent=true" : "");
        }

        /// <summary>GET /Account/Login: the sign-in form; with a live Token (the app's re-login) straight back to the app.</summary>
        public async Task LoginPage(HttpContext context)
        {
            var query = context.Request.Query;
            var token = CheckToken(query["Token"]);
            if (token.State == TokenState.Valid)
            {
                context.Response.Redirect(WithToken(query["ReturnUrl"], IssueToken(token.MultiUserId, token.SingleId, token.Persistent), token.Persistent));
                return;
            }
            await WriteLoginForm(context, 200, query["ReturnUrl"], query["DeviceId"], query["DeviceType"], "", null);
        }

        /// <summary>POST /Account/Login: checks the user name and password; on success redirects to the ReturnUrl with a new token.</summary>
        public async Task Login(HttpContext context)
        {
            var form = await context.Request.ReadFormAsync();
            string username = form["Username"], password = form["Password"], returnUrl = form["ReturnUrl"];
            var persistent = string.Equals(form["RememberMe"], "true", StringComparison.OrdinalIgnoreCase);
            var user = _db.Run(
                "SELECT MultiUserId, 0 FROM MultiUsers WHERE UserName = @Username AND Password = @Password AND Active = 1 " +
                "UNION ALL SELECT 0, SingleId FROM Singles WHERE UserName = @Username AND Password = @Password AND Active = 1;",
                Database.Args(("Username", (username ?? "").Trim()), ("Password", password ?? "")));
            if (user.Rows.Count == 0)
            {
                await WriteLoginForm(context, 200, returnUrl, form["DeviceId"], form["DeviceType"], username, "The user name or password is incorrect.");
                return;
            }
            var token = IssueToken(Convert.ToInt64(user.Rows[0][0]), Convert.ToInt64(user.Rows[0][1]), persistent);
            context.Response.Redirect(WithToken(returnUrl, token, persistent));
        }

        /// <summary>GET /Security: the account security page, a form to change the password.</summary>
        public async Task SecurityPage(HttpContext context)
        {
            var query = context.Request.Query;
            if (CheckToken(query["Token"]).State != TokenState.Valid)
            {
                await WriteSignedOut(context);
                return;
            }
            await WriteSecurityForm(context, 200, query["Token"], query["OriginUrl"], null);
        }

        /// <summary>POST /Security: saves the new password, clears ResetPassword and redirects to the OriginUrl.</summary>
        public async Task ChangePassword(HttpContext context)
        {
            var form = await context.Request.ReadFormAsync();
            string tokenText = form["Token"], originUrl = form["OriginUrl"], password = form["NewPassword"], confirm = form["ConfirmPassword"];
            var token = CheckToken(tokenText);
            if (token.State != TokenState.Valid)
            {
                await WriteSignedOut(context);
                return;
            }
            if (string.IsNullOrEmpty(password))
            {
                await WriteSecurityForm(context, 200, tokenText, originUrl, "Enter a new password.");
                return;
            }
            if (password != confirm)
            {
                await WriteSecurityForm(context, 200, tokenText, originUrl, "The two passwords do not match.");
                return;
            }
            var args = Database.Args(("MultiUserId", token.MultiUserId), ("SingleId", token.SingleId), ("Password", password), ("Now", Database.Now()));
            _db.Run("UPDATE MultiUsers SET Password = @Password, ResetPassword = 0, AmendDate = @Now WHERE MultiUserId = @MultiUserId;" +
                "UPDATE Singles SET Password = @Password, AmendDate = @Now WHERE SingleId = @SingleId;", args);
            context.Response.Redirect(string.IsNullOrEmpty(originUrl) ? "/Security?Token=" + tokenText : originUrl);
        }

        static string E(string text)
        {
            return WebUtility.HtmlEncode(text ?? "");
        }

        static async Task WriteLoginForm(HttpContext context, int status, string returnUrl, string deviceId, string deviceType, string username, string error)
        {
            var html = new StringBuilder();
            html.Append("<h1>Sign in</h1>");
            if (error != null)
            {
                html.Append("<p class=\"error\">").Append(E(error)).Append("</p>");
            }
            html.Append("<form method=\"post\" action=\"/Account/Login\">")
                .Append("<input type=\"hidden\" name=\"ReturnUrl\" value=\"").Append(E(returnUrl)).Append("\">")
                .Append("<input type=\"hidden\" name=\"DeviceId\" value=\"").Append(E(deviceId)).Append("\">")
                .Append("<input type=\"hidden\" name=\"DeviceType\" value=\"").Append(E(deviceType)).Append("\">")
                .Append("<label>User name <input type=\"text\" name=\"Username\" value=\"").Append(E(username)).Append("\"></label>")
                .Append("<label>Password <input type=\"password\" name=\"Password\"></label>")
                .Append("<label><input type=\"checkbox\" name=\"RememberMe\" value=\"true\"> Remember me</label>")
                .Append("<button type=\"submit\">Sign in</button>")
                .Append("</form>");
            await WritePage(context, status, "Sign in", html.ToString());
        }

        static async Task WriteSecurityForm(HttpContext context, int status, string token, string originUrl, string error)
        {
            var html = new StringBuilder();
            html.Append("<h1>Change password</h1>");
            if (error != null)
            {
                html.Append("<p class=\"error\">").Append(E(error)).Append("</p>");
            }
            html.Append("<form method=\"post\" action=\"/Security\">")
                .Append("<input type=\"hidden\" name=\"Token\" value=\"").Append(E(token)).Append("\">")
                .Append("<input type=\"hidden\" name=\"OriginUrl\" value=\"").Append(E(originUrl)).Append("\">")
                .Append("<label>New password <input type=\"password\" name=\"NewPassword\"></label>")
                .Append("<label>Confirm password <input type=\"password\" name=\"ConfirmPassword\"></label>")
                .Append("<button type=\"submit\">Save</button>")
                .Append("</form>");
            await WritePage(context, status, "Account security", html.ToString());
        }

        static Task WriteSignedOut(HttpContext context)
        {
            return WritePage(context, 401, "Signed out", "<h1>Signed out</h1><p>Your sign-in has expired. Please sign in again.</p>");
        }

        static async Task WritePage(HttpContext context, int status, string title, string body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/html; charset=utf-8";
            await context.Response.WriteAsync("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + E(title) + "</title></head><body>" + body + "</body></html>");
        }
    }
}
