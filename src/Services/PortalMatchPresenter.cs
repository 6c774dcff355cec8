/*
 * Maps portal match data into card view models and supplies display helpers that the player and
 * tournament presenters also call. ToCard takes the effective score from ResolveScore, the winner
 * from ResolveWinnerSide, and adds localized status text and color, a formatted start time and
 * team logos. A logo comes from the match itself or, failing that, from a team-id map built by
 * TeamLogoMap. Media paths pass through ResolveMediaUrl, then CreateImage turns them into bitmaps
 * decoded at one of the fixed widths.
 */
using System.Globalization;
using OpenSteam.Models;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;

namespace OpenSteam.Services;

internal static class PortalMatchPresenter
{
    /// <summary>成员/战绩头像</summary>
    public const int DecodeThumb = 96;
    /// <summary>封面</summary>
    public const int DecodeCover = 640;
    /// <summary>轮播</summary>
    public const int DecodeBanner = 1280;

    public static MatchCardItem ToCard(
        PortalMatchSummary match,
        string apiBaseUrl,
        IReadOnlyDictionary<string, string>? teamLogos = null,
        bool compact = false,
        bool clockOnly = false,
        bool includeMyMatchTag = false,
        bool pastToneForFinished = false)
    {
        var (scoreA, scoreB) = ResolveScore(match);
        // The short name prefers the tag and the full name prefers the name, each falling back to
        // the other and then to the localized TBD text. The full name is blanked when it equals
        // the short one, so a team with only the name "Alpha" gets TeamAName "Alpha" and an empty
        // TeamAFullName.
        var abbrA = FirstNonEmpty(match.TeamATag, match.TeamAName) ?? Localization.Loc.T("Home_Team_Tbd");
        var abbrB = FirstNonEmpty(match.TeamBTag, match.TeamBName) ?? Localization.Loc.T("Home_Team_Tbd");
        var fullA = FirstNonEmpty(match.TeamAName, match.TeamATag) ?? Localization.Loc.T("Home_Team_Tbd");
        var fullB = FirstNonEmpty(match.TeamBName, match.TeamBTag) ?? Localization.Loc.T("Home_Team_Tbd");
        return new MatchCardItem
        {
            Id = match.Id,
            TournamentId = match.TournamentId,
            TeamAId = match.TeamAId,
            TeamBId = match.TeamBId,
            Status = match.Status ?? "upcoming",
            StatusText = StatusText(match.Status),
            // Among upcoming cards a finished one takes the muted tone, as a match with no status has.
            StatusColor = StatusColor(pastToneForFinished && match.Status == "finished" ? null : match.Status),
            Round = includeMyMatchTag ? $"{Localization.Loc.T("MyMatches_Title")} · {match.Round}" : match.Round ?? "",
            TimeText = clockOnly ? FormatClock(match.StartTime) : FormatTime(match.StartTime),
            TeamAName = abbrA,
            TeamAFullName = string.Equals(abbrA, fullA, StringComparison.Ordinal) ? "" : fullA,
            TeamBName = abbrB,
            TeamBFullName = string.Equals(abbrB, fullB, StringComparison.Ordinal) ? "" : fullB,
            Score = $"{scoreA} : {scoreB}",
            LogoA = CreateImage(ResolveLogo(apiBaseUrl, match.TeamALogo, match.TeamAId, teamLogos), DecodeThumb),
            LogoB = CreateImage(ResolveLogo(apiBaseUrl, match.TeamBLogo, match.TeamBId, teamLogos), DecodeThumb),
            IsCompact = compact,
            WinnerSide = ResolveWinnerSide(match)
        };
    }

