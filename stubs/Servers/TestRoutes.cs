// Routes only tests call (/test): what an admin, the shop, the expert or the blockchain would do at
// the backend, and what a test reads back. The app never calls them.
using System.Text.Json.Nodes;

namespace Servers
{
    public static class TestRoutes
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/proofs/{idx}/{part?}", (string idx) =>
            {
                lock (Store.Lock)
                    return Store.Proofs.TryGetValue(idx, out var p) ? Results.Json(p.ToJson()) : Results.NotFound();
            });

            var test = app.MapGroup("/test");

            // Adds credits to the GarroVia and alrelio accounts of an email: {email, securiser: 2, alrelio: 5, ...}.
            test.MapPost("/credits", async (HttpRequest req) =>
            {
                var b = await Store.Body(req);
                string email = Store.Str(b, "email") ?? "";
                lock (Store.Lock)
                {
                    var g = GarroViaRoutes.Accounts.GetValueOrDefault(email);
                    var a = AlrelioRoutes.Accounts.GetValueOrDefault(email);
                    if (g == null && a == null) return Results.NotFound();
                    foreach (var k in GarroViaRoutes.Kinds)
                        if (g != null) g.Credits[k] += (int)(Store.Num(b, k) ?? 0);
                    if (a != null)
                    {
                        a.Alrelio += (int)(Store.Num(b, "alrelio") ?? 0);
                        a.Timestamp += (int)(Store.Num(b, "timestamp") ?? 0);
                    }
                    return Results.Ok();
                }
            });

            // Forces a password change at the next login (the account answers status LOCKED).
            test.MapPost("/lock", async (HttpRequest req) =>
            {
                string email = Store.Str(await Store.Body(req), "email") ?? "";
                lock (Store.Lock)
                {
                    if (!GarroViaRoutes.Accounts.TryGetValue(email, out var g)) return Results.NotFound();
                    g.Status = "LOCKED";
                    return Results.Ok();
                }
            });

            // The expert's appraisal: {value, currency, fileName, content}; the objet must be in APPRAISING.
            test.MapPost("/objets/{id:int}/appraisal", async (HttpRequest req, int id) =>
            {
                var b = await Store.Body(req);
                lock (Store.Lock)
                {
                    if (!GarroViaRoutes.Objets.TryGetValue(id, out var o)) return Results.NotFound();
                    if (o.Status != 2 || Store.Num(b, "value") is not long value || value <= 0) return Results.BadRequest();
                    int docId = Store.NextId();
                    string url = Store.Base + "/documents/" + docId;
                    Documents[docId] = System.Text.Encoding.UTF8.GetBytes(Store.Str(b, "content") ?? "");
                    o.Documents.Add(new JsonObject
                    {
                        ["type"] = 1, ["url"] = url, ["fileName"] = Store.Str(b, "fileName") ?? url, ["productionDate"] = DateTimeOffset.UtcNow.ToString("o"),
                        ["insuranceResponse"] = 0, ["value"] = value, ["currency"] = Store.Str(b, "currency") ?? "EUR"
                    });
                    o.Status = 3;
                    o.Value = (int)value;
                    o.Currency = Store.Str(b, "currency") ?? "EUR";
                    return Results.Ok();
                }
            });

            // Anchors every pending timestamp in the chain at once.
            test.MapPost("/anchor", () =>
            {
                lock (Store.Lock)
                    foreach (var p in Store.Proofs.Values) p.Anchor();
                return Results.Ok();
            });

            // {on: true} makes /api and /rest answer 503 until {on: false}.
            test.MapPost("/unavailable", async (HttpRequest req) =>
            {
                Store.Unavailable = Store.Get(await Store.Body(req), "on")?.GetValue<bool>() == true;
                return Results.Ok();
            });

            // An uploaded photo as the backend stored it.
            test.MapGet("/photos/{id:int}", (int id) =>
            {
                lock (Store.Lock)
                {
                    var p = GarroViaRoutes.Objets.Values.SelectMany(o => o.Photos).FirstOrDefault(x => x.Key == id).Value;
                    return p == null ? Results.NotFound() : Results.Json(p.DeepClone());
                }
            });

            app.MapGet("/documents/{id:int}", (int id) =>
            {
                lock (Store.Lock)
                    return Documents.TryGetValue(id, out var d) ? Results.Bytes(d, "application/pdf") : Results.NotFound();
            });
        }

        static readonly Dictionary<int, byte[]> Documents = new Dictionary<int, byte[]>();
    }
}
