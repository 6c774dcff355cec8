/*
 * One row of three preformatted strings for place, amount and detail, each defaulting to empty.
 */
namespace OpenSteam.Models;

/// <summary>奖励说明表里的一行（名次 / 金额 / 补充说明）。</summary>
public sealed class PrizeTierRowItem
{
    public string Place { get; init; } = "";

    public string Amount { get; init; } = "";

    public string Detail { get; init; } = "";
}