    /// <summary>
    /// Teams without an id or a logo are skipped. Ids compare case-insensitively, and when an id
    /// repeats, the first team's logo wins. A null sequence yields an empty map.
    /// </summary>
    public static Dictionary<string, string> TeamLogoMap(IEnumerable<PortalTeamStanding> teams) =>
        (teams ?? Array.Empty<PortalTeamStanding>())
            .Where(team => !string.IsNullOrWhiteSpace(team.Id) && !string.IsNullOrWhiteSpace(team.Logo))
            .GroupBy(team => team.Id, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group.First().Logo,
                StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A live score is used only when at least one side is above zero, with a missing side read as
    /// 0. A live 0:0, or no live data at all, falls back to the stored ScoreA and ScoreB.
    /// </summary>
    public static (int ScoreA, int ScoreB) ResolveScore(PortalMatchSummary match)
    {
        if (match.LiveScore is { } live && (live.ScoreA is > 0 || live.ScoreB is > 0))
        {
            return (live.ScoreA ?? 0, live.ScoreB ?? 0);
        }

        return (match.ScoreA, match.ScoreB);
    }

    /// <summary>
    /// Only a status of "finished", in any letter case, has a winner. A winner id that matches
    /// neither team id falls through to the score comparison, so a finished 2:1 gives "A" and a tie
    /// gives null.
    /// </summary>
    public static string? ResolveWinnerSide(PortalMatchSummary match)
    {
        if (!string.Equals(match.Status, "finished", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        if (!string.IsNullOrWhiteSpace(match.WinnerTeamId))
        {
            if (string.Equals(match.WinnerTeamId, match.TeamAId, StringComparison.OrdinalIgnoreCase))
            {
                return "A";
            }

            if (string.Equals(match.WinnerTeamId, match.TeamBId, StringComparison.OrdinalIgnoreCase))
            {
                return "B";
            }
        }

        var (scoreA, scoreB) = ResolveScore(match);
        if (scoreA > scoreB)
        {
            return "A";
        }

        if (scoreB > scoreA)
        {
            return "B";
        }

        return null;
    }

    public static string StatusText(string? status) =>
        status switch
        {
            "live" => Localization.Loc.T("Home_Match_Live"),
            "finished" => Localization.Loc.T("Home_Match_Finished"),
            "preparing" => Localization.Loc.T("Home_Match_Preparing"),
            _ => Localization.Loc.T("Home_Match_Upcoming")
        };

    /// <summary>
    /// Codes match case-sensitively. An unknown or null status gets white at alpha 179 of 255, the
    /// muted tone that ToCard also uses for finished matches when asked.
    /// </summary>
    public static Color StatusColor(string? status) =>
        status switch
        {
            "live" => Color.FromArgb(255, 255, 77, 90),
            "finished" => Color.FromArgb(255, 62, 207, 142),
            "preparing" => Color.FromArgb(255, 245, 166, 35),
            _ => Color.FromArgb(179, 255, 255, 255)
        };

    /// <summary>
    /// The three formatters share ParseTime and differ only in pattern; a blank or unparsable value
    /// shows the localized TBD text. In the pattern, "/" stands for the current culture's date
    /// separator.
    /// </summary>
    public static string FormatTime(string? value)
    {
        var parsed = ParseTime(value);
        return parsed?.ToString("yyyy/MM/dd HH:mm") ?? Localization.Loc.T("Home_Time_Tbd");
    }

    public static string FormatClock(string? value)
    {
        var parsed = ParseTime(value);
        return parsed?.ToString("HH:mm") ?? Localization.Loc.T("Home_Time_Tbd");
    }

    public static string FormatMatchDetailTime(string? value)
    {
        var parsed = ParseTime(value);
        return parsed?.ToString("MM/dd HH:mm") ?? Localization.Loc.T("Home_Time_Tbd");
    }

    public static DateTime? ParseTime(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // A value without a "T" has its spaces replaced by "T", which turns input shaped like
        // "yyyy-MM-dd HH:mm" into ISO form before invariant parsing.
        return DateTime.TryParse(
            value.Contains('T', StringComparison.Ordinal) ? value : value.Replace(' ', 'T'),
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out var parsed)
            ? parsed
            : null;
    }

    /// <summary>
    /// Returns null for blank input. SVG avatar links are first switched to PNG. After that,
    /// http(s) and data: URLs pass through unchanged, and any other path is appended to the base
    /// with a single slash between them.
    /// </summary>
    public static string? ResolveMediaUrl(string apiBaseUrl, string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        url = PreferRasterAvatarUrl(url);

        if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ||
            url.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
        {
            return url;
        }

        return apiBaseUrl.TrimEnd('/') + (url.StartsWith('/') ? url : "/" + url);
    }

    /// <summary>SVG avatar URLs fail in Windows App SDK BitmapImage — use PNG.</summary>
    public static string PreferRasterAvatarUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return url;
        }

        // Only the first matching pattern is applied, checked in this order; for example,
        // ".../svg?seed=x" becomes ".../png?seed=x" and "a/b.svg" becomes "a/b.png".
        if (url.Contains("/svg?", StringComparison.OrdinalIgnoreCase))
        {
            return url.Replace("/svg?", "/png?", StringComparison.OrdinalIgnoreCase);
        }

        if (url.Contains("/svg&", StringComparison.OrdinalIgnoreCase))
        {
            return url.Replace("/svg&", "/png&", StringComparison.OrdinalIgnoreCase);
        }

        if (url.EndsWith("/svg", StringComparison.OrdinalIgnoreCase))
        {
            return url[..^4] + "/png";
        }

        if (url.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
        {
            return url[..^4] + ".png";
        }

        return url;
    }

    public static BitmapImage? CreateTeamLogo(
        string apiBaseUrl,
        string? logo,
        string? teamId,
        IReadOnlyDictionary<string, string>? teamLogos = null) =>
        CreateImage(ResolveLogo(apiBaseUrl, logo, teamId, teamLogos), DecodeThumb);

    /// <summary>
    /// Takes the first non-blank of tag and name, trims it and returns its first two characters
    /// uppercased, so "alpha" gives "AL". With neither present it returns "?".
    /// </summary>
    public static string TeamInitial(string? tag, string? name = null)
    {
        var text = (FirstNonEmpty(tag, name) ?? "?").Trim();
        if (text.Length == 0)
        {
            return "?";
        }

        return text.Length > 2 ? text[..2].ToUpperInvariant() : text.ToUpperInvariant();
    }

    /// <summary>
    /// Returns null for blank or non-absolute URLs, so relative paths must go through
    /// ResolveMediaUrl first. DecodePixelWidth makes the bitmap decode at that width instead of its
    /// full size.
    /// </summary>
    public static BitmapImage? CreateImage(string? url, int decodePixelWidth = DecodeThumb) =>
        string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri)
            ? null
            : new BitmapImage
            {
                UriSource = uri,
                DecodePixelWidth = decodePixelWidth
            };

    public static BitmapImage? CreateCoverImage(string? url) =>
        CreateImage(url, DecodeCover);

    public static BitmapImage? CreateBannerImage(string? url) =>
        CreateImage(url, DecodeBanner);

    public static string? FirstNonEmpty(params string?[] values) =>
        values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));

    /// <summary>
    /// An explicit logo wins. Otherwise the team id is looked up in the optional map, and the
    /// stored value also goes through ResolveMediaUrl.
    /// </summary>
    private static string? ResolveLogo(
        string apiBaseUrl,
        string? logo,
        string? teamId,
        IReadOnlyDictionary<string, string>? teamLogos)
    {
        var resolved = ResolveMediaUrl(apiBaseUrl, logo);
        if (!string.IsNullOrWhiteSpace(resolved))
        {
            return resolved;
        }

        if (!string.IsNullOrWhiteSpace(teamId) && teamLogos != null && teamLogos.TryGetValue(teamId, out var map))
        {
            return ResolveMediaUrl(apiBaseUrl, map);
        }

        return null;
    }
}
