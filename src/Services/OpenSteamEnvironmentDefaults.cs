using System;

namespace OpenSteam.Services;

/// <summary>
/// 从环境变量补齐设置里留空的项：门户 API 地址取 OPENSTEAM_API_BASE_URL。
/// </summary>
internal static class OpenSteamEnvironmentDefaults
{
    public const string ApiBaseUrlVariable = "OPENSTEAM_API_BASE_URL";

    /// <summary>
    /// An address already in the settings wins; a blank variable changes nothing.
    /// </summary>
    public static void Apply(AppSettings settings)
    {
        if (!string.IsNullOrWhiteSpace(settings.JalvavoApiBaseUrl))
        {
            return;
        }

        var fromEnvironment = Environment.GetEnvironmentVariable(ApiBaseUrlVariable);
        if (!string.IsNullOrWhiteSpace(fromEnvironment))
        {
            settings.JalvavoApiBaseUrl = fromEnvironment.Trim();
        }
    }
}
