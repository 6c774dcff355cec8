/*
 * Logs in to Steam by QR code without a password. BeginAsync posts a device description to
 * BeginAuthSessionViaQR and reads back a client id, request id, challenge URL and poll interval.
 * PollOnceAsync posts the client id and request id to PollAuthSessionStatus and returns whatever
 * changed. WaitForLoginAsync calls BeginAsync once and then polls, showing the challenge again
 * whenever the server replaces it, until a refresh token arrives or 180 seconds pass. Every web
 * call goes through CallAsync, which turns network errors and non-OK results into
 * SteamQrAuthException.
 */
using System.Net.Http;
using OpenSteam.Localization;

namespace OpenSteam.Services;

/// <summary>
/// RequestId stays fixed for the whole flow, while ClientId and ChallengeUrl can be replaced by
/// later polls.
/// </summary>
internal sealed record QrAuthSession(
    ulong ClientId,
    byte[] RequestId,
    string ChallengeUrl,
    double PollIntervalSeconds);

/// <summary>
/// The string fields are null when the server sent nothing or only whitespace, and ClientId falls
/// back to the polled id when the server sends none.
/// </summary>
internal sealed record QrAuthPollUpdate(
    ulong ClientId,
    string? NewChallengeUrl,
    string? RefreshToken,
    string? AccountName,
    bool HadRemoteInteraction);

internal sealed class SteamQrAuthException(string message) : InvalidOperationException(message);

/// <summary>
/// Steam QR-code login flow over the IAuthenticationService web API.
/// No password is submitted.
/// </summary>
internal sealed class SteamQrAuthService
{
    private const string BaseUrl = "https://api.steampowered.com/IAuthenticationService/";
    /// <summary>
    /// CallAsync treats this result code as success and throws for any other value.
    /// </summary>
    private const int EResultOk = 1;

    private const uint PlatformTypeSteamClient = 1;       // desktop Steam client
    private const uint PersistencePersistent = 1;
    private const int OsTypeWindows10 = 16;
    private const string DeviceName = "OpenSteam";

    /// <summary>
    /// Used when the begin response has no interval field or a zero or negative one.
    /// </summary>
    private const double DefaultPollIntervalSeconds = 5.0;
    private const int PollTimeoutSeconds = 180;

    public async Task<QrAuthSession> BeginAsync(CancellationToken cancellationToken)
    {
        // The device details are serialized on their own and embedded as bytes in field 3 of the
        // outer request, so name and platform appear at both levels.
        var deviceDetails = SteamProtoWriter.Build(details =>
        {
            details.WriteString(1, DeviceName);
            details.WriteUInt32(2, PlatformTypeSteamClient);
            details.WriteInt32(3, OsTypeWindows10);
        });

        var request = SteamProtoWriter.Build(writer =>
        {
            writer.WriteString(1, DeviceName);
            writer.WriteUInt32(2, PlatformTypeSteamClient);
            writer.WriteBytes(3, deviceDetails);
        });

        var response = await CallAsync("BeginAuthSessionViaQR", request, useGet: false, cancellationToken);

        // These empty defaults let the check after the loop detect any field the response left
        // out.
        ulong clientId = 0;
        string? challengeUrl = null;
        byte[] requestId = Array.Empty<byte>();
        double pollInterval = DefaultPollIntervalSeconds;

        var reader = new SteamProtoReader(response);
        // Unknown fields are skipped, so extra fields in the response do not break parsing.
        while (reader.TryReadTag(out int field, out int wireType))
        {
            switch (field)
            {
                case 1: clientId = reader.ReadVarint(wireType); break;
                case 2: challengeUrl = reader.ReadString(wireType); break;
                case 3: requestId = reader.ReadLengthDelimited(wireType); break;
                case 4:
                    pollInterval = ReadFloat(reader, wireType);
                    if (pollInterval <= 0) pollInterval = DefaultPollIntervalSeconds;
                    break;
                default: reader.Skip(wireType); break;
            }
        }

        // A zero client id, blank URL or empty request id makes the session unusable for polling,
        // so the method throws instead of returning it.
        if (clientId == 0 || string.IsNullOrWhiteSpace(challengeUrl) || requestId.Length == 0)
        {
            throw new SteamQrAuthException(Loc.T("Qr_Error_BeginFailed"));
        }

        return new QrAuthSession(clientId, requestId, challengeUrl!, pollInterval);
    }

    public async Task<QrAuthPollUpdate> PollOnceAsync(
        ulong clientId,
        byte[] requestId,
        CancellationToken cancellationToken)
    {
        var request = SteamProtoWriter.Build(writer =>
        {
            writer.WriteUInt64(1, clientId);
            writer.WriteBytes(2, requestId);
        });

        var response = await CallAsync("PollAuthSessionStatus", request, useGet: false, cancellationToken);

        // A zero here means the response carried no new client id and the caller's id is kept.
        ulong newClientId = 0;
        string? newChallenge = null;
        string? refreshToken = null;
        string? accountName = null;
        bool hadRemoteInteraction = false;

        var reader = new SteamProtoReader(response);
        while (reader.TryReadTag(out int field, out int wireType))
        {
            switch (field)
            {
                case 1: newClientId = reader.ReadVarint(wireType); break;
                case 2: newChallenge = reader.ReadString(wireType); break;
                case 3: refreshToken = reader.ReadString(wireType); break;
                case 5: hadRemoteInteraction = reader.ReadBool(wireType); break;
                case 6: accountName = reader.ReadString(wireType); break;
                default: reader.Skip(wireType); break;
            }
        }

        // Blank strings become null so callers only need to test for null.
        return new QrAuthPollUpdate(
            newClientId != 0 ? newClientId : clientId,
            string.IsNullOrWhiteSpace(newChallenge) ? null : newChallenge,
            string.IsNullOrWhiteSpace(refreshToken) ? null : refreshToken,
            string.IsNullOrWhiteSpace(accountName) ? null : accountName,
            hadRemoteInteraction);
    }

