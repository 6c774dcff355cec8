namespace OpenSteam.Models;

/// <summary>
/// CS2 competitive ranking entry.
/// </summary>
public sealed record CsRankingInfo(
    uint RankTypeId,
    uint RankId,
    uint Wins,
    uint? MapId);
