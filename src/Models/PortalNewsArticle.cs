/*
 * Holds one portal news article read from JSON; every text field is nullable, so missing keys stay
 * null.
 */
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

public class PortalNewsArticle
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("title")]
    public string? Title { get; set; }

    [JsonPropertyName("category")]
    public string? Category { get; set; }

    [JsonPropertyName("cover")]
    public string? Cover { get; set; }

    [JsonPropertyName("summary")]
    public string? Summary { get; set; }

    [JsonPropertyName("content")]
    public string? Content { get; set; }

    /// <summary>
    /// Kept as the raw string; no date parsing happens here.
    /// </summary>
    [JsonPropertyName("publishedAt")]
    public string? PublishedAt { get; set; }

    /// <summary>
    /// Non-nullable, so an article without "pinned" reads as false.
    /// </summary>
    [JsonPropertyName("pinned")]
    public bool Pinned { get; set; }
}
