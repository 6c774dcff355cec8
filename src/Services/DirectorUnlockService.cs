/*
 * Reports from saved settings whether director features are unlocked, raises an event when that
 * state changes, and masks tokens for display.
 */
using System;

namespace OpenSteam.Services;

/// <summary>
/// Director unlock state, read from settings (unlock flag plus token).
/// </summary>
internal static class DirectorUnlockService
{
    public static event Action? UnlockChanged;

    public static bool IsUnlocked()
    {
        // Settings are loaded again on every call, and the result needs both the flag set and a
        // token that is not blank.
        var s = AppState.SettingsService.Load();
        return s.DirectorUnlocked && !string.IsNullOrWhiteSpace(s.DirectorToken);
    }

    public static void NotifyUnlockChanged() => UnlockChanged?.Invoke();

    public static string MaskToken(string? token)
    {
        if (string.IsNullOrWhiteSpace(token))
            return "";
        var t = token.Trim();
        // Example: abcdefghij becomes abcd…ghij, and any token of eight characters or fewer shows
        // only ****.
        return t.Length <= 8 ? "****" : t[..4] + "…" + t[^4..];
    }
}
