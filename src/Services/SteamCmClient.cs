/*
 * Checks a refresh token online by logging on to a Steam connection manager over a WebSocket.
 * ConnectAndLogOnAsync fetches the server list from the configured web API address, connects to
 * the first WebSocket endpoint, and sends one log-on message. It then reads incoming messages
 * until the log-on response arrives. A non-OK EResult, a closed socket or a network failure throws
 * SteamCmException. The instance owns its ClientWebSocket, which can connect only once, so each
 * instance serves one log-on and DisposeAsync closes the socket afterwards.
 */
using System.Buffers.Binary;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text.Json;
using OpenSteam.Localization;

namespace OpenSteam.Services;

internal sealed record SteamTokenOnlineValidationResult(bool IsValid, string Message);

/// <summary>A CM refusal; IsTokenFailure when Steam refused the token itself (revoked, expired, denied).</summary>
internal sealed class SteamCmException(string message, bool isTokenFailure) : Exception(message)
{
    public bool IsTokenFailure { get; } = isTokenFailure;
}

/// <summary>
/// Logs on to a Steam connection manager with a refresh token, to check the token online. The CM
/// comes from the web API's directory (ISteamDirectory/GetCMListForConnect, WebSocket servers); a
/// message is [emsg | proto flag][header length][header][body], the log-on carrying the SteamID in
/// its header and the token in its body, the answer an EResult.
/// </summary>
internal sealed class SteamCmClient(HttpClient http) : IAsyncDisposable
{
    /// <summary>
    /// The high bit of the first word marks a protobuf message; it is set on send and masked off on
    /// receive.
    /// </summary>
    private const uint ProtoFlag = 0x80000000;
    private const uint EMsgClientLogon = 5514;
    private const uint EMsgClientLogOnResponse = 751;
    private const uint ProtocolVersion = 65580;
    /// <summary>
    /// EResults counted as a refusal of the token itself; any other non-OK result is reported with
    /// IsTokenFailure false.
    /// </summary>
    private static readonly int[] TokenFailures = [5, 15, 26, 27];

    private readonly ClientWebSocket _socket = new();

    public async Task ConnectAndLogOnAsync(string refreshToken, string steamId, CancellationToken cancellationToken)
    {
        var apiBase = new Uri(SteamApiHttp.BaseUrl);
        string? endpoint;
        try
        {
            // The directory URL is resolved against SteamApiHttp.BaseUrl, so an address set in the
            // settings also redirects this lookup.
            var json = await http.GetStringAsync(new Uri(apiBase, "ISteamDirectory/GetCMListForConnect/v1/?cellid=0"), cancellationToken);
            using var doc = JsonDocument.Parse(json);
            // Only servers whose type is websockets are usable; the first one in the list's order
            // is taken.
            endpoint = doc.RootElement.GetProperty("response").GetProperty("serverlist").EnumerateArray()
                .Where(s => s.TryGetProperty("type", out var t) && t.GetString() == "websockets")
                .Select(s => s.GetProperty("endpoint").GetString())
                .FirstOrDefault();
            if (endpoint is null)
            {
                throw new SteamCmException(Loc.T("Token_Error_NoCm"), false);
            }

            // A plain http API base picks plain ws; any other scheme picks wss.
            var scheme = apiBase.Scheme == Uri.UriSchemeHttp ? "ws" : "wss";
            await _socket.ConnectAsync(new Uri($"{scheme}://{endpoint}/cmsocket/"), cancellationToken);
        }
        catch (Exception ex) when (ex is HttpRequestException or WebSocketException or JsonException or KeyNotFoundException)
        {
            // HTTP, WebSocket, JSON and missing-property failures are all reported as a network
            // error with IsTokenFailure false, so callers don't take them for a bad token.
            throw new SteamCmException(Loc.Tf("Steam_Error_Network_Format", ex.Message), false);
        }

        // The header carries the SteamID as fixed64 field 1, parsed from the decimal steamId
        // string.
        var header = SteamProtoWriter.Build(w => w.WriteFixed64(1, ulong.Parse(steamId)));
        var body = SteamProtoWriter.Build(w =>
        {
            w.WriteUInt32(1, ProtocolVersion);
            w.WriteString(108, refreshToken); // access_token
        });
        // Traced layout: 4 bytes of emsg with the flag, 4 bytes of header length, then header and
        // body. A 10-byte header and a 300-byte body make a 318-byte array, with the body starting
        // at offset 18.
        var message = new byte[8 + header.Length + body.Length];
        BinaryPrimitives.WriteUInt32LittleEndian(message, EMsgClientLogon | ProtoFlag);
        BinaryPrimitives.WriteUInt32LittleEndian(message.AsSpan(4), (uint)header.Length);
        header.CopyTo(message, 8);
        body.CopyTo(message, 8 + header.Length);
        await _socket.SendAsync(message, WebSocketMessageType.Binary, true, cancellationToken);

        // Each ReceiveAsync fills this 64 KiB buffer from the start, and only the log-on response
        // is parsed from it.
        var buffer = new byte[64 * 1024];
        while (true)
        {
            var received = await _socket.ReceiveAsync(buffer, cancellationToken);
            // Fewer than 8 bytes cannot hold the emsg and the header length, so such a frame is
            // treated like a close.
            if (received.MessageType == WebSocketMessageType.Close || received.Count < 8)
            {
                throw new SteamCmException(Loc.T("Token_Error_CmClosed"), false);
            }

            var emsg = BinaryPrimitives.ReadUInt32LittleEndian(buffer) & ~ProtoFlag;
            if (emsg != EMsgClientLogOnResponse)
            {
                // Other messages the CM sends before the log-on response are ignored.
                continue;
            }

            var headerLength = (int)BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(4));
            // The body starts after the 8-byte prefix and the header, and ends at the received
            // count.
            var reader = new SteamProtoReader(buffer[(8 + headerLength)..received.Count]);
            // This default is kept when the body has no field 1, so such a response counts as
            // refused below.
            var eresult = 2;
            while (reader.TryReadTag(out var field, out var wireType))
            {
                if (field == 1) eresult = (int)reader.ReadVarint(wireType);
                else reader.Skip(wireType);
            }

            if (eresult != 1)
            {
                throw new SteamCmException(Loc.Tf("Token_Error_Refused_Format", eresult), TokenFailures.Contains(eresult));
            }

            return;
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Closing is tried only on an open socket, and a WebSocketException from it is swallowed
        // so Dispose is still reached.
        if (_socket.State == WebSocketState.Open)
        {
            try
            {
                await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
            catch (WebSocketException)
            {
            }
        }

        _socket.Dispose();
    }
}
