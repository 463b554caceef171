// Stands in for Orange's sign-in (authorize page), profile and cloud APIs, and for the alrelio side
// of the Orange sign-in: the code exchange and the token refresh that OrangeService calls.
using System.Net;
using System.Text.Json.Nodes;

namespace Servers
{
    /// <summary>
    /// Keeps Orange subscribers in memory, keyed by email without regard to case, along with their
    /// cloud files. Posting the authorize form opens a subscriber on first sign-in or checks the
    /// password on later ones. It then redirects with a single-use code and the state. The alrelio
    /// code exchange removes that code, opens the matching alrelio account when it is missing, and
    /// issues tokens through Issue. Refreshing needs both a valid alrelio token and the
    /// subscriber's refresh token, and it drops the old alrelio token. Profile and cloud routes go
    /// through Bearer, which accepts only the latest access token and only within its hour. The
    /// cloud offers one root folder and a 1 GiB quota.
    /// </summary>
    public class Subscriber
    {
        public string Sub, Email, Password, Name, AccessToken, RefreshToken;
        public long AccessExpires;
        public long Quota = 1L << 30;
        public List<JsonObject> Files = new List<JsonObject>();
        public Dictionary<string, byte[]> Contents = new Dictionary<string, byte[]>();
    }

    public static class OrangeRoutes
    {
        static readonly Dictionary<string, Subscriber> subscribers = new Dictionary<string, Subscriber>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Subscriber> codes = new Dictionary<string, Subscriber>();

        static string Page(string state, string redirect, string error)
        {
            return "<html><body><h1>Orange</h1><p>" + WebUtility.HtmlEncode(error) + "</p><form method=\"post\">"
                + "<input name=\"email\"/><input name=\"password\" type=\"password\"/><input name=\"name\"/>"
                + "<input type=\"hidden\" name=\"state\" value=\"" + WebUtility.HtmlEncode(state) + "\"/>"
                + "<input type=\"hidden\" name=\"redirect_uri\" value=\"" + WebUtility.HtmlEncode(redirect) + "\"/>"
                + "<button type=\"submit\">Se connecter</button></form></body></html>";
        }

        /// <summary>New access token for the subscriber (the old one stops working) and new alrelio token.</summary>
        static JsonObject Issue(Subscriber s, AAccount a)
        {
            s.AccessToken = Store.NewKey();
            s.AccessExpires = Store.Now() + 3600000;
            return new JsonObject
            {
                ["profile"] = a.Idx, ["email"] = s.Email, ["access_token"] = s.AccessToken, ["expires_in"] = 3600, ["id_token"] = s.Sub,
                ["token_type"] = "Bearer", ["alrelio_token"] = AlrelioRoutes.NewToken(a), ["refresh_token"] = s.RefreshToken, ["scope"] = "openid cloud orange_profile"
            };
        }

        static IResult Bearer(HttpContext ctx, Func<Subscriber, IResult> action)
        {
            string auth = ctx.Request.Headers.Authorization.ToString();
            lock (Store.Lock)
            {
                var s = subscribers.Values.FirstOrDefault(x => x.AccessToken != null && auth == "Bearer " + x.AccessToken);
                if (s == null || Store.Now() > s.AccessExpires) return Results.StatusCode(401);
                return action(s);
            }
        }

        static JsonObject Root(Subscriber s)
        {
            return new JsonObject
            {
                ["id"] = "root", ["parentId"] = null, ["name"] = "root",
                ["files"] = new JsonArray(s.Files.Select(f => f.DeepClone()).ToArray()), ["subFolders"] = new JsonArray()
            };
        }

        public static void Map(WebApplication app)
        {
            app.MapGet("/openidconnect/fr/v1/authorize", (string state, string redirect_uri) =>
                Results.Content(Page(state, redirect_uri, ""), "text/html; charset=utf-8"));

            // A first sign-in opens the Orange account; later ones check its password.
            app.MapPost("/openidconnect/fr/v1/authorize", async (HttpRequest req) =>
            {
                var f = await req.ReadFormAsync();
                string email = f["email"], password = f["password"], state = f["state"], redirect = f["redirect_uri"];
                if (string.IsNullOrEmpty(redirect)) return Results.BadRequest();
                lock (Store.Lock)
                {
                    if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)
                        || (subscribers.TryGetValue(email, out var s) && s.Password != password))
                        return Results.Content(Page(state, redirect, "Identifiant ou mot de passe incorrect"), "text/html; charset=utf-8", null, 401);
                    if (s == null) subscribers[email] = s = new Subscriber { Sub = Store.NewKey(), Email = email, Password = password, Name = f["name"] };
                    string code = Store.NewKey();
                    codes[code] = s;
                    return Results.Redirect(redirect + (redirect.Contains('?') ? "&" : "?") + "code=" + code + "&state=" + Uri.EscapeDataString(state ?? ""));
                }
            });

