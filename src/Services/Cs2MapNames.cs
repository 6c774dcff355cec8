namespace OpenSteam.Services;

/// <summary>Display names of CS2 map codes (the engine names the portal sends, e.g. de_mirage).</summary>
internal static class Cs2MapNames
{
    /// <summary>The name after the mode prefix, capitalized: de_mirage → Mirage; a code without one is only capitalized.</summary>
    public static string Display(string? code)
    {
        var name = code?.Trim() ?? "";
        name = name[(name.IndexOf('_') + 1)..];
        return name.Length == 0 ? "" : char.ToUpperInvariant(name[0]) + name[1..];
    }
}
