/*
 * Defines the data shapes for a portal-driven client. Internal classes carry System.Text.Json
 * `JsonPropertyName` attributes and mirror portal payloads: match summaries with live scores,
 * per-map player stats, awards, player profiles with honors, and a profile update body. Public
 * init-only classes hold display-ready values for UI cards and rows: preformatted text,
 * `Windows.UI.Color` values, XAML visibilities and `BitmapImage` objects. Portal classes use
 * settable properties so the serializer can fill them, while view items are fixed once built. The
 * only logic is one derived property on the match summary.
 */
using Microsoft.UI.Text;
using OpenSteam.Models;
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Text.Json.Serialization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text.Json;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;

namespace OpenSteam.Models;

/// <summary>Live score block on the portal match payload.</summary>
internal sealed class PortalMatchLiveScore
{
    /// <summary>
    /// Every field is a nullable int, so a key missing from the payload stays null rather than
    /// reading as a real score of 0.
    /// </summary>
    [JsonPropertyName("scoreA")] public int? ScoreA { get; set; }
    [JsonPropertyName("scoreB")] public int? ScoreB { get; set; }
    [JsonPropertyName("mapScoreA")] public int? MapScoreA { get; set; }
    [JsonPropertyName("mapScoreB")] public int? MapScoreB { get; set; }
    [JsonPropertyName("mapName")] public string? MapName { get; set; }
    /// <summary>
    /// The map number is nullable like the scores, so a missing key leaves it null.
    /// </summary>
    [JsonPropertyName("mapNumber")] public int? MapNumber { get; set; }
}

/// <summary>Hero card on Home.</summary>
public sealed class HomeBannerItem
{
    /// <summary>
    /// The banner's text fields and `Image` are nullable, so a card can be built with any of them
    /// absent. The image is a XAML `BitmapImage`, so this item holds a UI object rather than a URL.
    /// </summary>
    public string? Title { get; init; }
    public string? Subtitle { get; init; }
    public string? Tag { get; init; }
    public string? Link { get; init; }
    public bool External { get; init; }
    public BitmapImage? Image { get; init; }
}

/// <summary>Tournament card on Home.</summary>
public sealed class HomeTournamentItem
{
    /// <summary>
    /// String fields default to an empty string so bindings never receive null. `Id` is the one
    /// nullable field.
    /// </summary>
    public string Title { get; init; } = "";
    public string StatusText { get; init; } = "";
    public string StatusKey { get; init; } = "";
    public string Meta { get; init; } = "";
    public string FormatText { get; init; } = "";
    public string RegEndText { get; init; } = "";
    public string StartText { get; init; } = "";
    public string PrizeText { get; init; } = "";
    public BitmapImage? Cover { get; init; }
    /// <summary>
    /// A null `Id` can mean the card carries no tournament reference.
    /// </summary>
    public string? Id { get; init; }
}

/// <summary>Match card row.</summary>
public sealed class MatchCardItem
{
    public string Round { get; init; } = "";
    public string? Id { get; init; }
    public string? TournamentId { get; init; }
    public string TimeText { get; init; } = "";
    public string TeamAName { get; init; } = "";
    /// <summary>
    /// The property is declared nullable but starts as an empty string, so it is null only when an
    /// initializer sets null explicitly.
    /// </summary>
    public string? TeamAFullName { get; init; } = "";
    public string? TeamAId { get; init; }
    public BitmapImage? LogoA { get; init; }
    public string TeamBName { get; init; } = "";
    public string? TeamBFullName { get; init; } = "";
    public string? TeamBId { get; init; }
    public BitmapImage? LogoB { get; init; }
    public string Score { get; init; } = "";
    public string Status { get; init; } = "";
    public string StatusText { get; init; } = "";
    /// <summary>
    /// The default status color is white with alpha 0xB3 (179 of 255, about 70% opacity). Rows that
    /// set no status color render in dimmed white.
    /// </summary>
    public Windows.UI.Color StatusColor { get; init; } = Windows.UI.Color.FromArgb(0xB3, 0xFF, 0xFF, 0xFF);
    /// <summary>
    /// The compact flag is a plain init-only bool and is false unless the builder sets it.
    /// </summary>
    public bool IsCompact { get; init; }
    /// <summary>
    /// The winner side is a free-form nullable string and stays null when it is not set.
    /// </summary>
    public string? WinnerSide { get; init; }
}