    /// <summary>
    /// Runs the whole flow: creates a session, hands the challenge URL to
    /// <paramref name="onSession"/> (for QR-code rendering), then polls until the user
    /// confirms the login on their phone or the timeout elapses.
    /// </summary>
    public async Task<CredentialsAuthResult> WaitForLoginAsync(
        Func<QrAuthSession, CancellationToken, Task> onSession,
        IProgress<string>? progress,
        CancellationToken cancellationToken)
    {
        progress?.Report(Loc.T("Qr_Progress_CreatingSession"));
        var session = await BeginAsync(cancellationToken);
        await onSession(session, cancellationToken);
        progress?.Report(Loc.T("Qr_Progress_ScanPrompt"));

        // The deadline is set once after the first QR code is shown and is not extended when the
        // code is refreshed.
        var deadline = DateTimeOffset.UtcNow.AddSeconds(PollTimeoutSeconds);
        ulong clientId = session.ClientId;
        bool sawRemote = false;

        while (DateTimeOffset.UtcNow < deadline)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The interval is clamped to 1 to 10 seconds, so 0.5 waits 1 s and 30 waits 10 s; the
            // wait comes before each poll, including the first.
            await Task.Delay(TimeSpan.FromSeconds(Math.Clamp(session.PollIntervalSeconds, 1.0, 10.0)), cancellationToken);

            var update = await PollOnceAsync(clientId, session.RequestId, cancellationToken);
            // The possibly new client id is carried into the next poll.
            clientId = update.ClientId;

            if (update.NewChallengeUrl is not null)
            {
                // The with-expression keeps RequestId and replaces only the client id and URL, and
                // onSession is called again so the caller can redraw the QR code.
                session = session with { ClientId = clientId, ChallengeUrl = update.NewChallengeUrl };
                await onSession(session, cancellationToken);
                progress?.Report(Loc.T("Qr_Progress_QrRefreshed"));
            }

            // sawRemote ensures the phone-confirmation message is reported only once.
            if (update.HadRemoteInteraction && !sawRemote)
            {
                sawRemote = true;
                progress?.Report(Loc.T("Qr_Progress_ConfirmOnPhone"));
            }

            // A refresh token means the login is done: the SteamID is read from the token's JWT, a
            // token without one throws, and a missing account name falls back to that SteamID.
            if (!string.IsNullOrEmpty(update.RefreshToken))
            {
                var token = update.RefreshToken!;
                var accountName = update.AccountName ?? string.Empty;
                var tokenService = new JwtTokenService();
                var jwt = tokenService.Inspect(token);
                var steamId = jwt.SteamId
                    ?? throw new SteamQrAuthException(Loc.T("Qr_Error_TokenMissingSteamId"));
                if (string.IsNullOrWhiteSpace(accountName))
                {
                    accountName = steamId;
                }
                return new CredentialsAuthResult(token, accountName, steamId);
            }
        }

        // This is reached only when the deadline passes without a refresh token.
        throw new SteamQrAuthException(Loc.T("Qr_Error_Timeout"));
    }

    /// <summary>
    /// Reinterprets the fixed32 bits as an IEEE single, for example 0x40A00000 gives 5.0.
    /// </summary>
    private static float ReadFloat(SteamProtoReader reader, int wireType)
    {
        var bits = (int)reader.ReadFixed32(wireType);
        return BitConverter.Int32BitsToSingle(bits);
    }

    /// <summary>
    /// Builds the URL as BaseUrl + method + "/v1/", so a poll goes to
    /// .../IAuthenticationService/PollAuthSessionStatus/v1/; both callers in this class post.
    /// </summary>
    private static async Task<byte[]> CallAsync(
        string method,
        byte[] request,
        bool useGet,
        CancellationToken cancellationToken)
    {
        (int EResult, string? ErrorMessage, byte[] Body) response;
        try
        {
            response = await SteamApiHttp.CallProtobufAsync(BaseUrl + method + "/v1/", request, useGet, cancellationToken);
        }
        catch (HttpRequestException ex)
        {
            // Only HttpRequestException is wrapped; cancellation and other exceptions pass through
            // unchanged.
            throw new SteamQrAuthException(SteamApiHttp.FormatNetworkError(ex));
        }

        // The body is returned only when the eresult is OK.
        if (response.EResult != EResultOk)
        {
            // The message always includes the result code, plus the server's message when it is
            // not blank.
            throw new SteamQrAuthException(string.IsNullOrWhiteSpace(response.ErrorMessage)
                ? Loc.Tf("Qr_Error_Failed_Format", response.EResult)
                : Loc.Tf("Qr_Error_FailedMsg_Format", response.EResult, response.ErrorMessage));
        }

        return response.Body;
    }
}
