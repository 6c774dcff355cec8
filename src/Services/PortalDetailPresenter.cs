/*
 * Maps portal role and status codes to display text. Matching is exact and case-sensitive. An
 * unknown role falls back to the player text, while unknown statuses are shown as received and
 * null becomes an empty string. The status texts reuse the home filter's localization keys.
 */
using OpenSteam.Localization;
using OpenSteam.Models;

namespace OpenSteam.Services;

internal static class PortalDetailPresenter
{
    public static string RoleText(string? role) => role switch
    {
        "captain" => Loc.T("Detail_Role_Captain"),
        "sub" => Loc.T("Detail_Role_Sub"),
        _ => Loc.T("Detail_Role_Player")
    };

    public static string TournamentStatusText(string? status) => status switch
    {
        "registration" => Loc.T("Home_Filter_Registration"),
        "ongoing" => Loc.T("Home_Filter_Ongoing"),
        "finished" => Loc.T("Home_Filter_Finished"),
        _ => status ?? ""
    };

    public static string StageStatusText(string? status) => status switch
    {
        "ongoing" => Loc.T("Home_Filter_Ongoing"),
        "finished" => Loc.T("Home_Filter_Finished"),
        "upcoming" => Loc.T("Home_Match_Upcoming"),
        _ => status ?? ""
    };
}
