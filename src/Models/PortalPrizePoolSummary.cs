/*
 * Carries pool totals read from camelCase JSON as doubles, split into cash and skin, and each of
 * those into paid and pending amounts.
 */
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

/// <summary>门户 prizes → summary（camelCase）。</summary>
internal sealed class PortalPrizePoolSummary
{
    /// <summary>
    /// A key missing from the payload leaves its value at 0, so an absent figure and a real zero
    /// look the same.
    /// </summary>
    [JsonPropertyName("cashTotal")]
    public double CashTotal { get; set; }

    [JsonPropertyName("skinTotal")]
    public double SkinTotal { get; set; }

    [JsonPropertyName("paidCash")]
    public double PaidCash { get; set; }

    [JsonPropertyName("pendingCash")]
    public double PendingCash { get; set; }

    [JsonPropertyName("paidSkin")]
    public double PaidSkin { get; set; }

    [JsonPropertyName("pendingSkin")]
    public double PendingSkin { get; set; }
}
