/*
 * Result of a readiness check for highlight recording, holding a summary, a Cs2Patch string and
 * the free byte count when it is known.
 */
namespace OpenSteam.Services;

internal sealed record HighlightsRecordingCheck(
    HighlightsRecordingReadiness Readiness,
    string Summary,
    string Cs2Patch,
    long? FreeBytes)
{
    /// <summary>
    /// Ready, WillPatch and WillPrepare allow recording; any other readiness does not.
    /// </summary>
    public bool CanRecord => Readiness is HighlightsRecordingReadiness.Ready or HighlightsRecordingReadiness.WillPatch or HighlightsRecordingReadiness.WillPrepare;
}
