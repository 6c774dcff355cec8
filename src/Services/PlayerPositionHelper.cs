using OpenSteam.Localization;

namespace OpenSteam.Services;

/// <summary>The player positions a profile can pick from, with their localized labels.</summary>
internal static class PlayerPositionHelper
{
    private static readonly string[] Codes = ["igl", "awp", "entry", "rifler", "support", "lurker"];

    /// <summary>The blank option first, so a position can be cleared.</summary>
    public static IEnumerable<PlayerPositionOption> Options =>
        Codes.Select(c => new PlayerPositionOption(c, Label(c))).Prepend(new PlayerPositionOption("", Loc.T("Register_Position_Unset")));

    /// <summary>An unknown code shows as itself.</summary>
    public static string Label(string? code)
    {
        var match = Codes.FirstOrDefault(c => string.Equals(c, code?.Trim(), StringComparison.OrdinalIgnoreCase));
        return match is null ? code ?? "" : Loc.T("Position_" + match);
    }
}
