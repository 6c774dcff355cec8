namespace OpenSteam.Models;

/// <summary>
/// JWT status information.
/// </summary>
public sealed record JwtTokenInfo(
    string? SteamId,
    DateTimeOffset? ExpiresAt,
    bool IsValid,
    string Status,
    TimeSpan? Remaining);
