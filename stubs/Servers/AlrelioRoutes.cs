// Stands in for the alrelio API (/rest) that 004's RestApi, Authentication, FileService and
// OrangeService call, and for the presigned upload URL (/upload).
using System.Text.Json.Nodes;

namespace Servers
{
    public class AAccount
    {
        public string Idx, Email, Password, FirstName, LastName, Lang, App, LicenseIdx;
        public int SecureLvl, Alrelio, Timestamp;
        public long LastSeen;
        public Dictionary<string, long> Machines = new Dictionary<string, long>();
        public List<JsonObject> Notes = new List<JsonObject>();
        public List<JsonNode> Events = new List<JsonNode>();

        public JsonObject ToJson()
        {
            return new JsonObject { ["email"] = Email, ["fullName"] = (FirstName + " " + LastName).Trim(), ["idx"] = Idx, ["secure"] = SecureLvl.ToString() };
        }
    }

    public class Upload
    {
        public string Key, Owner;
        public long Size, Expires;
        public byte[] Content;
        public bool Public;
    }

    public static class AlrelioRoutes
    {
        public static readonly Dictionary<string, AAccount> Accounts = new Dictionary<string, AAccount>(StringComparer.OrdinalIgnoreCase);
        public static readonly Dictionary<string, AAccount> Tokens = new Dictionary<string, AAccount>();
        static readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();
        static readonly string[] kinds = { "SHARED", "VERIFIED", "NEW_VERSION", "ADD_USER", "CHANGE_SHARE_OPTION", "CHANGE_AVATAR", "INVITE_LICENSE", "JOIN_CHANNEL", "LAST_ACCESS" };
        static readonly string[] states = { "START", "COMPLETE", "CANCEL", "REQUEST", "DENIED", "BLOCKED", "ACCEPTED" };
        // The product catalogue: id, name, price in cents, alrelio credits, timestamp credits.
        static readonly (string id, string name, long price, long? alrelio, long? timestamp)[] products =
        {
            ("credits.alrelio.10", "10 alrelio", 199, 10, null), ("credits.alrelio.50", "50 alrelio", 799, 50, null),
            ("credits.timestamp.10", "10 timestamps", 299, null, 10), ("credits.pack.20", "20 alrelio + 20 timestamps", 999, 20, 20)
        };

        public static string Derive(string password, string email)
        {
            var key = System.Security.Cryptography.Rfc2898DeriveBytes.Pbkdf2(System.Text.Encoding.UTF8.GetBytes(password),
                System.Text.Encoding.UTF8.GetBytes(email), 1000, System.Security.Cryptography.HashAlgorithmName.SHA1, 64);
            return Convert.ToHexString(key).ToLowerInvariant();
        }

        public static string NewToken(AAccount a)
        {
            string t = Store.NewKey();
            Tokens[t] = a;
            return t;
        }

        /// <summary>Token calls: 406 for an out-of-date app version, 401 for a missing or unknown token.</summary>
        public static IResult Authorized(HttpContext ctx, Func<AAccount, IResult> action)
        {
            if (Store.OldVersion(ctx.Request, "X-Alrelio-Version")) return Results.StatusCode(406);
            lock (Store.Lock)
            {
                if (!Tokens.TryGetValue(ctx.Request.Headers.Authorization.ToString(), out var a)) return Results.StatusCode(401);
                a.LastSeen = Store.Now();
                return action(a);
            }
        }

        public static void Map(WebApplication app)
        {
            var rest = app.MapGroup("/rest");

            rest.MapPost("/authenticate", async (HttpRequest req) =>
            {
                var b = await Store.Body(req);
                string email = Store.Str(b, "email"), password = Store.Str(b, "password");
                int secure = (int)(Store.Num(b, "secure") ?? 0);
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) return Results.BadRequest();
                lock (Store.Lock)
                {
                    if (!Accounts.TryGetValue(email, out var a) || a.Password != (secure == 1 ? password : Derive(password, email)))
                        return Results.StatusCode(401);
                    if (secure > a.SecureLvl) return Results.Text("Require lower secure level", statusCode: 400);
                    return Results.Json(new JsonObject
                    {
                        ["token"] = NewToken(a), ["profileIdx"] = a.Idx, ["firstName"] = a.FirstName, ["lastName"] = a.LastName,
                        ["email"] = a.Email, ["licenseIdx"] = a.LicenseIdx, ["lastAccess"] = a.LastSeen
                    });
                }
            });

