/*
 * Flat, init-only view models for dashboard, player, team and tournament rows, with each stat
 * already formatted as a string. Text properties default to an empty string, so an unset value
 * shows as blank instead of null. Ids and images are nullable and stay null when absent. Two
 * members go beyond plain data: TeamMemberItem derives CanOpen from its id, and TeamHonorItem
 * carries a XAML Visibility value directly.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;

namespace OpenSteam.Models;

/// <summary>
/// One standings row. Record, map difference and points arrive as display strings, so any sorting
/// has to happen before the text is built.
/// </summary>
public sealed class DataStandingRowItem
{
    public string Rank { get; init; } = "";
    /// <summary>
    /// Null when the row has no team id to link to.
    /// </summary>
    public string? TeamId { get; init; }
    public string Name { get; init; } = "";
    public string Record { get; init; } = "";
    public string MapDiffText { get; init; } = "";
    public string Points { get; init; } = "";
    public BitmapImage? Logo { get; init; }
}

/// <summary>
/// One player statistics row. Every rate and count, from rating to MVP, is pre-formatted text, so
/// this class does no number formatting.
/// </summary>
public sealed class DataPlayerRowItem
{
    public string Rank { get; init; } = "";
    public string? PlayerId { get; init; }
    public string Nickname { get; init; } = "";
    public BitmapImage? Avatar { get; init; }
    public string TeamTag { get; init; } = "";
    public string PositionText { get; init; } = "";
    public string RatingText { get; init; } = "";
    public string ImpactText { get; init; } = "";
    public string KastText { get; init; } = "";
    public string AdrText { get; init; } = "";
    public string KprText { get; init; } = "";
    public string DprText { get; init; } = "";
    public string AprText { get; init; } = "";
    public string KdaText { get; init; } = "";
    public string KillsText { get; init; } = "";
    public string DeathsText { get; init; } = "";
    public string MvpText { get; init; } = "";
}

/// <summary>
/// One per-map leaderboard row. It names the team in full (TeamName), while the other player rows
/// use TeamTag.
/// </summary>
public sealed class DataMapStatRowItem
{
    public string Rank { get; init; } = "";
    public string? PlayerId { get; init; }
    public string Nickname { get; init; } = "";
    public BitmapImage? Avatar { get; init; }
    public string TeamName { get; init; } = "";
    public string MapName { get; init; } = "";
    public string KillsText { get; init; } = "";
    public string KdText { get; init; } = "";
    public string ClutchText { get; init; } = "";
    public string MapsPlayedText { get; init; } = "";
}

/// <summary>
/// A compact player card with only avatar, name, tag, rating and MVP text.
/// </summary>
public sealed class HomePlayerCardItem
{
    public string? PlayerId { get; init; }
    public BitmapImage? Avatar { get; init; }
    public string Nickname { get; init; } = "";
    public string TeamTag { get; init; } = "";
    public string RatingText { get; init; } = "";
    public string MvpText { get; init; } = "";
}

/// <summary>
/// A player card in which Meta is a single free-form caption line beside the rating, ADR and MVP
/// texts.
/// </summary>
public sealed class PlayerCardItem
{
    public string? PlayerId { get; init; }
    public BitmapImage? Avatar { get; init; }
    public string Nickname { get; init; } = "";
    public string Meta { get; init; } = "";
    public string RatingText { get; init; } = "";
    public string AdrText { get; init; } = "";
    public string MvpText { get; init; } = "";
}

public sealed class TeamMemberItem
{
    /// <summary>
    /// True only when PlayerId holds a non-blank value: null, "" and "   " all give false. It is
    /// computed on each read, so it always matches PlayerId.
    /// </summary>
    public bool CanOpen => !string.IsNullOrWhiteSpace(PlayerId);
    public string? PlayerId { get; init; }
    public BitmapImage? Avatar { get; init; }
    public string Nickname { get; init; } = "";
    public string RoleText { get; init; } = "";
    public string Subtitle { get; init; } = "";
}

/// <summary>
/// One honor line, with an optional reward.
/// </summary>
public sealed class TeamHonorItem
{
    public string TitleLine { get; init; } = "";
    public string RewardText { get; init; } = "";
    /// <summary>
    /// Collapsed by default, so RewardText stays hidden unless the creator also sets this to
    /// Visible.
    /// </summary>
    public Visibility RewardVisibility { get; init; } = Visibility.Collapsed;
}

/// <summary>
/// One tournament stage, with its title, status and meta caption, all as plain text.
/// </summary>
public sealed class TournamentStageItem
{
    public string Title { get; init; } = "";
    public string StatusText { get; init; } = "";
    public string Meta { get; init; } = "";
}
