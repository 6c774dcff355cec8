/*
 * Holds one overlay package entry read from JSON, with each property bound to its camelCase field
 * name.
 */
using System.Text.Json.Serialization;

namespace OpenSteam.Services;

/// <summary>Director API overlay package row (camelCase from JSON).</summary>
internal sealed class DirectorOverlayPackageView
{
    /// <summary>
    /// Every property is nullable, so a field missing from the JSON is left as null.
    /// </summary>
    [JsonPropertyName("packageId")]
    public long? PackageId { get; set; }

    [JsonPropertyName("version")]
    public string? Version { get; set; }

    [JsonPropertyName("sha256")]
    public string? Sha256 { get; set; }

    [JsonPropertyName("downloadUrl")]
    public string? DownloadUrl { get; set; }

    [JsonPropertyName("fileName")]
    public string? FileName { get; set; }

    [JsonPropertyName("sizeBytes")]
    public long? SizeBytes { get; set; }

    [JsonPropertyName("isCurrent")]
    public string? IsCurrent { get; set; }
}
