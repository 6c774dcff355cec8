using OpenSteam.Localization;

namespace OpenSteam.Services;

internal static class FormatHelper
{
    /// <summary>Local time, to the minute; the default value shows as "-".</summary>
    public static string FormatDateTime(DateTimeOffset value) =>
        value == default ? "-" : value.ToLocalTime().ToString("yyyy-MM-dd HH:mm");

    /// <summary>Days and hours, hours and minutes, or minutes; anything past shows as 0 minutes.</summary>
    public static string FormatRemaining(TimeSpan remaining)
    {
        if (remaining <= TimeSpan.Zero) return Loc.Tf("Time_Minutes_Format", 0);
        if (remaining.TotalDays >= 1) return Loc.Tf("Time_DaysHours_Format", (int)remaining.TotalDays, remaining.Hours);
        if (remaining.TotalHours >= 1) return Loc.Tf("Time_HoursMinutes_Format", (int)remaining.TotalHours, remaining.Minutes);
        return Loc.Tf("Time_Minutes_Format", Math.Max(1, remaining.Minutes));
    }
}
