using System.Collections.Generic;

namespace OpenSteam.Services;

/// <summary>
/// 保存在设置里的 CS 装备预设：T 与 CT 两方各一张映射表。
/// </summary>
internal sealed class CsLoadoutPreset
{
    public Dictionary<uint, uint> T { get; set; } = new();

    public Dictionary<uint, uint> Ct { get; set; } = new();

    /// <summary>Both sides empty.</summary>
    public static CsLoadoutPreset Default() => new();
}
