/*
 * Records the locally installed overlay package in installed.manifest.json under these JSON names.
 * Every property is nullable, so a manifest with missing keys still loads and those values stay
 * null.
 */
using System.Text.Json.Serialization;

namespace OpenSteam.Services;

/// <summary>本机已安装叠层包的记录（installed.manifest.json）。</summary>
internal sealed class OverlayPackageManifest
{
    [JsonPropertyName("version")]
    public string? Version { get; set; }

    [JsonPropertyName("sha256")]
    public string? Sha256 { get; set; }

    [JsonPropertyName("zipFile")]
    public string? ZipFile { get; set; }

    /// <summary>体积字节。</summary>
    [JsonPropertyName("sizeBytes")]
    public long? SizeBytes { get; set; }

    [JsonPropertyName("downloadUrl")]
    public string? DownloadUrl { get; set; }

    [JsonPropertyName("packageId")]
    public long? PackageId { get; set; }

    [JsonPropertyName("builtAt")]
    public string? BuiltAt { get; set; }

    [JsonPropertyName("hasPortableNode")]
    public bool? HasPortableNode { get; set; }
}
