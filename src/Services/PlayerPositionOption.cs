/*
 * Pairs a position code with a label; Display shows the label alone when the code is blank,
 * otherwise the label followed by the code in full-width parentheses.
 */
namespace OpenSteam.Services;

internal sealed record PlayerPositionOption(string Code, string Label)
{
    public string Display => string.IsNullOrWhiteSpace(Code) ? Label : $"{Label}（{Code}）";
}