            rest.MapPost("/users", async (HttpRequest req) =>
            {
                var b = await Store.Body(req);
                string email = Store.Str(b, "email"), password = Store.Str(b, "password");
                if (string.IsNullOrEmpty(email) || !email.Contains('@') || string.IsNullOrEmpty(password)) return Results.BadRequest();
                lock (Store.Lock)
                {
                    if (Accounts.ContainsKey(email)) return Results.Conflict();
                    Accounts[email] = new AAccount
                    {
                        Idx = Store.NewKey(), LicenseIdx = Store.NewKey(), Email = email, Password = password,
                        FirstName = Store.Str(b, "firstName"), LastName = Store.Str(b, "lastName"), Lang = Store.Str(b, "lang"),
                        App = Store.Str(b, "app"), SecureLvl = (int)(Store.Num(b, "secureLvl") ?? 0)
                    };
                    return Results.Ok();
                }
            });

            rest.MapGet("/users/password-reset", (string email) =>
            {
                lock (Store.Lock)
                {
                    if (email == null || !Accounts.ContainsKey(email)) return Results.NotFound();
                    Console.WriteLine("mail to " + email + ": password reset link sent");
                    return Results.Ok();
                }
            });

            rest.MapGet("/users/machines", (HttpContext ctx) => Authorized(ctx, a =>
                Results.Json(new JsonArray(a.Machines.Select(m => (JsonNode)new JsonObject { ["id"] = m.Key, ["lastAccess"] = m.Value }).ToArray()))));

            rest.MapGet("/users/{idx}", (HttpContext ctx, string idx) => Authorized(ctx, a =>
                Accounts.Values.FirstOrDefault(x => x.Idx == idx) is { } u ? Results.Json(u.ToJson()) : Results.NotFound()));

            rest.MapGet("/users/{idx}/{machineId}", (HttpContext ctx, string idx, string machineId) => Authorized(ctx, a =>
                Accounts.Values.FirstOrDefault(x => x.Idx == idx) is { } u && u.Machines.TryGetValue(machineId, out long t)
                    ? Results.Json(new JsonObject { ["profileIdx"] = idx, ["machineId"] = machineId, ["lastAccess"] = t }) : Results.NotFound()));

            rest.MapPost("/users/find", async (HttpContext ctx) =>
            {
                string text = Store.Str(await Store.Body(ctx.Request), "text");
                return Authorized(ctx, a => string.IsNullOrEmpty(text) ? Results.BadRequest() : Results.Json(new JsonArray(Accounts.Values
                    .Where(u => u.Email.Contains(text, StringComparison.OrdinalIgnoreCase) || (u.FirstName + " " + u.LastName).Contains(text, StringComparison.OrdinalIgnoreCase))
                    .Select(u => (JsonNode)u.ToJson()).ToArray())));
            });

            rest.MapPost("/users/status", async (HttpContext ctx) =>
            {
                var ids = await Store.Body(ctx.Request) as JsonArray;
                return Authorized(ctx, a => ids == null ? Results.BadRequest() : Results.Json(new JsonArray(ids.Select(i => i?.ToString())
                    .Where(i => Accounts.Values.Any(u => u.Idx == i && Store.Now() - u.LastSeen < 300000)).Select(i => (JsonNode)i).ToArray())));
            });