public sealed class MatchMapPoolItem
{
    public string Label { get; init; } = "";
}

public sealed class ScheduleDayGroup
{
    public string DayLabel { get; init; } = "";
    /// <summary>
    /// The property is init-only, but the list starts empty and non-null and can still be filled
    /// after construction.
    /// </summary>
    public List<MatchCardItem> Matches { get; init; } = new();
}

public sealed class LiveChannelItem
{
    public string Title { get; init; } = "";
    public string Platform { get; init; } = "";
    public string StatusText { get; init; } = "";
    /// <summary>
    /// Uses the same 70%-opacity white default as the match card status.
    /// </summary>
    public Windows.UI.Color StatusColor { get; init; } = Windows.UI.Color.FromArgb(0xB3, 0xFF, 0xFF, 0xFF);
    public string Url { get; init; } = "";
    public string Hint { get; init; } = "";
}

public sealed class MatchMapScoreItem
{
    public string MapName { get; init; } = "";
    public string ScoreText { get; init; } = "";
    public string StatusText { get; init; } = "";
    /// <summary>
    /// Map score rows default to an opaque reddish color (R 0xFF, G 0x4D, B 0x5A) rather than the
    /// dimmed white used elsewhere.
    /// </summary>
    public Windows.UI.Color StatusColor { get; init; } = Windows.UI.Color.FromArgb(0xFF, 0xFF, 0x4D, 0x5A);
    /// <summary>
    /// The demo URL is optional, and `IsDemoPack` is a separate flag that the builder sets on its
    /// own.
    /// </summary>
    public string? DemoUrl { get; init; }
    public bool IsDemoPack { get; init; }
}

/// <summary>Match summary from the portal.</summary>
internal sealed class PortalMatchSummary
{
    [JsonPropertyName("id")] public string? Id { get; set; }
    [JsonPropertyName("tournamentId")] public string? TournamentId { get; set; }
    [JsonPropertyName("round")] public string? Round { get; set; }
    [JsonPropertyName("teamAId")] public string? TeamAId { get; set; }
    [JsonPropertyName("teamBId")] public string? TeamBId { get; set; }
    [JsonPropertyName("teamAName")] public string? TeamAName { get; set; }
    [JsonPropertyName("teamATag")] public string? TeamATag { get; set; }
    [JsonPropertyName("teamALogo")] public string? TeamALogo { get; set; }
    [JsonPropertyName("teamBName")] public string? TeamBName { get; set; }
    [JsonPropertyName("teamBTag")] public string? TeamBTag { get; set; }
    [JsonPropertyName("teamBLogo")] public string? TeamBLogo { get; set; }
    /// <summary>
    /// Unlike the live score block, these scores are non-nullable, so a missing key deserializes as
    /// 0.
    /// </summary>
    [JsonPropertyName("scoreA")] public int ScoreA { get; set; }
    [JsonPropertyName("scoreB")] public int ScoreB { get; set; }
    [JsonPropertyName("status")] public string? Status { get; set; }
    [JsonPropertyName("startTime")] public string? StartTime { get; set; }
    [JsonPropertyName("winnerTeamId")] public string? WinnerTeamId { get; set; }
    /// <summary>
    /// The empty-list default covers only a missing key. With default options, an explicit JSON
    /// null replaces it with null.
    /// </summary>
    [JsonPropertyName("mapPool")] public List<string> MapPool { get; set; } = new();
    [JsonPropertyName("maps")] public List<PortalMatchMapSummary> Maps { get; set; } = new();
    [JsonPropertyName("stageId")] public string? StageId { get; set; }
    [JsonPropertyName("demoUrl")] public string? DemoUrl { get; set; }
    /// <summary>
    /// The two live channel fields are optional strings, null when the portal sends no value for
    /// either platform.
    /// </summary>
    [JsonPropertyName("liveDouyin")] public string? LiveDouyin { get; set; }
    [JsonPropertyName("liveBilibili")] public string? LiveBilibili { get; set; }
    /// <summary>
    /// The live score block is nullable, so the whole block is absent when the key is missing.
    /// </summary>
    [JsonPropertyName("liveScore")] public PortalMatchLiveScore? LiveScore { get; set; }
    [JsonPropertyName("cameraRequired")] public bool? CameraRequired { get; set; }
    /// <summary>
    /// This is true for both null and true, and false only when the portal explicitly sends false.
    /// A missing `cameraRequired` key therefore counts as required.
    /// </summary>
    public bool IsCameraRequired => CameraRequired != false;
}

