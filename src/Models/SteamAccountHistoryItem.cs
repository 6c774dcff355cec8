using System.Text.Json.Serialization;
using Microsoft.UI.Xaml.Media.Imaging;

namespace OpenSteam.Models;

/// <summary>A Steam account signed in before, kept in the app's data folder with its refresh token.</summary>
public sealed class SteamAccountHistoryItem
{
    public string AccountName { get; set; } = "";
    public string SteamId { get; set; } = "";
    public string? PersonaName { get; set; }
    public string? AvatarUrl { get; set; }
    /// <summary>The Steam refresh token (a JWT) the account signs in with again.</summary>
    [JsonPropertyName("EyaToken")]
    public string RefreshToken { get; set; } = "";
    public DateTimeOffset LastLoginAt { get; set; }

    [JsonIgnore]
    public string AccountTitle => string.IsNullOrWhiteSpace(PersonaName) ? AccountName : $"{PersonaName} ({AccountName})";

    [JsonIgnore]
    public string PersonaDisplayName => string.IsNullOrWhiteSpace(PersonaName) ? AccountName : PersonaName!;

    [JsonIgnore]
    public string SteamIdDisplay => SteamId;

    /// <summary>Made from AvatarUrl when first read; only http(s) addresses give an image.</summary>
    [JsonIgnore]
    public BitmapImage? AvatarImage =>
        _avatar ??= Uri.TryCreate(AvatarUrl, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http", StringComparison.Ordinal)
            ? new BitmapImage { DecodePixelWidth = 80, UriSource = uri }
            : null;

    private BitmapImage? _avatar;
}
