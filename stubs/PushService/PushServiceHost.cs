// STAND-IN, not the real thing: plays a browser's Web Push service (the service behind a push
// subscription's endpoint URL), which cannot be reached here. It issues endpoints
// (POST /subscriptions), removes them (DELETE /subscriptions/{id}), and accepts a push to an
// endpoint it issued (201) when it carries VAPID authorization and an aes128gcm body, answering 410
// for a removed endpoint and 404 for an unknown one. GET /push/{id} lists the sizes of the messages
// accepted for an endpoint. Run: dotnet run --project stubs/PushService --urls http://127.0.0.1:9230
using System.Collections.Concurrent;

namespace Peach.Stubs.PushService;

public static class PushServiceHost
{
    public static void Main(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        Map(app);
        app.Run();
    }

    /// <summary>Endpoint id → sizes of the accepted messages; null once removed.</summary>
    private static readonly ConcurrentDictionary<string, ConcurrentQueue<int>?> Endpoints = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/subscriptions", (HttpRequest request) =>
        {
            var id = Guid.NewGuid().ToString("N");
            Endpoints[id] = new ConcurrentQueue<int>();
            return Results.Json(new { endpoint = $"{request.Scheme}://{request.Host}/push/{id}" }, statusCode: StatusCodes.Status201Created);
        });
        app.MapDelete("/subscriptions/{id}", (string id) =>
        {
            if (!Endpoints.ContainsKey(id)) return Results.NotFound();
            Endpoints[id] = null;
            return Results.NoContent();
        });
        app.MapPost("/push/{id}", async (string id, HttpRequest request) =>
        {
            if (!Endpoints.TryGetValue(id, out var messages)) return Results.NotFound();
            if (messages == null) return Results.StatusCode(StatusCodes.Status410Gone);
            if (!request.Headers.Authorization.ToString().StartsWith("vapid ", StringComparison.OrdinalIgnoreCase)) return Results.Unauthorized();
            if (request.Headers.ContentEncoding.ToString() != "aes128gcm") return Results.BadRequest();
            using var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            if (body.Length == 0) return Results.BadRequest();
            messages.Enqueue((int)body.Length);
            return Results.StatusCode(StatusCodes.Status201Created);
        });
        app.MapGet("/push/{id}", (string id) =>
            Endpoints.TryGetValue(id, out var messages) && messages != null ? Results.Json(messages.ToArray()) : Results.NotFound());
    }
}
