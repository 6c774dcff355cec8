namespace OpenSteam.Models;

/// <summary>
/// Pure JWT validation result. It does not touch the filesystem, progress logs, or UI.
/// </summary>
public sealed record JwtValidationResult(string SteamId, DateTimeOffset ExpiresAt)
{
    /// <summary>
    /// Recomputed from the local clock on every read; negative after expiry.
    /// </summary>
    public TimeSpan Remaining => ExpiresAt - DateTimeOffset.Now;
}
