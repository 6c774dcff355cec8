/*
 * Team chip with an optional id and logo, where Name defaults to empty and every property is
 * init-only.
 */
using Microsoft.UI.Xaml.Media.Imaging;

namespace OpenSteam.Models;

/// <summary>赛程页出场战队选择器上的横向 Chip 项目。</summary>
public sealed class ScheduleTeamChipItem
{
    public string? TeamId { get; init; }

    public string Name { get; init; } = "";

    public BitmapImage? Logo { get; init; }
}
