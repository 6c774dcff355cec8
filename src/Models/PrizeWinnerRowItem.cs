/*
 * Display row for a winning team: only TeamId may be null, and the other texts default to empty.
 */
namespace OpenSteam.Models;

/// <summary>已获奖战队列表一行。</summary>
public sealed class PrizeWinnerRowItem
{
    public string? TeamId { get; init; }

    public string Place { get; init; } = "";

    public string Reward { get; init; } = "";

    public string StatusText { get; init; } = "";
}
