/*
 * Pairs a label with a preformatted value, both defaulting to empty.
 */
namespace OpenSteam.Models;

/// <summary>选手详情里一个统计格子。</summary>
public sealed class PlayerStatChipItem
{
    public string Label { get; init; } = "";

    public string Value { get; init; } = "";
}