// ----- Stats tab ------------------------------------------------------

/// <summary>One map-level stat line for a player.</summary>
internal sealed class PortalMatchMapStat
{
    [JsonPropertyName("mapIndex")] public int MapIndex { get; set; }
    /// <summary>
    /// The map code is the same kind of key used by `PortalMatchAwardsBundle.MapAwards` and by the
    /// Stats tab pill keys.
    /// </summary>
    [JsonPropertyName("mapCode")] public string? MapCode { get; set; }
    [JsonPropertyName("mapName")] public string? MapName { get; set; }
    [JsonPropertyName("playerId")] public string? PlayerId { get; set; }
    [JsonPropertyName("teamId")] public string? TeamId { get; set; }
    [JsonPropertyName("teamTag")] public string? TeamTag { get; set; }
    [JsonPropertyName("nickname")] public string? Nickname { get; set; }
    [JsonPropertyName("avatar")] public string? Avatar { get; set; }

    /// <summary>
    /// Rating, impact, KAST and ADR are doubles that default to 0 when absent, so a missing stat
    /// cannot be told apart from a true zero.
    /// </summary>
    [JsonPropertyName("rating")] public double Rating { get; set; }
    [JsonPropertyName("impact")] public double Impact { get; set; }
    [JsonPropertyName("kast")] public double Kast { get; set; }
    [JsonPropertyName("adr")] public double Adr { get; set; }

    /// <summary>
    /// `Kda` arrives as a ready-made double next to the raw integer kills and deaths. Nothing here
    /// derives one from the others.
    /// </summary>
    [JsonPropertyName("kda")] public double Kda { get; set; }
    [JsonPropertyName("kills")] public int Kills { get; set; }
    [JsonPropertyName("deaths")] public int Deaths { get; set; }
}

/// <summary>Awards response from the portal: match-level awards and awards per map code.</summary>
internal sealed class PortalMatchAwardsBundle
{
    [JsonPropertyName("matchAwards")] public List<PortalAward> MatchAwards { get; set; } = new();
    /// <summary>
    /// Ordinal comparison makes map-code lookups exact and case-sensitive. A dictionary the
    /// serializer creates on deserialization compares string keys ordinally by default as well.
    /// </summary>
    [JsonPropertyName("mapAwards")] public Dictionary<string, List<PortalAward>> MapAwards { get; set; } = new(StringComparer.Ordinal);
}

/// <summary>One Stats-tab row.</summary>
public sealed class MatchStatRowItem
{
    /// <summary>
    /// Every value is preformatted text, so the row only displays and does no number formatting.
    /// </summary>
    public string Nickname { get; init; } = "";
    public string TeamTag { get; init; } = "";
    public string RatingText { get; init; } = "";
    public string ImpactText { get; init; } = "";
    public string KdaText { get; init; } = "";
    public string KastText { get; init; } = "";
    public string AdrText { get; init; } = "";
    /// <summary>
    /// The avatar is an already created `BitmapImage` and may be null when no image is available.
    /// </summary>
    public BitmapImage? Avatar { get; init; }
    public bool IsMvp { get; init; }
}

/// <summary>One pill on the Stats tab bar.</summary>
public sealed class MatchStatsTabItem
{
    /// <summary>
    /// Because of this default, an item built without a `Key` stands for the summary pill.
    /// </summary>
    public string Key { get; init; } = "summary";   // "summary" or a map_code
    public string Label { get; init; } = "";
    /// <summary>
    /// The selection flag is init-only with no change notification, so moving the selection means
    /// building a new set of tab items.
    /// </summary>
    public bool IsSelected { get; init; }
}

