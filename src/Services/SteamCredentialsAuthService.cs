/*
 * Signs in with an account name and password through three web API calls and a poll. LoginAsync
 * fetches the account's RSA public key, encrypts the password with it, and begins an auth session.
 * When the session asks for an email or device Steam Guard code, it sends one. It then polls the
 * QR service's PollOnceAsync once a second, for up to 120 seconds, until a refresh token appears.
 * CallAsync turns each call's EResult into either the response body or a
 * SteamCredentialsAuthException with a localized message.
 */
using System.Net.Http;
using System.Security.Cryptography;
using OpenSteam.Localization;

namespace OpenSteam.Services;

/// <summary>A Steam sign-in's outcome: the refresh token with its account.</summary>
internal sealed record CredentialsAuthResult(string RefreshToken, string AccountName, string SteamId);

/// <summary>
/// Derives from InvalidOperationException, so callers catching that type also catch sign-in
/// failures.
/// </summary>
internal sealed class SteamCredentialsAuthException(string message) : InvalidOperationException(message);

/// <summary>
/// Account + password (+ Steam Guard code) sign-in over the IAuthenticationService web API:
/// the password goes RSA-encrypted with the account's key, a Steam Guard step is answered with a
/// code, and the session is polled until it yields a refresh token.
/// </summary>
internal sealed class SteamCredentialsAuthService
{
    private const string BaseUrl = "https://api.steampowered.com/IAuthenticationService/";
    private const int EResultOk = 1;
    private const int EResultInvalidPassword = 5;
    private const int EResultInvalidLoginAuthCode = 65;
    private const int EResultTwoFactorCodeMismatch = 88;
    private const uint GuardEmailCode = 2;
    private const uint GuardDeviceCode = 3;
    /// <summary>
    /// Limit for the polling loop below; a session with no token by then throws the timeout error.
    /// </summary>
    private const int PollTimeoutSeconds = 120;

