using System;
using Microsoft.UI.Xaml.Controls;

namespace OpenSteam.Services;

/// <summary>
/// 全局状态提示条的规则：消息整理与自动消失时长。
/// </summary>
internal static class StatusToastService
{
    /// <summary>
    /// Errors stay until closed by hand (null); warnings stay longer than other messages.
    /// </summary>
    public static TimeSpan? AutoDismissDelay(InfoBarSeverity severity) => severity switch
    {
        InfoBarSeverity.Error => null,
        InfoBarSeverity.Warning => TimeSpan.FromSeconds(6),
        _ => TimeSpan.FromSeconds(3)
    };

    /// <summary>
    /// Null or blank messages become empty, which the caller does not show.
    /// </summary>
    public static string NormalizeMessage(string? message) => message?.Trim() ?? string.Empty;
}