/// <summary>News home card.</summary>
public sealed class NewsCardItem
{
    public string Title { get; init; } = "";
    public string CategoryText { get; init; } = "";
    public string DateText { get; init; } = "";
    public string Summary { get; init; } = "";
    public BitmapImage? Cover { get; init; }
    /// <summary>
    /// Pinned is a plain flag with no ordering logic here, and it is false unless set.
    /// </summary>
    public bool Pinned { get; init; }
    public string? Id { get; init; }
}

public sealed class ProfileRewardItem
{
    public string Title { get; init; } = "";
    public string Detail { get; init; } = "";
    public string StatusText { get; init; } = "";
}

public sealed class ProfileNoticeItem
{
    public string Title { get; init; } = "";
    public string Content { get; init; } = "";
    public string TimeText { get; init; } = "";
}

public sealed class RegisterMemberItem
{
    /// <summary>
    /// Each member is reduced to one preformatted display line.
    /// </summary>
    public string Line { get; init; } = "";
}

public sealed class ProfileRegistrationItem
{
    public string? TournamentId { get; init; }
    public string Title { get; init; } = "";
    public string StatusText { get; init; } = "";
    /// <summary>
    /// The reason text defaults to an empty string, so a row with no reason shows blank text rather
    /// than null.
    /// </summary>
    public string ReasonText { get; init; } = "";
}

/// <summary>Payload from the portal profile API.</summary>
internal sealed class PortalPlayerProfile
{
    [JsonPropertyName("id")] public string? Id { get; set; }
    [JsonPropertyName("nickname")] public string? Nickname { get; set; }
    [JsonPropertyName("avatar")] public string? Avatar { get; set; }
    [JsonPropertyName("teamId")] public string? TeamId { get; set; }
    [JsonPropertyName("teamName")] public string? TeamName { get; set; }
    [JsonPropertyName("teamTag")] public string? TeamTag { get; set; }
    [JsonPropertyName("role")] public string? Role { get; set; }
    [JsonPropertyName("position")] public string? Position { get; set; }
    /// <summary>
    /// The MVP count is an integer tally, separate from the per-map `IsMvp` flag used on stat rows.
    /// </summary>
    [JsonPropertyName("matchMvp")] public int MatchMvp { get; set; }

    [JsonPropertyName("totalRounds")] public int TotalRounds { get; set; }
    [JsonPropertyName("mapsPlayed")] public int MapsPlayed { get; set; }
    [JsonPropertyName("rating")] public double Rating { get; set; }
    [JsonPropertyName("adr")] public double Adr { get; set; }
    [JsonPropertyName("kast")] public double Kast { get; set; }
    /// <summary>
    /// Per-round and per-map figures arrive precomputed as doubles next to the raw totals below.
    /// None are recomputed from `TotalRounds` or `MapsPlayed` here.
    /// </summary>
    [JsonPropertyName("dpr")] public double Dpr { get; set; }
    [JsonPropertyName("kpr")] public double Kpr { get; set; }
    [JsonPropertyName("kda")] public double Kda { get; set; }
    [JsonPropertyName("kills")] public int Kills { get; set; }
    [JsonPropertyName("deaths")] public int Deaths { get; set; }
    /// <summary>
    /// The rate fields are doubles, and the type does not fix their scale.
    /// </summary>
    [JsonPropertyName("firstKillRate")] public double FirstKillRate { get; set; }
    [JsonPropertyName("firstDeathRate")] public double FirstDeathRate { get; set; }
    [JsonPropertyName("hsRate")] public double HsRate { get; set; }

    /// <summary>
    /// Multi-kill counts are separate integers for 2, 3 and 4 kills and aces, each 0 when absent.
    /// </summary>
    [JsonPropertyName("multi2k")] public int Multi2k { get; set; }
    [JsonPropertyName("multi3k")] public int Multi3k { get; set; }
    [JsonPropertyName("multi4k")] public int Multi4k { get; set; }
    [JsonPropertyName("multiAce")] public int MultiAce { get; set; }

