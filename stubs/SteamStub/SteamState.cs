// Steam web API stand-in for tests and dev runs: accounts, sign-in sessions (password with a Steam Guard step,
// QR approved by a test or a person), refresh tokens issued as signed JWTs, their revocation and the CM
// log-on check. E-mailed guard codes are written to the console and kept for tests; authenticator codes are
// time-based (DeviceCode).
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Google.Protobuf;

namespace SteamStub;

/// <summary>Guard: 1 none, 2 a code by e-mail, 3 a code from the phone's authenticator.</summary>
public sealed record SteamAccount(string Name, string Password, ulong SteamId, uint Guard);

/// <summary>A refusal, answered with its EResult in the x-eresult header.</summary>
public sealed class SteamError(int eresult, string message) : Exception(message)
{
    public int EResult { get; } = eresult;
}

public sealed class SteamState
{
    public const int Ok = 1, InvalidPassword = 5, InvalidParam = 8, FileNotFound = 9, AccessDenied = 15,
        Revoked = 26, Expired = 27, InvalidLoginAuthCode = 65, TwoFactorCodeMismatch = 88;
    private const uint GuardNone = 1, GuardEmail = 2, GuardDevice = 3, DeviceConfirmation = 4;

    private sealed class Session
    {
        public required ulong ClientId { get; init; }
        public required byte[] RequestId { get; init; }
        public string Challenge { get; init; } = "";
        public SteamAccount? Account { get; set; }
        /// <summary>The e-mailed code.</summary>
        public string? Code { get; set; }
        public bool Scanned { get; set; }
        public bool Approved { get; set; }
    }

