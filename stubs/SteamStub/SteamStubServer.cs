// Steam web API stand-in for tests and dev runs: the ASP.NET Core host. IAuthenticationService methods take
// protobuf in input_protobuf_encoded (query for GET, form for POST) and answer protobuf with x-eresult;
// ISteamDirectory lists this host as the one WebSocket CM, and /cmsocket/ answers a token log-on.
using System.Buffers.Binary;
using System.Net;
using System.Net.WebSockets;
using Google.Protobuf;

namespace SteamStub;

public static class SteamStubServer
{
    private const uint ProtoFlag = 0x80000000, EMsgClientLogon = 5514, EMsgClientLogOnResponse = 751;

    /// <summary>Builds the stand-in on a loopback URL (port 0 picks a free port; read it with BaseUrl after StartAsync).</summary>
    public static WebApplication Build(string url = "http://127.0.0.1:0")
    {
        var uri = new Uri(url);
        if (!IPAddress.TryParse(uri.Host, out var ip) || !IPAddress.IsLoopback(ip))
            throw new ArgumentException("The Steam stand-in binds to 127.0.0.1 only.", nameof(url));

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        builder.Services.AddSingleton(new SteamState());
        var app = builder.Build();
        var state = app.State();
        app.UseWebSockets();

        app.MapMethods("/IAuthenticationService/{method}/v1/", ["GET", "POST"], async (string method, HttpContext ctx) =>
        {
            var encoded = HttpMethods.IsGet(ctx.Request.Method)
                ? ctx.Request.Query["input_protobuf_encoded"].ToString()
                : ctx.Request.HasFormContentType ? (await ctx.Request.ReadFormAsync())["input_protobuf_encoded"].ToString() : "";
            byte[]? output;
            try
            {
                var input = Proto.Read(Convert.FromBase64String(encoded));
                // Only these five IAuthenticationService methods are answered here. Any other
                // method name, such as Steam's GenerateAccessTokenForApp, ends at the 404 below
                // instead of being served.
                output = method switch
                {
                    "GetPasswordRSAPublicKey" => state.PublicKey(),
                    "BeginAuthSessionViaCredentials" => state.BeginCredentials(input),
                    "UpdateAuthSessionWithSteamGuardCode" => state.GuardCode(input),
                    "BeginAuthSessionViaQR" => state.BeginQr($"{ctx.Request.Scheme}://{ctx.Request.Host}"),
                    "PollAuthSessionStatus" => state.Poll(input),
                    _ => null
                };
            }
            catch (Exception e) when (e is SteamError or FormatException or InvalidProtocolBufferException)
            {
                ctx.Response.Headers["x-eresult"] = (e is SteamError s ? s.EResult : SteamState.InvalidParam).ToString();
                ctx.Response.Headers["x-error_message"] = e.Message;
                return Results.Bytes([], "application/octet-stream");
            }

            if (output is null) return Results.NotFound();
            ctx.Response.Headers["x-eresult"] = "1";
            return Results.Bytes(output, "application/octet-stream");
        });

        app.MapPost("/stub/qr/approve", (string challenge, string account) =>
            state.ApproveQr(challenge, account) ? Results.Ok() : Results.NotFound());

        app.MapGet("/ISteamDirectory/GetCMListForConnect/v1/", (HttpContext ctx) => Results.Json(new
        {
            response = new
            {
                serverlist = new[] { new { endpoint = ctx.Request.Host.Value, type = "websockets", realm = "steamglobal", load = 0 } },
                success = true,
            }
        }));

        app.Map("/cmsocket/", async ctx =>
        {
            if (!ctx.WebSockets.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = 400;
                return;
            }

            using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
            await RunCmAsync(socket, state, ctx.RequestAborted);
        });
        return app;
    }

    /// <summary>The state of a built stand-in, for tests (e.g. app.State().ApproveQr(challenge, account)).</summary>
    public static SteamState State(this WebApplication app) => app.Services.GetRequiredService<SteamState>();

    /// <summary>The base URL the app's SteamWebApiBaseUrl should take; valid after StartAsync.</summary>
    public static string BaseUrl(this WebApplication app) => app.Urls.First();

