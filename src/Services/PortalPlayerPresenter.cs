/*
 * Builds a player card view model from a season stat row, formatting numbers with invariant
 * culture and resolving the avatar through the shared match presenter helpers.
 */
using System.Globalization;
using OpenSteam.Models;

namespace OpenSteam.Services;

internal static class PortalPlayerPresenter
{
    /// <summary>
    /// Rating shows two decimals and ADR one, so a rating of 1.234 becomes "1.23". A null nickname
    /// uses the localized unknown-user text.
    /// </summary>
    public static PlayerCardItem ToCard(PortalSeasonPlayerStat player, string apiBaseUrl) =>
        new()
        {
            PlayerId = player.Id,
            Nickname = player.Nickname ?? Localization.Loc.T("PortalAuth_Status_UnknownUser"),
            Meta = BuildMeta(player),
            RatingText = player.Rating.ToString("0.00", CultureInfo.InvariantCulture),
            AdrText = player.Adr.ToString("0.0", CultureInfo.InvariantCulture),
            MvpText = player.Mvp.ToString(CultureInfo.InvariantCulture),
            Avatar = PortalMatchPresenter.CreateImage(
                PortalMatchPresenter.ResolveMediaUrl(apiBaseUrl, player.Avatar),
                PortalMatchPresenter.DecodeThumb)
        };

    /// <summary>
    /// Joins the team (tag before name) and the position label with " · ", shows whichever one
    /// exists on its own, and falls back to the localized free-agent text when both are blank.
    /// </summary>
    private static string BuildMeta(PortalSeasonPlayerStat player)
    {
        var team = PortalMatchPresenter.FirstNonEmpty(player.TeamTag, player.TeamName);
        var pos = string.IsNullOrWhiteSpace(player.Position) ? "" : PlayerPositionHelper.Label(player.Position);
        if (!string.IsNullOrWhiteSpace(team) && !string.IsNullOrWhiteSpace(pos))
        {
            return team + " · " + pos;
        }

        if (!string.IsNullOrWhiteSpace(team))
        {
            return team;
        }

        if (!string.IsNullOrWhiteSpace(pos))
        {
            return pos;
        }

        return Localization.Loc.T("Detail_Player_FreeAgent");
    }
}
