using System;

namespace OpenSteam.Models;

/// <summary>
/// Result of a Steam login attempt
/// </summary>
public sealed record LoginResult(
    string AccountName,
    string SteamId,
    DateTimeOffset ExpiresAt)
{
    /// <summary>
    /// Time remaining before the PAT expires
    /// </summary>
    public TimeSpan Remaining => ExpiresAt - DateTimeOffset.Now;
}
