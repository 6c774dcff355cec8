using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using OpenSteam.Models;
using OpenSteam.Services;

namespace OpenSteam.Localization;

/// <summary>
/// 界面文本：按 AppSettings.Language 从随程序发布的 Lang\*.json 语言包取字符串。
/// SettingsService 读/存设置时把语言交给 SetLanguage，语言变了才发 LanguageChanged。
/// </summary>
internal static class Loc
{
    private const string DefaultCode = "zh-CN";
    private static Dictionary<string, LanguagePack> _packs = new(StringComparer.OrdinalIgnoreCase);
    private static string _code = DefaultCode;

    static Loc() => LoadPacks(Path.Combine(AppContext.BaseDirectory, "Lang"));

    public static event Action? LanguageChanged;

    /// <summary>XAML 绑定入口：{x:Bind Strings.Get('Key')}。</summary>
    public static LocalizedStrings Strings { get; } = new();

    /// <summary>找到的语言包（设置页的语言列表用）。</summary>
    public static IEnumerable<LanguagePack> Packs => _packs.Values;

    /// <summary>
    /// Reads every *.json pack in the folder, keyed by its Code; a pack that fails to parse is
    /// logged and skipped so the others still load.
    /// </summary>
    internal static void LoadPacks(string folder)
    {
        var packs = new Dictionary<string, LanguagePack>(StringComparer.OrdinalIgnoreCase);
        if (Directory.Exists(folder))
        {
            foreach (var file in Directory.GetFiles(folder, "*.json"))
            {
                try
                {
                    var pack = JsonSerializer.Deserialize(File.ReadAllText(file), LanguagePackJsonContext.Default.LanguagePack);
                    if (pack != null) packs[pack.Code] = pack;
                }
                catch (Exception ex)
                {
                    AppLog.Error("读取语言包失败：" + file, ex);
                }
            }
        }

        _packs = packs;
    }

    /// <summary>
    /// A blank code means the default language. Nothing is raised when the code is unchanged.
    /// </summary>
    public static void SetLanguage(string? code)
    {
        code = string.IsNullOrWhiteSpace(code) ? DefaultCode : code.Trim();
        if (string.Equals(code, _code, StringComparison.OrdinalIgnoreCase)) return;
        _code = code;
        LanguageChanged?.Invoke();
        Strings.NotifyLanguageChanged();
    }

    /// <summary>
    /// Looks in the chosen pack (the default one when no pack has that code), then in its
    /// Fallback pack; a key found in neither is shown as the key itself.
    /// </summary>
    public static string T(string key)
    {
        var pack = _packs.GetValueOrDefault(_code) ?? _packs.GetValueOrDefault(DefaultCode);
        if (pack == null) return key;
        if (pack.Strings.TryGetValue(key, out var text)) return text;
        return pack.Fallback != null && _packs.TryGetValue(pack.Fallback, out var fallback)
            && fallback.Strings.TryGetValue(key, out text) ? text : key;
    }

    /// <summary>The pack text carries {0}, {1}… for the arguments.</summary>
    public static string Tf(string key, params object?[] args) => string.Format(T(key), args);
}
