/*
 * Turns a player's portal profile and honor list into display items: groups of label/value stat
 * chips and one row per honor. Labels come from Loc.T where the text is localized and are fixed
 * abbreviations otherwise. Values are converted to strings here, so views only bind them. The
 * class is static, keeps no state, and each builder can be called on its own.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using OpenSteam.Localization;
using OpenSteam.Models;

namespace OpenSteam.Services;

internal static class PlayerProfilePresenter
{
    /// <summary>
    /// Builds sixteen chips. Ratios use two decimals, ADR uses one, counts use plain ToString, and
    /// rates go through FormatPct. These numeric ToString calls follow the current culture, so the
    /// decimal separator can differ between machines.
    /// </summary>
    public static List<PlayerStatChipItem> BuildCareerChips(PortalPlayerProfile profile) => new()
    {
        new PlayerStatChipItem { Label = Loc.T("Detail_Player_Stat_MatchMvp"), Value = profile.MatchMvp.ToString() },
        new PlayerStatChipItem { Label = Loc.T("Detail_Player_Stat_Rounds"), Value = profile.TotalRounds.ToString() },
        new PlayerStatChipItem { Label = Loc.T("Detail_Player_Stat_Maps"), Value = profile.MapsPlayed.ToString() },
        new PlayerStatChipItem { Label = "Rating", Value = profile.Rating.ToString("0.00") },
        new PlayerStatChipItem { Label = "ADR", Value = profile.Adr.ToString("0.0") },
        new PlayerStatChipItem { Label = "KAST", Value = FormatPct(profile.Kast) },
        new PlayerStatChipItem { Label = "KPR", Value = profile.Kpr.ToString("0.00") },
        new PlayerStatChipItem { Label = "DPR", Value = profile.Dpr.ToString("0.00") },
        new PlayerStatChipItem { Label = "KDA", Value = profile.Kda.ToString("0.00") },
        new PlayerStatChipItem { Label = "K", Value = profile.Kills.ToString() },
        new PlayerStatChipItem { Label = "D", Value = profile.Deaths.ToString() },
        new PlayerStatChipItem { Label = Loc.T("Detail_Player_Stat_Fk"), Value = FormatPct(profile.FirstKillRate) },
        new PlayerStatChipItem { Label = Loc.T("Detail_Player_Stat_Fd"), Value = FormatPct(profile.FirstDeathRate) },
        new PlayerStatChipItem { Label = "HS%", Value = FormatPct(profile.HsRate) },
        new PlayerStatChipItem { Label = Loc.T("Detail_Player_Stat_He"), Value = profile.HeDamage.ToString() },
        new PlayerStatChipItem { Label = Loc.T("Detail_Player_Stat_Molly"), Value = profile.MolotovDamage.ToString() }
    };

    /// <summary>
    /// Multi-kill round counts, from two kills up to an ace.
    /// </summary>
    public static List<PlayerStatChipItem> BuildMultiChips(PortalPlayerProfile profile) => new()
    {
        new PlayerStatChipItem { Label = "2K", Value = profile.Multi2k.ToString() },
        new PlayerStatChipItem { Label = "3K", Value = profile.Multi3k.ToString() },
        new PlayerStatChipItem { Label = "4K", Value = profile.Multi4k.ToString() },
        new PlayerStatChipItem { Label = "Ace", Value = profile.MultiAce.ToString() }
    };

    /// <summary>
    /// The total clutch wins come first, followed by wins for each situation from 1v1 to 1v5.
    /// </summary>
    public static List<PlayerStatChipItem> BuildClutchChips(PortalPlayerProfile profile) => new()
    {
        new PlayerStatChipItem { Label = Loc.T("Detail_Player_ClutchWins"), Value = profile.ClutchWins.ToString() },
        new PlayerStatChipItem { Label = "1v1", Value = profile.Clutch1v1Win.ToString() },
        new PlayerStatChipItem { Label = "1v2", Value = profile.Clutch1v2Win.ToString() },
        new PlayerStatChipItem { Label = "1v3", Value = profile.Clutch1v3Win.ToString() },
        new PlayerStatChipItem { Label = "1v4", Value = profile.Clutch1v4Win.ToString() },
        new PlayerStatChipItem { Label = "1v5", Value = profile.Clutch1v5Win.ToString() }
    };

    /// <summary>
    /// Keeps the input order. An empty list gives an empty list.
    /// </summary>
    public static List<PlayerHonorItem> BuildHonorItems(IReadOnlyList<PortalPlayerHonor> honors) => honors.Select(BuildHonorItem).ToList();

    public static string FormatPct(double value)
    {
        // Values up to 1.0001 are treated as fractions and scaled by 100, and anything larger is
        // taken as already a percentage. For example, 0.456 gives 45.6, 1.0 gives 100, and 45.6
        // stays 45.6. The small margin above 1 keeps a value like 1.00005 on the fraction side.
        var pct = value <= 1.0001 ? value * 100 : value;
        // Always one decimal place plus a percent sign, for example "45.6%".
        return $"{pct:0.0}%";
    }

    private static PlayerHonorItem BuildHonorItem(PortalPlayerHonor h)
    {
        // The title line joins an optional season, the title (or the localized fallback when
        // blank) and an optional subtitle with " · ". For example, season "S1" with a blank title
        // and no subtitle gives "S1 · " plus the fallback text.
        var title = new List<string>();
        if (!string.IsNullOrWhiteSpace(h.Season))
            title.Add(h.Season);
        title.Add(string.IsNullOrWhiteSpace(h.Title) ? Loc.T("Detail_Player_HonorFallback") : h.Title);
        if (!string.IsNullOrWhiteSpace(h.Subtitle))
            title.Add(h.Subtitle);

        // Reward takes precedence over Remark. When both are blank, the detail text becomes "" and
        // its element is collapsed.
        var detail = !string.IsNullOrWhiteSpace(h.Reward) ? h.Reward : h.Remark;
        // The tournament link is shown only when a tournament id is present. The link text is set
        // even when the link is hidden.
        return new PlayerHonorItem
        {
            SourceText = HonorSourceText(h.Source),
            TitleLine = string.Join(" · ", title),
            DetailText = detail ?? "",
            DetailVisibility = string.IsNullOrWhiteSpace(detail) ? Visibility.Collapsed : Visibility.Visible,
            TournamentId = h.TournamentId,
            TournamentVisibility = string.IsNullOrWhiteSpace(h.TournamentId) ? Visibility.Collapsed : Visibility.Visible,
            TournamentLinkText = Loc.T("Detail_Player_TournamentLink")
        };
    }

    /// <summary>
    /// Matches the source case-insensitively. A null or unrecognised source uses the same fallback
    /// text as a missing title.
    /// </summary>
    private static string HonorSourceText(string? source) => source?.ToLowerInvariant() switch
    {
        "award" => Loc.T("Detail_Player_Honor_Award"),
        "prize" => Loc.T("Detail_Player_Honor_Prize"),
        _ => Loc.T("Detail_Player_HonorFallback")
    };
}
