// Stands in for the servers the app talks to: the GarroVia backend (/api/v1), the alrelio API (/rest),
// the Orange sign-in, profile and cloud APIs, and the presigned upload URL. State is kept in memory.
// Start: dotnet run --project stubs/Servers -- --urls http://127.0.0.1:5080
using System.Text.Json.Nodes;
using Servers;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
Store.Base = (app.Configuration["urls"] ?? "http://127.0.0.1:5000").Split(';')[0].TrimEnd('/');
app.Use(async (ctx, next) =>
{
    string p = ctx.Request.Path.Value ?? "";
    if (Store.Unavailable && (p.StartsWith("/api/") || p.StartsWith("/rest/")))
    {
        ctx.Response.StatusCode = 503;
        return;
    }
    await next();
});
GarroViaRoutes.Map(app);
AlrelioRoutes.Map(app);
OrangeRoutes.Map(app);
TestRoutes.Map(app);
app.MapGet("/purchase/{**kind}", (string kind) => Results.Content(
    "<html><body><h1>Achat de crédits</h1><p>Paiement non effectué : aucun moyen de paiement n'est disponible.</p></body></html>",
    "text/html; charset=utf-8"));
app.Run();

namespace Servers
{
    public static class Store
    {
        public static readonly object Lock = new object();
        public static string Base;
        public static bool Unavailable;
        public static int AnchorSeconds = int.TryParse(Environment.GetEnvironmentVariable("STANDIN_ANCHOR_SECONDS"), out int s) ? s : 30;
        static int counter;
        public static int NextId() { return Interlocked.Increment(ref counter); }
        public static string NewKey() { return Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(); }
        public static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }

        public static readonly Dictionary<string, Proof> Proofs = new Dictionary<string, Proof>();

        public static Proof Stamp(string idx, string owner)
        {
            var p = new Proof { TopicIdx = idx, Owner = owner, Time = Now() };
            Proofs[idx] = p;
            return p;
        }

        public static async Task<JsonNode> Body(HttpRequest req)
        {
            string text = await new StreamReader(req.Body).ReadToEndAsync();
            try { return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text); }
            catch (System.Text.Json.JsonException) { return null; }
        }

        public static JsonNode Get(JsonNode o, string name)
        {
            return (o as JsonObject)?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        public static string Str(JsonNode o, string name)
        {
            var v = Get(o, name) as JsonValue;
            if (v == null) return null;
            return v.TryGetValue(out string s) ? s : v.ToJsonString();
        }

        public static long? Num(JsonNode o, string name)
        {
            var v = Get(o, name) as JsonValue;
            if (v == null) return null;
            if (v.TryGetValue(out long l)) return l;
            if (v.TryGetValue(out double d)) return (long)d;
            return v.TryGetValue(out string s) && long.TryParse(s, out l) ? l : null;
        }

        public static bool OldVersion(HttpRequest req, string header)
        {
            string min = Environment.GetEnvironmentVariable("STANDIN_MIN_APP_VERSION") ?? "1.0";
            return Version.TryParse(req.Headers[header].ToString().Split('-')[0], out var v) && v < Version.Parse(min);
        }
    }

    /// <summary>A timestamp proof: sealed by the TSA at once, anchored in the chain later.</summary>
    public class Proof
    {
        public string TopicIdx, Owner, TransactionId;
        public long Time;

        public bool Anchored
        {
            get
            {
                if (TransactionId == null && Store.Now() - Time >= Store.AnchorSeconds * 1000L) Anchor();
                return TransactionId != null;
            }
        }

        public void Anchor()
        {
            TransactionId ??= Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(TopicIdx + Time))).ToLowerInvariant();
        }

        public JsonObject ToJson()
        {
            bool a = Anchored;
            string u = Store.Base + "/proofs/" + Uri.EscapeDataString(TopicIdx);
            return new JsonObject
            {
                ["topicIdx"] = TopicIdx, ["timestamp"] = Time, ["transactionId"] = TransactionId,
                ["url"] = u, ["downloadUrl"] = a ? u + "/file" : null, ["tsaUrl"] = u + "/tsa"
            };
        }
    }
}