            // The code exchange: the alrelio account of the Orange user is opened on first sign-in.
            app.MapGet("/rest/authenticate/orange", (string code) =>
            {
                lock (Store.Lock)
                {
                    if (code == null || !codes.Remove(code, out var s)) return Results.StatusCode(401);
                    if (!AlrelioRoutes.Accounts.TryGetValue(s.Email, out var a))
                        AlrelioRoutes.Accounts[s.Email] = a = new AAccount { Idx = Store.NewKey(), LicenseIdx = Store.NewKey(), Email = s.Email, FirstName = s.Name };
                    s.RefreshToken ??= Store.NewKey();
                    return Results.Json(Issue(s, a));
                }
            });

            app.MapPost("/rest/authenticate/orange/token", async (HttpContext ctx) =>
            {
                string refresh = Store.Str(await Store.Body(ctx.Request), "refreshToken");
                return AlrelioRoutes.Authorized(ctx, a =>
                {
                    var s = subscribers.Values.FirstOrDefault(x => x.RefreshToken != null && x.RefreshToken == refresh);
                    if (s == null || !string.Equals(s.Email, a.Email, StringComparison.OrdinalIgnoreCase)) return Results.StatusCode(401);
                    AlrelioRoutes.Tokens.Remove(ctx.Request.Headers.Authorization.ToString());
                    return Results.Json(Issue(s, a));
                });
            });

            app.MapGet("/orangeprofile/fr/v1/userinfo", (HttpContext ctx) => Bearer(ctx, s => Results.Json(new JsonObject
            {
                ["sub"] = s.Sub, ["name"] = s.Name, ["email"] = s.Email
            })));

            app.MapGet("/cloud/v1/freespace", (HttpContext ctx) => Bearer(ctx, s =>
                Results.Json(new JsonObject { ["freespace"] = s.Quota - s.Contents.Values.Sum(c => (long)c.Length) })));

            app.MapPost("/cloud/v1/files/content", async (HttpContext ctx, string name) =>
            {
                var ms = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(ms);
                return Bearer(ctx, s =>
                {
                    if (string.IsNullOrEmpty(name)) return Results.BadRequest();
                    if (ms.Length > s.Quota - s.Contents.Values.Sum(c => (long)c.Length)) return Results.StatusCode(507);
                    string id = Store.NewKey(), now = DateTime.UtcNow.ToString("o"), url = Store.Base + "/cloud/v1/files/" + id + "/content";
                    s.Contents[id] = ms.ToArray();
                    s.Files.Add(new JsonObject
                    {
                        ["id"] = id, ["name"] = name, ["size"] = ms.Length, ["creationDate"] = now, ["lastUpdateDate"] = now,
                        ["type"] = ctx.Request.ContentType, ["downloadUrl"] = url, ["previewUrl"] = url, ["thumbUrl"] = url
                    });
                    return Results.Json(new JsonObject { ["fileId"] = id, ["fileName"] = name });
                });
            });

            app.MapGet("/cloud/v1/folders", (HttpContext ctx) => Bearer(ctx, s => Results.Json(Root(s))));
            app.MapGet("/cloud/v1/folders/{id}", (HttpContext ctx, string id) => Bearer(ctx, s => id == "root" ? Results.Json(Root(s)) : Results.NotFound()));
            app.MapGet("/cloud/v1/files/{id}", (HttpContext ctx, string id) => Bearer(ctx, s =>
                s.Files.FirstOrDefault(f => (string)f["id"] == id) is { } f ? Results.Json(f.DeepClone()) : Results.NotFound()));
            app.MapGet("/cloud/v1/files/{id}/content", (HttpContext ctx, string id) => Bearer(ctx, s =>
                s.Contents.TryGetValue(id, out var c) ? Results.Bytes(c, "application/octet-stream") : Results.NotFound()));
        }
    }
}
