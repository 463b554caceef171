// Stands in for the GarroVia backend (/api/v1) that 001's RestService calls.
using System.Text.Json.Nodes;

namespace Servers
{
    /// <summary>
    /// Keeps GarroVia accounts, their objets and per-kind credits in memory, and serves them as
    /// JSON under /api/v1. Registration stores the account, and login hands out a token that the
    /// other routes read from the Authorization header. Authorized checks the app version header
    /// and the token, then runs the handler while holding Store.Lock. WithObjet then narrows the
    /// request to one objet the caller owns, and answers 404 for any other id. Creating an objet,
    /// estimating it or adding categories spends one credit of the kind that Kind derives from goal
    /// and type. Every kind starts at zero credits, and registration drops credit keys from the
    /// submitted profile. Photos are kept as base64 in the objet, and securiser stamps each idx
    /// through Store.Proofs. An idx already stamped for another email is refused.
    /// </summary>
    public class GAccount
    {
        public string Email, Password, Status;
        public JsonObject Profile = new JsonObject();
        public Dictionary<string, int> Credits = GarroViaRoutes.Kinds.ToDictionary(k => k, k => 0);
        public List<GObjet> Objets = new List<GObjet>();

        public JsonObject ToJson()
        {
            var o = (JsonObject)Profile.DeepClone();
            o["email"] = Email;
            o["status"] = Status;
            foreach (var c in Credits) o[c.Key] = c.Value;
            return o;
        }
    }

    public class GObjet
    {
        public int Id, Type, Goal, Status, PaidAppraisals;
        public string Name, Description, Currency;
        public int? Value;
        public List<JsonObject> Categories = new List<JsonObject>(), Documents = new List<JsonObject>();
        public Dictionary<int, JsonObject> Photos = new Dictionary<int, JsonObject>();

        public JsonObject ToJson()
        {
            return new JsonObject
            {
                ["id"] = Id, ["name"] = Name, ["description"] = Description, ["type"] = Type, ["goal"] = Goal,
                ["status"] = Status, ["value"] = Value, ["currency"] = Currency,
                ["categories"] = new JsonArray(Categories.Select(c => (JsonNode)c.DeepClone()).ToArray()),
                ["documents"] = new JsonArray(Documents.Select(d => (JsonNode)d.DeepClone()).ToArray())
            };
        }
    }

    public static class GarroViaRoutes
    {
        public static readonly string[] Kinds = { "securiser", "expertiser", "valoriser", "ajouterPiece", "securiserTransport", "expertiserTransport" };
        // ErrorCodes as ApiException knows them, and the stand-in's own for refusals it has no code for.
        public const int Generic = 100, BadLogin = 101, BadToken = 104, OldApp = 105, UnknownUser = 203, EmailTaken = 108, NoCredits = 109;

        public static readonly Dictionary<string, GAccount> Accounts = new Dictionary<string, GAccount>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, GAccount> tokens = new Dictionary<string, GAccount>();
        public static readonly Dictionary<int, GObjet> Objets = new Dictionary<int, GObjet>();

        public static IResult Error(int status, int code)
        {
            return Results.Json(new JsonObject { ["errorCode"] = code }, statusCode: status);
        }

        /// <summary>Credit kind that an objet's goal and type take.</summary>
        public static string Kind(int goal, int type, bool appraisal = false)
        {
            if (type == 2) return goal == 3 || appraisal ? "expertiserTransport" : "securiserTransport";
            if (goal == 3 || appraisal) return type == 1 ? "valoriser" : "expertiser";
            return "securiser";
        }

        static IResult Authorized(HttpContext ctx, Func<GAccount, IResult> action)
        {
            if (Store.OldVersion(ctx.Request, "X-GarroVia-Version")) return Error(403, OldApp);
            lock (Store.Lock)
            {
                if (!tokens.TryGetValue(ctx.Request.Headers.Authorization.ToString(), out var account)) return Error(401, BadToken);
                return action(account);
            }
        }

        static IResult WithObjet(HttpContext ctx, int id, Func<GAccount, GObjet, IResult> action)
        {
            return Authorized(ctx, a =>
            {
                var o = a.Objets.FirstOrDefault(x => x.Id == id);
                return o == null ? Error(404, Generic) : action(a, o);
            });
        }

        static JsonObject Credits(GAccount a, GObjet o = null)
        {
            var r = new JsonObject();
            foreach (var c in a.Credits) r[c.Key] = c.Value;
            if (o != null) r["objet"] = o.ToJson();
            return r;
        }