    // A message is [emsg | proto flag][header length][header: 1 SteamID fixed64][body]; a log-on (body:
    // 2 refresh token) is answered with a log-on response (body: 1 EResult), and a refused one closes the socket.
    private static async Task RunCmAsync(WebSocket socket, SteamState state, CancellationToken cancellationToken)
    {
        var buffer = new byte[64 * 1024];
        while (socket.State == WebSocketState.Open)
        {
            var count = 0;
            ValueWebSocketReceiveResult received;
            do
            {
                received = await socket.ReceiveAsync(buffer.AsMemory(count), cancellationToken);
                count += received.Count;
            } while (!received.EndOfMessage && count < buffer.Length);

            if (received.MessageType == WebSocketMessageType.Close)
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, cancellationToken);
                return;
            }

            var emsg = count >= 8 ? BinaryPrimitives.ReadUInt32LittleEndian(buffer) : 0;
            // Every message other than a protobuf ClientLogon, heartbeats included, is dropped
            // here without a reply, unlike Steam's CM, which answers many other message types. A
            // frame shorter than 8 bytes reads as emsg 0 and is skipped the same way.
            if (emsg != (EMsgClientLogon | ProtoFlag)) continue;

            var headerLength = (int)BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(4));
            var steamId = Proto.Number(Proto.Read(buffer[8..(8 + headerLength)]), 1);
            var eresult = state.CheckLogOn(steamId, Proto.Text(Proto.Read(buffer[(8 + headerLength)..count]), 108)); // access_token
            var header = Proto.Write(o => { o.WriteTag(1, WireFormat.WireType.Fixed64); o.WriteFixed64(steamId); });
            var body = Proto.Write(o => o.Varint(1, (ulong)eresult));
            var reply = new byte[8 + header.Length + body.Length];
            BinaryPrimitives.WriteUInt32LittleEndian(reply, EMsgClientLogOnResponse | ProtoFlag);
            BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(4), (uint)header.Length);
            header.CopyTo(reply, 8);
            body.CopyTo(reply, 8 + header.Length);
            await socket.SendAsync(reply, WebSocketMessageType.Binary, true, cancellationToken);
            if (eresult != SteamState.Ok)
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, cancellationToken);
                return;
            }
        }
    }
}

/// <summary>Protobuf wire format over Google.Protobuf's coded streams, by field number.</summary>
public static class Proto
{
    /// <summary>Each field's last value: ulong for varint and fixed fields, byte[] for length-delimited ones.</summary>
    public static Dictionary<int, object> Read(byte[] bytes)
    {
        var fields = new Dictionary<int, object>();
        var input = new CodedInputStream(bytes);
        for (uint tag; (tag = input.ReadTag()) != 0;)
        {
            var field = WireFormat.GetTagFieldNumber(tag);
            switch (WireFormat.GetTagWireType(tag))
            {
                case WireFormat.WireType.Varint: fields[field] = input.ReadUInt64(); break;
                case WireFormat.WireType.Fixed64: fields[field] = input.ReadFixed64(); break;
                case WireFormat.WireType.Fixed32: fields[field] = (ulong)input.ReadFixed32(); break;
                case WireFormat.WireType.LengthDelimited: fields[field] = input.ReadBytes().ToByteArray(); break;
                default: input.SkipLastField(); break;
            }
        }

        return fields;
    }

    public static ulong Number(Dictionary<int, object> fields, int field) => fields.GetValueOrDefault(field) as ulong? ?? 0;
    public static byte[] Blob(Dictionary<int, object> fields, int field) => fields.GetValueOrDefault(field) as byte[] ?? [];
    public static string Text(Dictionary<int, object> fields, int field) => System.Text.Encoding.UTF8.GetString(Blob(fields, field));

    public static byte[] Write(Action<CodedOutputStream> write)
    {
        using var stream = new MemoryStream();
        var output = new CodedOutputStream(stream);
        write(output);
        output.Flush();
        return stream.ToArray();
    }

    public static void Varint(this CodedOutputStream o, int field, ulong value)
    {
        o.WriteTag(field, WireFormat.WireType.Varint);
        o.WriteUInt64(value);
    }

    public static void Blob(this CodedOutputStream o, int field, byte[] value)
    {
        o.WriteTag(field, WireFormat.WireType.LengthDelimited);
        o.WriteBytes(ByteString.CopyFrom(value));
    }

    public static void Text(this CodedOutputStream o, int field, string value)
    {
        o.WriteTag(field, WireFormat.WireType.LengthDelimited);
        o.WriteString(value);
    }
}
