/*
 * Turns a tournament summary into a home-page card with localized status, date and prize text,
 * plus a cover image decoded at the cover width.
 */
using System.Globalization;
using OpenSteam.Models;
using Windows.UI;

namespace OpenSteam.Services;

internal static class PortalTournamentPresenter
{
    /// <summary>
    /// Blank and unparsable dates both end up as the localized TBD text inside their format
    /// strings. A blank format shows "-", and Meta is always empty.
    /// </summary>
    public static HomeTournamentItem ToCard(PortalTournamentSummary item, string apiBaseUrl)
    {
        // The prize shown is the cash pool plus the skin pool, formatted with the current
        // culture's group separators and no decimals.
        var prizeTotal = item.PrizePoolCash + item.PrizePoolSkin;
        return new HomeTournamentItem
        {
            Id = item.Id,
            Title = PortalMatchPresenter.FirstNonEmpty(item.Name, item.Season) ?? Localization.Loc.T("Home_Tournament_Unknown"),
            StatusText = StatusText(item.Status),
            StatusKey = item.Status ?? "",
            FormatText = string.IsNullOrWhiteSpace(item.Format)
                ? "-"
                : item.Format!,
            RegEndText = Localization.Loc.Tf(
                "Tournaments_RegEnd_Format",
                string.IsNullOrWhiteSpace(item.RegEnd) ? Localization.Loc.T("Home_Time_Tbd") : PortalMatchPresenter.FormatTime(item.RegEnd)),
            StartText = Localization.Loc.Tf(
                "Tournaments_Start_Format",
                string.IsNullOrWhiteSpace(item.StartDate) ? Localization.Loc.T("Home_Time_Tbd") : PortalMatchPresenter.FormatTime(item.StartDate)),
            PrizeText = Localization.Loc.Tf(
                "Tournaments_Prize_Format",
                prizeTotal.ToString("N0", CultureInfo.CurrentCulture)),
            Meta = "",
            Cover = PortalMatchPresenter.CreateCoverImage(PortalMatchPresenter.ResolveMediaUrl(apiBaseUrl, item.Cover))
        };
    }

    /// <summary>
    /// Unknown codes are shown raw and null as empty; "upcoming" reuses the match presenter's
    /// label.
    /// </summary>
    private static string StatusText(string? status) =>
        status switch
        {
            "registration" => Localization.Loc.T("Home_Filter_Registration"),
            "ongoing" => Localization.Loc.T("Home_Filter_Ongoing"),
            "finished" => Localization.Loc.T("Home_Filter_Finished"),
            "upcoming" => Localization.Loc.T("Home_Match_Upcoming"),
            _ => status ?? ""
        };
}
