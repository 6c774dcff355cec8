/*
 * Holds one ranked player row as display-ready values: text fields default to empty strings, and
 * no property can change once object initialization ends.
 */
using Microsoft.UI.Xaml.Media.Imaging;

namespace OpenSteam.Models;

/// <summary>赛事页选手排行列表项。</summary>
public sealed class PlayerListItem
{
    /// <summary>Portal 选手 Id；拉取 stats 失败时为 null。</summary>
    public string? PlayerId { get; init; }

    /// <summary>
    /// Optional image that stays null when not supplied.
    /// </summary>
    public BitmapImage? Avatar { get; init; }

    public string Nickname { get; init; } = "";

    public string Meta { get; init; } = "";

    public string RatingText { get; init; } = "";

    public string MvpText { get; init; } = "";
}