    private readonly object _gate = new();
    private readonly RSA _rsa = RSA.Create(2048);
    private readonly ulong _keyTimestamp = (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    private readonly byte[] _signingKey = RandomNumberGenerator.GetBytes(32);
    private readonly Dictionary<ulong, Session> _sessions = [];
    private readonly Dictionary<string, string> _lastCodes = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _revoked = [];
    private readonly byte[] _authenticatorSecret = RandomNumberGenerator.GetBytes(20);

    public List<SteamAccount> Accounts { get; } =
    [
        new("aster_cs", "aster-pass", 76561198000000001, GuardNone),
        new("blink_cs", "blink-pass", 76561198000000002, GuardEmail),
        new("haze_cs", "haze-pass", 76561198000000003, GuardDevice),
    ];

    /// <summary>The last Steam Guard code e-mailed to the account.</summary>
    public string? LastGuardCode(string account)
    {
        lock (_gate) return _lastCodes.GetValueOrDefault(account);
    }

    /// <summary>
    /// The account's authenticator code for the 30-second window (one back is still taken): five characters
    /// of a time-based HMAC, as the phone shows them before and during a sign-in.
    /// </summary>
    public string DeviceCode(string account, int windowsBack = 0)
    {
        var window = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30 - windowsBack;
        var hash = HMACSHA1.HashData(_authenticatorSecret, Encoding.UTF8.GetBytes($"{account.ToLowerInvariant()}:{window}"));
        var value = BitConverter.ToUInt32(hash, hash[^1] & 0x0F) & 0x7FFFFFFF;
        const string alphabet = "23456789BCDFGHJKMNPQRTVWXY";
        var code = new char[5];
        for (var i = 0; i < code.Length; i++, value /= (uint)alphabet.Length) code[i] = alphabet[(int)(value % alphabet.Length)];
        return new string(code);
    }

    // GetPasswordRSAPublicKey (one key for every account) → 1 modulus hex, 2 exponent hex, 3 timestamp.
    public byte[] PublicKey()
    {
        var key = _rsa.ExportParameters(false);
        return Proto.Write(o =>
        {
            o.Text(1, Convert.ToHexString(key.Modulus!));
            o.Text(2, Convert.ToHexString(key.Exponent!));
            o.Varint(3, _keyTimestamp);
        });
    }

    // BeginAuthSessionViaCredentials: 2 account name, 3 password RSA-encrypted (base64), 4 key timestamp →
    // 1 client id, 2 request id, 4 allowed confirmation {1 guard type}, 5 SteamID.
    public byte[] BeginCredentials(Dictionary<int, object> input)
    {
        var name = Proto.Text(input, 2);
        string password;
        try
        {
            password = Encoding.UTF8.GetString(_rsa.Decrypt(Convert.FromBase64String(Proto.Text(input, 3)), RSAEncryptionPadding.Pkcs1));
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException)
        {
            throw new SteamError(InvalidPassword, "InvalidPassword");
        }

        var account = Accounts.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
        if (account is null || account.Password != password || Proto.Number(input, 4) != _keyTimestamp)
            throw new SteamError(InvalidPassword, "InvalidPassword");

        var session = NewSession(account);
        if (account.Guard == GuardNone)
        {
            session.Approved = true;
        }
        else if (account.Guard == GuardEmail)
        {
            session.Code = Convert.ToHexString(RandomNumberGenerator.GetBytes(3))[..5];
            lock (_gate) _lastCodes[account.Name] = session.Code;
            Console.WriteLine($"[steam-stub] Steam Guard code for {account.Name}: {session.Code}");
        }

        return Proto.Write(o =>
        {
            o.Varint(1, session.ClientId);
            o.Blob(2, session.RequestId);
            o.Blob(4, Proto.Write(c => c.Varint(1, account.Guard)));
            o.Varint(5, account.SteamId);
        });
    }

    // UpdateAuthSessionWithSteamGuardCode: 1 client id, 2 SteamID (fixed64), 3 code, 4 code type.
    public byte[] GuardCode(Dictionary<int, object> input)
    {
        lock (_gate)
        {
            var session = _sessions.GetValueOrDefault(Proto.Number(input, 1));
            if (session?.Account is not { Guard: GuardEmail or GuardDevice } account)
                throw new SteamError(FileNotFound, "no such session");
            if (Proto.Number(input, 2) != account.SteamId || Proto.Number(input, 4) != account.Guard)
                throw new SteamError(InvalidParam, "InvalidParam");
            string[] codes = account.Guard == GuardEmail ? [session.Code!] : [DeviceCode(account.Name), DeviceCode(account.Name, 1)];
            if (!codes.Contains(Proto.Text(input, 3), StringComparer.OrdinalIgnoreCase))
                throw new SteamError(account.Guard == GuardEmail ? InvalidLoginAuthCode : TwoFactorCodeMismatch, "wrong code");
            session.Approved = true;
            return [];
        }
    }

    // BeginAuthSessionViaQR → 1 client id, 2 challenge URL, 3 request id, 4 poll interval (float), 5 allowed confirmation.
    public byte[] BeginQr(string origin)
    {
        var session = NewSession(null);
        Console.WriteLine($"[steam-stub] QR {session.Challenge}: approve with POST {origin}/stub/qr/approve?challenge={Uri.EscapeDataString(session.Challenge)}&account=<name>");
        return Proto.Write(o =>
        {
            o.Varint(1, session.ClientId);
            o.Text(2, session.Challenge);
            o.Blob(3, session.RequestId);
            o.WriteTag(4, WireFormat.WireType.Fixed32);
            o.WriteFloat(1f);
            o.Blob(5, Proto.Write(c => c.Varint(1, DeviceConfirmation)));
        });
    }

    /// <summary>The phone's side of a QR sign-in: the account scans the code and confirms. False for an unknown code or account.</summary>
    public bool ApproveQr(string challengeUrl, string accountName)
    {
        lock (_gate)
        {
            var session = _sessions.Values.FirstOrDefault(s => s.Challenge == challengeUrl && s.Account is null);
            var account = Accounts.FirstOrDefault(a => string.Equals(a.Name, accountName, StringComparison.OrdinalIgnoreCase));
            if (session is null || account is null) return false;
            session.Account = account;
            session.Scanned = session.Approved = true;
            return true;
        }
    }

    // PollAuthSessionStatus: 1 client id, 2 request id → 3 refresh token, 5 had remote interaction, 6 account
    // name; an approved session gives its token once and ends.
    public byte[] Poll(Dictionary<int, object> input)
    {
        lock (_gate)
        {
            var clientId = Proto.Number(input, 1);
            if (!_sessions.TryGetValue(clientId, out var session) || !session.RequestId.AsSpan().SequenceEqual(Proto.Blob(input, 2)))
                throw new SteamError(FileNotFound, "no such session");
            if (!session.Approved)
                return Proto.Write(o => o.Varint(5, session.Scanned ? 1UL : 0UL));

            _sessions.Remove(clientId);
            var account = session.Account!;
            return Proto.Write(o =>
            {
                o.Text(3, IssueToken(account));
                o.Varint(5, session.Scanned ? 1UL : 0UL);
                o.Text(6, account.Name);
            });
        }
    }

    /// <summary>Revokes a refresh token this stand-in issued; the CM refuses it from then on.</summary>
    public void Revoke(string refreshToken)
    {
        lock (_gate) _revoked.Add(Claims(refreshToken)?.GetProperty("jti").GetString() ?? "");
    }

    /// <summary>The CM's answer to a log-on with a refresh token for a SteamID.</summary>
    public int CheckLogOn(ulong steamId, string refreshToken)
    {
        if (Claims(refreshToken) is not { } claims) return InvalidPassword;
        if (claims.GetProperty("sub").GetString() != steamId.ToString()) return AccessDenied;
        lock (_gate)
        {
            if (_revoked.Contains(claims.GetProperty("jti").GetString()!)) return Revoked;
        }

        return claims.GetProperty("exp").GetInt64() < DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? Expired : Ok;
    }

    private Session NewSession(SteamAccount? account)
    {
        lock (_gate)
        {
            var clientId = BitConverter.ToUInt64(RandomNumberGenerator.GetBytes(8)) >> 1 | 1;
            var session = new Session
            {
                ClientId = clientId,
                RequestId = RandomNumberGenerator.GetBytes(16),
                Challenge = $"https://s.team/q/1/{clientId}",
                Account = account,
            };
            _sessions[clientId] = session;
            return session;
        }
    }

    // An HS256 JWT with the claims a Steam refresh token carries: sub (SteamID), exp, iat, jti.
    private string IssueToken(SteamAccount account)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var head = Base64Url.EncodeToString("""{"typ":"JWT","alg":"HS256"}"""u8);
        var body = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(new
        {
            iss = "steam", sub = account.SteamId.ToString(), aud = new[] { "client", "web", "renew" },
            exp = now + 200 * 86400, iat = now, jti = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)),
        }));
        return $"{head}.{body}.{Base64Url.EncodeToString(HMACSHA256.HashData(_signingKey, Encoding.ASCII.GetBytes($"{head}.{body}")))}";
    }

    // The claims of a token whose signature is this stand-in's; null for any other string.
    private JsonElement? Claims(string token)
    {
        var parts = token.Split('.');
        try
        {
            if (parts.Length != 3 || !CryptographicOperations.FixedTimeEquals(
                    HMACSHA256.HashData(_signingKey, Encoding.ASCII.GetBytes($"{parts[0]}.{parts[1]}")), Base64Url.DecodeFromChars(parts[2])))
                return null;
            return JsonDocument.Parse(Base64Url.DecodeFromChars(parts[1])).RootElement;
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