    /// <summary>
    /// promptGuardCode is asked for a code when Steam wants one and none was given; a null answer
    /// cancels the sign-in.
    /// </summary>
    public async Task<CredentialsAuthResult> LoginAsync(
        string accountName,
        string password,
        string? guardCode,
        Func<uint, CancellationToken, Task<string?>>? promptGuardCode,
        IProgress<string>? progress,
        CancellationToken cancellationToken)
    {
        progress?.Report(Loc.T("Creds_Progress_Encrypting"));
        // The key request is a GET carrying the account name as field 1.
        var keyResponse = await CallAsync("GetPasswordRSAPublicKey",
            SteamProtoWriter.Build(w => w.WriteString(1, accountName)), useGet: true, cancellationToken);
        string? modulus = null, exponent = null;
        // The key's timestamp is sent back with the encrypted password when the session begins; it
        // stays 0 if the response lacks field 3.
        ulong timestamp = 0;
        var keyReader = new SteamProtoReader(keyResponse);
        while (keyReader.TryReadTag(out var field, out var wireType))
        {
            switch (field)
            {
                case 1: modulus = keyReader.ReadString(wireType); break;
                case 2: exponent = keyReader.ReadString(wireType); break;
                case 3: timestamp = keyReader.ReadVarint(wireType); break;
                default: keyReader.Skip(wireType); break;
            }
        }

        if (string.IsNullOrEmpty(modulus) || string.IsNullOrEmpty(exponent))
        {
            throw new SteamCredentialsAuthException(Loc.T("Creds_Error_NoKey"));
        }

        // Modulus and exponent arrive as hex strings and are turned into bytes for the key.
        using var rsa = RSA.Create(new RSAParameters { Modulus = Convert.FromHexString(modulus), Exponent = Convert.FromHexString(exponent) });
        // The password is UTF-8 encoded, encrypted with PKCS#1 v1.5 padding and sent as base64.
        var encrypted = Convert.ToBase64String(rsa.Encrypt(System.Text.Encoding.UTF8.GetBytes(password), RSAEncryptionPadding.Pkcs1));

        progress?.Report(Loc.T("Creds_Progress_SigningIn"));
        // A wrong password makes CallAsync throw here, before any session data is read.
        var begin = await CallAsync("BeginAuthSessionViaCredentials", SteamProtoWriter.Build(w =>
        {
            w.WriteString(1, "OpenSteam");
            w.WriteString(2, accountName);
            w.WriteString(3, encrypted);
            w.WriteUInt64(4, timestamp);
            w.WriteBool(5, true);
            w.WriteUInt32(6, 1);
            w.WriteUInt32(7, 1);
        }), useGet: false, cancellationToken);

        // clientId, requestId and steamId identify the session for the guard-code update and the
        // polling.
        ulong clientId = 0, steamId = 0;
        byte[] requestId = [];
        var confirmations = new List<uint>();
        var reader = new SteamProtoReader(begin);
        while (reader.TryReadTag(out var field, out var wireType))
        {
            switch (field)
            {
                case 1: clientId = reader.ReadVarint(wireType); break;
                case 2: requestId = reader.ReadLengthDelimited(wireType); break;
                case 4:
                    // Field 4 repeats; each occurrence is a nested message whose field 1 is one
                    // allowed confirmation type, so every offered type is collected.
                    var confirmation = new SteamProtoReader(reader.ReadLengthDelimited(wireType));
                    while (confirmation.TryReadTag(out var f, out var t))
                    {
                        if (f == 1) confirmations.Add((uint)confirmation.ReadVarint(t));
                        else confirmation.Skip(t);
                    }
                    break;
                case 5: steamId = reader.ReadVarint(wireType); break;
                default: reader.Skip(wireType); break;
            }
        }

        // A code type Steam asks for is answered with the given code, else with the prompt's.
        var codeType = confirmations.FirstOrDefault(c => c is GuardEmailCode or GuardDeviceCode);
        // codeType is 0 when neither an email nor a device code is among the confirmations.
        if (codeType != 0)
        {
            // The prompt runs only when no code was given and a prompt exists. Traced: a blank
            // guardCode with a prompt takes the prompt's answer, while a given guardCode is used
            // as is even if a prompt exists.
            var code = string.IsNullOrWhiteSpace(guardCode) && promptGuardCode is not null
                ? await promptGuardCode(codeType, cancellationToken)
                : guardCode;
            if (string.IsNullOrWhiteSpace(code))
            {
                // A blank code, from a null prompt answer or with no prompt at all, ends the
                // sign-in as a cancellation rather than a failure.
                throw new OperationCanceledException(Loc.T("Creds_Status_Cancelled"));
            }

            progress?.Report(Loc.T("Creds_Progress_GuardCode"));
            await CallAsync("UpdateAuthSessionWithSteamGuardCode", SteamProtoWriter.Build(w =>
            {
                w.WriteUInt64(1, clientId);
                w.WriteFixed64(2, steamId);
                // The code is trimmed before sending; a wrong code makes CallAsync throw the
                // guard-code error.
                w.WriteString(3, code.Trim());
                w.WriteUInt32(4, codeType);
            }), useGet: false, cancellationToken);
        }
        else if (confirmations.Count > 0 && !confirmations.Contains(1))
        {
            // With no code step and no type 1 among the confirmations, the user is told to confirm
            // on the phone, and the poll below waits for that.
            progress?.Report(Loc.T("Qr_Progress_ConfirmOnPhone"));
        }

        var deadline = DateTimeOffset.UtcNow.AddSeconds(PollTimeoutSeconds);
        while (DateTimeOffset.UtcNow < deadline)
        {
            var update = await AppState.QrAuthService.PollOnceAsync(clientId, requestId, cancellationToken);
            // The poll may return a new client id, which the next poll then uses.
            clientId = update.ClientId;
            if (update.RefreshToken is { } token)
            {
                // The SteamID comes from the token when it carries one, otherwise from the
                // session. The account name falls back to the one typed.
                return new CredentialsAuthResult(token, update.AccountName ?? accountName,
                    new JwtTokenService().Inspect(token).SteamId ?? steamId.ToString());
            }

            // The delay honours cancellation, so cancelling stops the loop between polls.
            await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
        }

        throw new SteamCredentialsAuthException(Loc.T("Qr_Error_Timeout"));
    }

    private static async Task<byte[]> CallAsync(string method, byte[] request, bool useGet, CancellationToken cancellationToken)
    {
        (int EResult, string? ErrorMessage, byte[] Body) response;
        try
        {
            response = await SteamApiHttp.CallProtobufAsync(BaseUrl + method + "/v1/", request, useGet, cancellationToken);
        }
        catch (HttpRequestException ex)
        {
            // Transport failures become the same exception type as API refusals, carrying a
            // network message.
            throw new SteamCredentialsAuthException(SteamApiHttp.FormatNetworkError(ex));
        }

        // The EResult decides the outcome: 1 returns the body, 5 throws a wrong-password error,
        // and 65 or 88 throw a wrong-code error. Any other value throws a generic error containing
        // the number.
        return response.EResult switch
        {
            EResultOk => response.Body,
            EResultInvalidPassword => throw new SteamCredentialsAuthException(Loc.T("Creds_Error_InvalidPassword")),
            EResultInvalidLoginAuthCode or EResultTwoFactorCodeMismatch => throw new SteamCredentialsAuthException(Loc.T("Creds_Error_GuardCodeWrong")),
            _ => throw new SteamCredentialsAuthException(Loc.Tf("Creds_Error_Failed_Format", response.EResult)),
        };
    }
}
