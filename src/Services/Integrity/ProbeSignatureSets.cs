/*
 * Plain data holder for detection signature lists: nullable, init-only blacklists and whitelists
 * for processes, modules and windows, plus a flag recording whether the set came from the server.
 */
namespace OpenSteam.Services.Integrity;

/// <summary>服务器下发的（或本地内置）检测特征集。</summary>
internal sealed class ProbeSignatureSets
{
    public IReadOnlyList<string>? ProcessBlacklist { get; init; }
    public IReadOnlyList<string>? ProcessWhitelist { get; init; }
    public IReadOnlyList<string>? ModuleBlacklist { get; init; }
    public IReadOnlyList<string>? ModuleWhitelist { get; init; }
    public IReadOnlyList<string>? WindowBlacklist { get; init; }
    public IReadOnlyList<string>? WindowWhitelist { get; init; }
    public bool FromServer { get; init; }
}
