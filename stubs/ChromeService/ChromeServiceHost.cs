// STAND-IN, not the real thing: plays the remote Chrome that the portal's `chromepath` setting names
// (PuppeteerSharp's Puppeteer.ConnectAsync). It starts one Debian `chromium` in headless mode, shared
// by every connection as a remote Chrome is, and relays each DevTools WebSocket to it both ways until
// either side closes. Chromium ends when the service stops; a client that closes the browser ends it
// sooner, and later connections are refused. Run: dotnet run --project stubs/ChromeService --urls http://127.0.0.1:9222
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
        var profile = Directory.CreateTempSubdirectory("chrome-service-");
        var chrome = Process.Start(new ProcessStartInfo("chromium",
            $"--headless --no-sandbox --disable-gpu --disable-quic --no-first-run --disable-background-networking " +
            $"--disable-component-update --disable-sync --remote-debugging-port=0 --user-data-dir={profile.FullName} about:blank")
        {
            RedirectStandardError = true,
        })!;
        // Chromium names its browser endpoint on stderr once it listens; the rest of stderr is drained.
        var endpoint = new TaskCompletionSource<string?>();
        chrome.ErrorDataReceived += (_, e) =>
        {
            if (e.Data == null)
            {
                endpoint.TrySetResult(null);
            }
            else if (Regex.Match(e.Data, @"DevTools listening on (ws://\S+)") is { Success: true } m)
            {
                endpoint.TrySetResult(m.Groups[1].Value);
            }
        };
        chrome.BeginErrorReadLine();
        app.Lifetime.ApplicationStopped.Register(() =>
        {
            if (!chrome.HasExited) chrome.Kill(entireProcessTree: true);
            chrome.WaitForExit();
            profile.Delete(recursive: true);
        });
        app.UseWebSockets();
        app.Map("/", context => Relay(context, chrome, endpoint.Task));
    }

    private static async Task Relay(HttpContext context, Process chrome, Task<string?> endpoint)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }
        if (await endpoint is not string browser || chrome.HasExited)
        {
            context.Response.StatusCode = StatusCodes.Status502BadGateway;
            return;
        }
        using var upstream = new ClientWebSocket();
        upstream.Options.KeepAliveInterval = TimeSpan.Zero;
        await upstream.ConnectAsync(new Uri(browser), context.RequestAborted);
        using var downstream = await context.WebSockets.AcceptWebSocketAsync();
        await Task.WhenAny(Pump(downstream, upstream), Pump(upstream, downstream));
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
            // One side went away; the relay ends.
        }
    }
}
