/*
 * Stand-in for the launch monitor device, its cloud relay and the sign-in service, none of which
 * is on these machines. Started by stubs/run as `LaunchMonitor CERT.pem KEY.pem NAME...`:
 * - https://127.0.0.1:443: the sign-in (POST /api/v1/authenticate, accounts in accounts.json), a
 *   shot's point cloud and video (GET /api/v1/shotPointCloud?id=, /api/v1/shotVideo?id=), and the
 *   controls for tests and tries: GET /stub/device, POST /stub/heartbeat, POST /stub/drop,
 *   POST /stub/shot.
 * - wss://127.0.0.1:8443 (any path): the device socket, for tokens that its sign-in gave out.
 * - mDNS on the loopback interface: each NAME as an instance of _launchMonitor._tcp.local.
 * It prints one line for each request and each message it receives or sends.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using Makaretu.Dns;

var certificate = X509Certificate2.CreateFromPemFile(args[0], args[1]);
var accounts = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json"))).AsArray();
var tokens = new ConcurrentDictionary<string, string>();
var device = new Device();

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(certificate));
    kestrel.Listen(IPAddress.Loopback, 8443, listen => listen.UseHttps(certificate));
});

var app = builder.Build();
app.UseWebSockets();

bool Authorized(HttpContext context)
{
    var header = context.Request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && tokens.ContainsKey(header.Substring(7));
}

app.Use(async (context, next) =>
{
    if (context.Connection.LocalPort != 8443)
    {
        await next();
        Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} answered {context.Response.StatusCode}");
        return;
    }

    if (!Authorized(context) || !context.WebSockets.IsWebSocketRequest)
    {
        Console.WriteLine($"device refused a connection to {context.Request.Host}");
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }

    Console.WriteLine($"device accepted a connection to {context.Request.Host}");
    await device.Serve(await context.WebSockets.AcceptWebSocketAsync());
});

app.MapPost("/api/v1/authenticate", async (HttpRequest request) =>
{
    var body = await JsonNode.ParseAsync(request.Body);
    var account = accounts.FirstOrDefault(a => (string)a["accountId"] == (string)body?["accountId"]
                                            && (string)a["accountKey"] == (string)body?["accountKey"]);

    if (account == null)
    {
        Console.WriteLine($"sign-in refused {body?["accountId"]}");
        return Results.Unauthorized();
    }

    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
    tokens[token] = (string)account["accountId"];
    Console.WriteLine($"sign-in accepted {account["accountId"]}, groups {account["groups"].ToJsonString()}");
    return Results.Json(new { accessToken = token, groups = account["groups"] });
});

app.MapGet("/api/v1/shotPointCloud", (HttpContext context, string id) =>
{
    if (!Authorized(context))
    {
        return Results.Unauthorized();
    }

    var shot = device.FindShot(id);
    return shot?.Points == null ? Results.NotFound() : Results.Json(new { points = shot.Points, timestamp = shot.Timestamp });
});

app.MapGet("/api/v1/shotVideo", (HttpContext context, string id) =>
{
    if (!Authorized(context))
    {
        return Results.Unauthorized();
    }

    var shot = device.FindShot(id);
    return shot?.Video == null ? Results.NotFound() : Results.Bytes(shot.Video, "video/mp4");
});

app.MapGet("/stub/device", () => Results.Text(device.Describe().ToJsonString(), "application/json"));

app.MapPost("/stub/heartbeat", async (HttpRequest request) =>
{
    device.AnswerHeartbeat = (bool)(await JsonNode.ParseAsync(request.Body))["answer"];
    return Results.Ok();
});

app.MapPost("/stub/drop", () =>
{
    device.Drop();
    return Results.Ok();
});

app.MapPost("/stub/shot", async (HttpRequest request) =>
{
    var shotId = await device.Shot((await JsonNode.ParseAsync(request.Body)).AsObject());
    return Results.Json(new { shotId });
});

using var mdns = new MulticastService(nics => nics.Where(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Loopback));
using var discovery = new ServiceDiscovery(mdns);

foreach (var name in args.Skip(2))
{
    discovery.Advertise(new ServiceProfile(name, "_launchMonitor._tcp", 8443, new[] { IPAddress.Loopback }));
    Console.WriteLine($"mDNS advertises {name}._launchMonitor._tcp.local. at 127.0.0.1:8443");
}

mdns.Start();
app.Run();