            rest.MapPost("/users/{idx}/notifications", async (HttpContext ctx, string idx) =>
            {
                var b = await Store.Body(ctx.Request);
                string machine = Store.Str(b, "machineId");
                long since = Store.Num(b, "lastAccess") ?? 0;
                return Authorized(ctx, a =>
                {
                    if (a.Idx != idx) return Results.StatusCode(403);
                    if (string.IsNullOrEmpty(machine)) return Results.BadRequest();
                    a.Machines[machine] = Store.Now();
                    var notes = a.Notes.Where(n => (long)n["time"] > since).Select(n => n.DeepClone()).ToArray();
                    return Results.Json(new JsonObject { ["notes"] = new JsonArray(notes), ["posts"] = null, ["channels"] = new JsonArray() });
                });
            });

            rest.MapPost("/users/userEvent", async (HttpContext ctx) =>
            {
                var events = await Store.Body(ctx.Request) as JsonArray;
                return Authorized(ctx, a =>
                {
                    if (events == null || events.Count == 0 || events.Any(e => Store.Str(e, "type") == null)) return Results.BadRequest();
                    a.Events.AddRange(events.Select(e => e.DeepClone()));
                    return Results.Ok();
                });
            });

            rest.MapPost("/topics/batch-notifications", async (HttpContext ctx) =>
            {
                var list = await Store.Body(ctx.Request) as JsonArray;
                return Authorized(ctx, a =>
                {
                    if (list == null) return Results.BadRequest();
                    var deliveries = new List<(AAccount, JsonObject)>();
                    foreach (var n in list)
                    {
                        var to = new[] { "recipientIds", "sharedIds", "participantIds" }.SelectMany(k => (Store.Get(n, k) as JsonArray) ?? new JsonArray())
                            .Select(i => i?.ToString()).Distinct().Select(i => Accounts.Values.FirstOrDefault(u => u.Idx == i)).ToList();
                        if (to.Count == 0 || to.Contains(null)) return Results.BadRequest();
                        long kind = Store.Num(n, "kind") ?? 0, state = Store.Num(n, "state") ?? 0;
                        if (kind < 0 || kind >= kinds.Length || state < 0 || state >= states.Length) return Results.BadRequest();
                        foreach (var u in to)
                            deliveries.Add((u, new JsonObject
                            {
                                ["time"] = Store.Num(n, "time") is long t && t > 0 ? t : Store.Now(), ["user"] = a.Idx,
                                ["note"] = new JsonObject
                                {
                                    ["hash"] = Store.Str(n, "hash"), ["user"] = a.Idx, ["kind"] = kinds[kind], ["topic"] = Store.Str(n, "topicId"),
                                    ["nextTopic"] = Store.Str(n, "nextTopicId"), ["state"] = states[state], ["name"] = Store.Str(n, "name"),
                                    ["weblink"] = Store.Str(n, "weblink"), ["shareOption"] = Store.Get(n, "shareOption")?.DeepClone()
                                }
                            }));
                    }
                    foreach (var (u, note) in deliveries) u.Notes.Add(note);
                    return Results.Ok();
                });
            });

            rest.MapGet("/topics/getPresignedUrl/{size:long}", (HttpContext ctx, long size) => Authorized(ctx, a =>
            {
                if (size <= 0 || size > 100L << 20) return Results.BadRequest();
                var u = new Upload { Key = Store.NewKey(), Owner = a.Idx, Size = size, Expires = Store.Now() + 900000 };
                uploads[u.Key] = u;
                return Results.Json(new JsonObject
                {
                    ["path"] = "uploads/" + u.Key, ["key"] = u.Key, ["url"] = Store.Base + "/upload/" + u.Key + "?expires=" + u.Expires, ["expiredTime"] = u.Expires
                });
            }));

            app.MapPut("/upload/{key}", async (HttpRequest req, string key) =>
            {
                var ms = new MemoryStream();
                await req.Body.CopyToAsync(ms);
                lock (Store.Lock)
                {
                    if (!uploads.TryGetValue(key, out var u) || Store.Now() > u.Expires || ms.Length != u.Size) return Results.StatusCode(403);
                    u.Content = ms.ToArray();
                    return Results.Ok();
                }
            });

