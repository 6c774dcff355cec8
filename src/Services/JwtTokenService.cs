using System.Text;
using System.Text.Json;
using OpenSteam.Localization;
using OpenSteam.Models;

namespace OpenSteam.Services;

/// <summary>
/// Reads a Steam refresh token offline: the JWT's payload gives the SteamID (sub) and the expiry
/// (exp). The signature is not checked here; the online check is SteamTokenOnlineValidationService's.
/// </summary>
internal sealed class JwtTokenService
{
    public JwtTokenInfo Inspect(string? token)
    {
        var parts = token?.Trim().Split('.');
        if (parts is not { Length: 3 } || !TryReadPayload(parts[1], out var payload))
        {
            return new JwtTokenInfo(null, null, false, Loc.T("Jwt_Status_Malformed"), null);
        }

        using (payload)
        {
            var root = payload.RootElement;
            var steamId = root.TryGetProperty("sub", out var sub) && sub.ValueKind == JsonValueKind.String ? sub.GetString() : null;
            DateTimeOffset? expiresAt = root.TryGetProperty("exp", out var exp) && exp.TryGetInt64(out var seconds)
                ? DateTimeOffset.FromUnixTimeSeconds(seconds)
                : null;
            var remaining = expiresAt - DateTimeOffset.UtcNow;

            if (string.IsNullOrWhiteSpace(steamId))
            {
                return new JwtTokenInfo(null, expiresAt, false, Loc.T("Jwt_Status_MissingSteamId"), remaining);
            }

            if (expiresAt is null || remaining <= TimeSpan.Zero)
            {
                return new JwtTokenInfo(steamId, expiresAt, false, Loc.T("Jwt_Status_Expired"), remaining);
            }

            return new JwtTokenInfo(steamId, expiresAt, true, Loc.Tf("Jwt_Status_Valid_Format", FormatHelper.FormatRemaining(remaining.Value)), remaining);
        }
    }

    private static bool TryReadPayload(string part, out JsonDocument payload)
    {
        payload = null!;
        try
        {
            var base64 = part.Replace('-', '+').Replace('_', '/');
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            payload = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(base64)));
            return payload.RootElement.ValueKind == JsonValueKind.Object;
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            return false;
        }
    }
}