        static List<JsonObject> NewCategories(GObjet o, string name, int n)
        {
            var added = new List<JsonObject>();
            for (int i = 0; i < n; i++)
            {
                var c = new JsonObject { ["id"] = Store.NextId(), ["name"] = (name ?? "Pièce") + " " + (o.Categories.Count + 1) };
                o.Categories.Add(c);
                added.Add(c);
            }
            return added;
        }

        public static void Map(WebApplication app)
        {
            var api = app.MapGroup("/api/v1");

            api.MapPost("/user/register", async (HttpRequest req) =>
            {
                var b = await Store.Body(req);
                string email = Store.Str(b, "email"), password = Store.Str(b, "password");
                if (string.IsNullOrEmpty(email) || !email.Contains('@') || string.IsNullOrEmpty(password)) return Error(400, Generic);
                lock (Store.Lock)
                {
                    if (Accounts.ContainsKey(email)) return Error(400, EmailTaken);
                    var profile = (JsonObject)b;
                    foreach (var k in new[] { "password", "status", "email" }.Concat(Kinds)) profile.Remove(k);
                    Accounts[email] = new GAccount { Email = email, Password = password, Profile = profile };
                    return Results.Ok();
                }
            });

            api.MapPost("/user/login", async (HttpRequest req) =>
            {
                var b = await Store.Body(req);
                string email = Store.Str(b, "email"), password = Store.Str(b, "password");
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) return Error(400, Generic);
                if (Store.OldVersion(req, "X-GarroVia-Version")) return Error(403, OldApp);
                lock (Store.Lock)
                {
                    if (!Accounts.TryGetValue(email, out var a) || a.Password != password) return Error(403, BadLogin);
                    string token = Store.NewKey();
                    tokens[token] = a;
                    return Results.Json(new JsonObject { ["token"] = token, ["user"] = a.ToJson() });
                }
            });

            api.MapPost("/user/forgotPassword", async (HttpRequest req) =>
            {
                var b = await Store.Body(req);
                string email = Store.Str(b, "email"), phone = Store.Str(b, "phoneNumber");
                lock (Store.Lock)
                {
                    var a = !string.IsNullOrEmpty(email) ? Accounts.GetValueOrDefault(email)
                        : string.IsNullOrEmpty(phone) ? null : Accounts.Values.FirstOrDefault(x => Store.Str(x.Profile, "phoneNumber") == phone);
                    if (a == null) return Error(400, UnknownUser);
                    Console.WriteLine("mail to " + a.Email + ": password reset link sent");
                    return Results.Ok();
                }
            });

            api.MapGet("/user/details", (HttpContext ctx) => Authorized(ctx, a => Results.Json(a.ToJson())));

            api.MapPost("/user/update/{what}", async (HttpContext ctx, string what) =>
            {
                var b = await Store.Body(ctx.Request);
                string[] fields = what switch
                {
                    "password" => new[] { "password" },
                    "address" => new[] { "address", "postalCode", "city", "country" },
                    "phoneNumber" => new[] { "phoneNumber" },
                    "lang" => new[] { "lang" },
                    _ => null
                };
                if (fields == null) return Results.NotFound();
                return Authorized(ctx, a =>
                {
                    if (fields.Length == 1 && string.IsNullOrEmpty(Store.Str(b, fields[0]))) return Error(400, Generic);
                    if (what == "password")
                    {
                        a.Password = Store.Str(b, "password");
                        a.Status = null;
                    }
                    else foreach (var f in fields) a.Profile[f] = Store.Get(b, f)?.DeepClone();
                    return Results.Ok();
                });
            });

            api.MapGet("/object", (HttpContext ctx) => Authorized(ctx, a =>
                Results.Json(new JsonArray(a.Objets.Select(o => (JsonNode)o.ToJson()).ToArray()))));

            api.MapPost("/object/create", async (HttpContext ctx) =>
            {
                var b = await Store.Body(ctx.Request);
                return Authorized(ctx, a =>
                {
                    string name = Store.Str(b, "name");
                    int type = (int)(Store.Num(b, "type") ?? 0), goal = (int)(Store.Num(b, "goal") ?? 1);
                    if (string.IsNullOrWhiteSpace(name) || type < 0 || type > 2 || (goal != 1 && goal != 3)) return Error(400, Generic);
                    string kind = Kind(goal, type);
                    if (a.Credits[kind] <= 0) return Error(403, NoCredits);
                    a.Credits[kind]--;
                    var o = new GObjet
                    {
                        Id = Store.NextId(), Name = name, Description = Store.Str(b, "description"), Type = type, Goal = goal,
                        Currency = Store.Str(b, "currency"), PaidAppraisals = goal == 3 ? 1 : 0
                    };
                    if (type == 1) NewCategories(o, Store.Str(a.Profile, "lang") == "EN" ? "Room" : "Pièce", 5);
                    a.Objets.Add(o);
                    Objets[o.Id] = o;
                    return Results.Json(o.ToJson());
                });
            });