            app.MapGet("/upload/{key}", (string key) =>
            {
                lock (Store.Lock)
                    return uploads.TryGetValue(key, out var u) && u.Public ? Results.Bytes(u.Content, "application/octet-stream") : Results.StatusCode(403);
            });

            rest.MapPost("/topics/publicDocument", async (HttpContext ctx) =>
            {
                var b = await Store.Body(ctx.Request);
                return Authorized(ctx, a =>
                {
                    if (!uploads.TryGetValue(Store.Str(b, "key") ?? "", out var u) || u.Owner != a.Idx) return Results.NotFound();
                    if (u.Content == null || u.Content.Length != Store.Num(b, "size")) return Results.BadRequest();
                    u.Public = true;
                    return Results.Json(new JsonObject { ["url"] = Store.Base + "/upload/" + u.Key });
                });
            });

            rest.MapPost("/topics/timestamp", async (HttpContext ctx) =>
            {
                string idx = Store.Str(await Store.Body(ctx.Request), "topicIdx");
                return Authorized(ctx, a =>
                {
                    if (string.IsNullOrEmpty(idx)) return Results.BadRequest();
                    if (Store.Proofs.ContainsKey(idx)) return Results.Conflict();
                    if (a.Timestamp <= 0) return Results.StatusCode(403);
                    a.Timestamp--;
                    return Results.Json(Store.Stamp(idx, a.Idx).ToJson());
                });
            });

            rest.MapGet("/topics/timestamp/{idx}", (HttpContext ctx, string idx) => Authorized(ctx, a =>
                Store.Proofs.TryGetValue(idx, out var p) ? Results.Json(p.ToJson()) : Results.NotFound()));

            rest.MapPost("/topics/cancelTimestamp", async (HttpContext ctx) =>
            {
                string idx = Store.Str(await Store.Body(ctx.Request), "topicIdx");
                return Authorized(ctx, a =>
                {
                    if (idx == null || !Store.Proofs.TryGetValue(idx, out var p) || p.Owner != a.Idx) return Results.NotFound();
                    if (p.Anchored) return Results.Conflict();
                    Store.Proofs.Remove(idx);
                    a.Timestamp++;
                    return Results.Ok();
                });
            });

            rest.MapGet("/licenses/remainingCredits", (HttpContext ctx) => Authorized(ctx, a =>
                Results.Json(new JsonObject { ["alrelio"] = a.Alrelio.ToString(), ["timestamp"] = a.Timestamp.ToString() })));

            rest.MapPost("/payment/apple/verifyReceipt", async (HttpContext ctx) =>
            {
                var b = await Store.Body(ctx.Request);
                // The receipt check stays in force: no receipt is ever taken as valid (21003: not authenticated).
                return Authorized(ctx, a => Results.Json(new JsonObject
                {
                    ["status"] = 21003, ["productId"] = Store.Str(b, "productId"), ["transactionId"] = Store.Str(b, "transactionId")
                }));
            });

            rest.MapGet("/products/list", (HttpContext ctx, string app, string platform, string category) => Authorized(ctx, a =>
            {
                if (!Version.TryParse(app, out _) || (platform != "ANDROID" && platform != "IOS")) return Results.BadRequest();
                var list = products.Where(p => category == "ALL" || (category == "ALRELIO" && p.alrelio != null) || (category == "TIMESTAMP" && p.timestamp != null));
                return Results.Json(new JsonArray(list.Select(p => (JsonNode)new JsonObject
                {
                    ["productId"] = platform.ToLowerInvariant() + "." + p.id, ["name"] = p.name, ["description"] = p.name, ["price"] = p.price,
                    ["available"] = true, ["credits"] = new JsonObject { ["alrelio"] = p.alrelio, ["timestamp"] = p.timestamp }
                }).ToArray()));
            }));
        }
    }
}
