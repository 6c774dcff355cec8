using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

/// <summary>
/// 语言包数据模型
/// </summary>
internal class LanguagePack
{
    /// <summary>
    /// 语言代码（如 zh-CN, en-US）
    /// </summary>
    public string Code { get; set; } = "";

    /// <summary>
    /// 语言显示名
    /// </summary>
    public string Name { get; set; } = "";

    /// <summary>
    /// 回退语言代码
    /// </summary>
    public string? Fallback { get; set; }

    /// <summary>
    /// key-value 字符串对
    /// </summary>
    public Dictionary<string, string> Strings { get; set; } = new();
}
