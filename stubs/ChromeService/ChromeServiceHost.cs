// STAND-IN, not the real thing: plays the remote Chrome that the portal's `chromepath` setting names
// (PuppeteerSharp's Puppeteer.ConnectAsync). For each WebSocket connection it starts a fresh Debian
// `chromium` in headless mode, and relays the DevTools WebSocket both ways until either side closes;
// then that Chromium is ended. Run: dotnet run --project stubs/ChromeService --urls http://127.0.0.1:9222
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text.RegularExpressions;

namespace Peach.Stubs.ChromeService;

public static class ChromeServiceHost
{
    public static void Main(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        Map(app);
        app.Run();
    }

    public static void Map(WebApplication app)
    {
        app.UseWebSockets();
        app.Map("/", Relay);
    }

    private static async Task Relay(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }
        var profile = Directory.CreateTempSubdirectory("chrome-service-");
        using var chrome = Process.Start(new ProcessStartInfo("chromium",
            $"--headless --no-sandbox --disable-gpu --disable-quic --no-first-run --disable-background-networking " +
            $"--disable-component-update --disable-sync --remote-debugging-port=0 --user-data-dir={profile.FullName} about:blank")
        {
            RedirectStandardError = true,
        })!;
        try
        {
            // Chromium names its browser endpoint on stderr once it listens.
            string? endpoint = null;
            while (endpoint == null && await chrome.StandardError.ReadLineAsync() is string line)
            {
                endpoint = Regex.Match(line, @"DevTools listening on (ws://\S+)") is { Success: true } m ? m.Groups[1].Value : null;
            }
            if (endpoint == null)
            {
                context.Response.StatusCode = StatusCodes.Status502BadGateway;
                return;
            }
            using var upstream = new ClientWebSocket();
            upstream.Options.KeepAliveInterval = TimeSpan.Zero;
            await upstream.ConnectAsync(new Uri(endpoint), context.RequestAborted);
            using var downstream = await context.WebSockets.AcceptWebSocketAsync();
            await Task.WhenAny(Pump(downstream, upstream), Pump(upstream, downstream));
        }
        finally
        {
            if (!chrome.HasExited) chrome.Kill(entireProcessTree: true);
            await chrome.WaitForExitAsync();
            profile.Delete(recursive: true);
        }
    }

    /// <summary>Copies messages from one socket to the other, frame by frame, until one closes.</summary>
    private static async Task Pump(WebSocket from, WebSocket to)
    {
        var buffer = new byte[64 * 1024];
        try
        {
            while (from.State == WebSocketState.Open && to.State == WebSocketState.Open)
            {
                var result = await from.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await to.CloseOutputAsync(result.CloseStatus ?? WebSocketCloseStatus.NormalClosure, result.CloseStatusDescription, CancellationToken.None);
                    return;
                }
                await to.SendAsync(buffer.AsMemory(0, result.Count), result.MessageType, result.EndOfMessage, CancellationToken.None);
            }
        }
        catch (WebSocketException)
        {
            // One side went away; the relay ends and Chromium with it.
        }
    }
}