    [JsonPropertyName("heDamage")] public int HeDamage { get; set; }
    [JsonPropertyName("molotovDamage")] public int MolotovDamage { get; set; }

    /// <summary>
    /// Clutch wins come per opponent count, and `ClutchWins` is a separate portal field. It is not
    /// computed as their sum here.
    /// </summary>
    [JsonPropertyName("clutch1v1Win")] public int Clutch1v1Win { get; set; }
    [JsonPropertyName("clutch1v2Win")] public int Clutch1v2Win { get; set; }
    [JsonPropertyName("clutch1v3Win")] public int Clutch1v3Win { get; set; }
    [JsonPropertyName("clutch1v4Win")] public int Clutch1v4Win { get; set; }
    [JsonPropertyName("clutch1v5Win")] public int Clutch1v5Win { get; set; }
    [JsonPropertyName("clutchWins")] public int ClutchWins { get; set; }

    /// <summary>
    /// Like the match map pool, the empty default holds only when the key is absent.
    /// </summary>
    [JsonPropertyName("honors")] public List<PortalPlayerHonor> Honors { get; set; } = new();
}


/// <summary>Achievement / honor row of a player.</summary>
internal sealed class PortalPlayerHonor
{
    [JsonPropertyName("source")] public string? Source { get; set; }
    [JsonPropertyName("title")] public string? Title { get; set; }
    [JsonPropertyName("season")] public string? Season { get; set; }
    [JsonPropertyName("subtitle")] public string? Subtitle { get; set; }
    [JsonPropertyName("reward")] public string? Reward { get; set; }
    [JsonPropertyName("remark")] public string? Remark { get; set; }
    [JsonPropertyName("tournamentId")] public string? TournamentId { get; set; }
    [JsonPropertyName("awardCode")] public string? AwardCode { get; set; }
}



/// <summary>Partial update of profile settings.</summary>
internal sealed class PortalUpdateProfileRequestBody
{
    /// <summary>
    /// Only the position can be sent. With default serializer options, a null value is still
    /// written as a JSON null rather than left out.
    /// </summary>
    [JsonPropertyName("position")] public string? Position { get; set; }
}


public sealed class PlayerHonorItem
{
    public string? TournamentId { get; init; }
    public string SourceText { get; init; } = "";
    public string TitleLine { get; init; } = "";
    public string DetailText { get; init; } = "";
    /// <summary>
    /// Both visibilities default to `Collapsed`, so the detail line and the tournament link stay
    /// hidden unless the builder sets them to `Visible`.
    /// </summary>
    public Microsoft.UI.Xaml.Visibility DetailVisibility { get; init; } = Microsoft.UI.Xaml.Visibility.Collapsed;
    public Microsoft.UI.Xaml.Visibility TournamentVisibility { get; init; } = Microsoft.UI.Xaml.Visibility.Collapsed;
    /// <summary>
    /// The link text pairs with `TournamentId` and `TournamentVisibility`, and defaults to empty.
    /// </summary>
    public string TournamentLinkText { get; init; } = "";
}

/// <summary>Team card on Teams and in a tournament's team list.</summary>
public sealed class TeamListItem
{
    /// <summary>
    /// The team id is nullable, so a card may have no team to link to.
    /// </summary>
    public string? TeamId { get; init; }
    public string Name { get; init; } = "";
    public string Tag { get; init; } = "";
    /// <summary>
    /// The record is preformatted text, and its layout is not defined here.
    /// </summary>
    public string Record { get; init; } = "";
    public BitmapImage? Logo { get; init; }
}

/// <summary>Standings row on Home.</summary>
public sealed class HomeStandingItem
{
    public string? TeamId { get; init; }
    /// <summary>
    /// Rank, record and points are strings, so every number is formatted before it reaches the
    /// standings row.
    /// </summary>
    public string Rank { get; init; } = "";
    public string Name { get; init; } = "";
    public string Record { get; init; } = "";
    public string Points { get; init; } = "";
    public BitmapImage? Logo { get; init; }
}
