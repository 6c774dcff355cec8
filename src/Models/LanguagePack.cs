/*
 * One language's code, name, optional fallback and a string table with case-sensitive ordinal
 * keys.
 */
namespace OpenSteam.Models;

internal sealed class LanguagePack
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Fallback { get; set; }
    public Dictionary<string, string> Strings { get; set; } = new(StringComparer.Ordinal);
}
