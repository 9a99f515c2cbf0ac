// Stand-in for the hosted sign-in (LoginViewModel.UserPoolDomain): a plain login form, one-time codes, tokens, userInfo and logout.
using System.Net;

namespace MelveLia.Server
{
    internal static class SignIn
    {
        public static void Map(WebApplication app, Store s)
        {
            app.MapGet("/login", (HttpContext c) =>
            {
                var action = WebUtility.HtmlEncode("/login" + c.Request.QueryString);
                return Results.Content(
                    "<!DOCTYPE html><html><head><title>Sign in</title></head><body><h1>Sign in</h1>" +
                    "<form method=\"post\" action=\"" + action + "\">" +
                    "<label>User name <input name=\"username\" autocomplete=\"username\"></label><br>" +
                    "<label>E-mail <input name=\"email\" type=\"email\"></label><br>" +
                    "<button type=\"submit\">Sign in</button></form></body></html>", "text/html");
            });

            app.MapPost("/login", async (HttpContext c) =>
            {
                var form = await Form(c);
                var user = Field(form, "username")?.Trim();
                var email = Field(form, "email")?.Trim();
                var redirect = BackEnd.Query(c, "redirect_uri");
                var state = BackEnd.Query(c, "state");
                // Only username and redirect_uri are checked here, whereas the hosted Cognito
                // sign-in also requires client_id and response_type and accepts only a
                // redirect_uri registered for that client.
                if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(redirect))
                {
                    return Results.BadRequest();
                }
                var code = System.Guid.NewGuid().ToString("N");
                lock (s.Gate)
                {
                    if (!s.Accounts.ContainsKey(user))
                    {
                        if (string.IsNullOrEmpty(email))
                        {
                            return Results.BadRequest();
                        }
                        s.Accounts[user] = email;
                    }
                    s.Codes[code] = user;
                }
                var location = redirect + "?code=" + code + (state == null ? "" : "&state=" + Uri.EscapeDataString(state));
                return Results.Redirect(location);
            });

            app.MapPost("/oauth2/token", async (HttpContext c) =>
            {
                var form = await Form(c);
                var grant = Field(form, "grant_type");
                lock (s.Gate)
                {
                    string user;
                    if (grant == "authorization_code" && s.Codes.Remove(Field(form, "code") ?? "", out user))
                    {
                        var refresh = NewToken();
                        s.RefreshTokens[refresh] = user;
                        return StandInServer.Json(new
                        {
                            id_token = Issue(s.IdTokens, user),
                            access_token = Issue(s.AccessTokens, user),
                            refresh_token = refresh,
                            token_type = "Bearer",
                            expires_in = 3600
                        });
                    }
                    if (grant == "refresh_token" && s.RefreshTokens.TryGetValue(Field(form, "refresh_token") ?? "", out user))
                    {
                        return StandInServer.Json(new
                        {
                            id_token = Issue(s.IdTokens, user),
                            access_token = Issue(s.AccessTokens, user),
                            token_type = "Bearer",
                            expires_in = 3600
                        });
                    }
                }
                return StandInServer.Json(new { error = "invalid_grant" }, 400);
            });

            app.MapGet("/oauth2/userInfo", (HttpContext c) =>
            {
                var header = c.Request.Headers.Authorization.ToString().Trim();
                var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : header;
                lock (s.Gate)
                {
                    if (token.Length == 0 || !s.AccessTokens.TryGetValue(token, out var user))
                    {
                        return Results.StatusCode(401);
                    }
                    // Here sub is the user name itself, whereas Cognito gives sub as the user's
                    // own unique identifier, separate from the user name.
                    return StandInServer.Json(new { sub = user, username = user, email = s.Accounts[user] });
                }
            });

            app.MapGet("/logout", (HttpContext c) =>
            {
                lock (s.Gate)
                {
                    s.Logouts++;
                }
                var target = BackEnd.Query(c, "logout_uri");
                return string.IsNullOrEmpty(target) ? Results.Text("Signed out") : Results.Redirect(target);
            });
        }

        private static async Task<IFormCollection> Form(HttpContext c)
        {
            return c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
        }

        private static string Field(IFormCollection form, string key)
        {
            return form != null && form.TryGetValue(key, out var v) && v.Count > 0 ? v[0] : null;
        }

        private static string NewToken()
        {
            return Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24)).Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Tokens here are random strings kept in the store, not the signed JWTs that Cognito
        /// issues.
        /// </summary>
        private static string Issue(Dictionary<string, string> tokens, string user)
        {
            var token = NewToken();
            tokens[token] = user;
            return token;
        }
    }
}