            api.MapGet("/object/{id:int}", (HttpContext ctx, int id) => WithObjet(ctx, id, (a, o) => Results.Json(o.ToJson())));

            api.MapPost("/object/{id:int}/estimate", (HttpContext ctx, int id) => WithObjet(ctx, id, (a, o) =>
            {
                if (o.Status == 2) return Error(400, Generic);
                if (o.PaidAppraisals == 0)
                {
                    string kind = Kind(o.Goal, o.Type, true);
                    if (a.Credits[kind] <= 0) return Error(403, NoCredits);
                    a.Credits[kind]--;
                }
                else o.PaidAppraisals--;
                o.Goal = 3;
                o.Status = 2;
                return Results.Json(Credits(a, o));
            }));

            api.MapPost("/object/{id:int}/addCategory", async (HttpContext ctx, int id) =>
            {
                var b = await Store.Body(ctx.Request);
                return WithObjet(ctx, id, (a, o) => AddCategories(a, o, Store.Str(b, "name"), 1) is { } r ? r : Results.Json(o.Categories[^1].DeepClone()));
            });

            api.MapPost("/object/{id:int}/addCategories", async (HttpContext ctx, int id) =>
            {
                var b = await Store.Body(ctx.Request);
                int n = (int)(Store.Num(b, "n") ?? 0);
                return WithObjet(ctx, id, (a, o) => AddCategories(a, o, Store.Str(b, "name"), n) is { } r ? r
                    : Results.Json(new JsonArray(o.Categories.Skip(o.Categories.Count - n).Select(c => c.DeepClone()).ToArray())));
            });

            api.MapPost("/object/{id:int}/photo", async (HttpContext ctx, int id) =>
            {
                if (!ctx.Request.HasFormContentType) return Error(400, Generic);
                var form = await ctx.Request.ReadFormAsync();
                var file = form.Files["photo"];
                if (file == null || string.IsNullOrEmpty(form["idx"]) || string.IsNullOrEmpty(form["position"])) return Error(400, Generic);
                var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                return WithObjet(ctx, id, (a, o) =>
                {
                    if (o.Status == 2) return Error(400, Generic);
                    int? category = int.TryParse(form["categoryId"], out int c) ? c : null;
                    if (category != null && !o.Categories.Any(x => (int)x["id"] == category)) return Error(400, Generic);
                    int photoId = Store.NextId();
                    o.Photos[photoId] = new JsonObject
                    {
                        ["id"] = photoId, ["idx"] = form["idx"].ToString(), ["position"] = form["position"].ToString(),
                        ["categoryId"] = category, ["fileName"] = file.FileName, ["content"] = Convert.ToBase64String(bytes.ToArray())
                    };
                    return Results.Json(new JsonObject { ["id"] = photoId, ["idx"] = form["idx"].ToString() });
                });
            });

            api.MapPost("/object/{id:int}/securiser", async (HttpContext ctx, int id) =>
            {
                var idxs = Store.Get(await Store.Body(ctx.Request), "idxs") as JsonArray;
                return WithObjet(ctx, id, (a, o) =>
                {
                    if (idxs == null || idxs.Count == 0 || idxs.Any(i => string.IsNullOrEmpty(i?.ToString()))) return Error(400, Generic);
                    var list = idxs.Select(i => i.ToString()).ToList();
                    if (list.Any(i => Store.Proofs.TryGetValue(i, out var p) && p.Owner != a.Email)) return Error(400, Generic);
                    var stamps = new JsonArray(list.Select(i => (JsonNode)(Store.Proofs.GetValueOrDefault(i) ?? Store.Stamp(i, a.Email)).ToJson()).ToArray());
                    if (o.Status == 0) o.Status = 1;
                    var r = Credits(a);
                    r["timestamps"] = stamps;
                    return Results.Json(r);
                });
            });

            api.MapGet("/photo/timestamp/{idx}", (HttpContext ctx, string idx) => Authorized(ctx, a =>
                Store.Proofs.TryGetValue(idx, out var p) && p.Owner == a.Email ? Results.Json(p.ToJson()) : Error(404, Generic)));
        }

        static IResult AddCategories(GAccount a, GObjet o, string name, int n)
        {
            if (o.Type != 1 || n < 1) return Error(400, Generic);
            if (a.Credits["ajouterPiece"] < n) return Error(403, NoCredits);
            a.Credits["ajouterPiece"] -= n;
            NewCategories(o, name, n);
            return null;
        }
    }
}
