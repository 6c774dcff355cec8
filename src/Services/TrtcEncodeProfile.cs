namespace OpenSteam.Services;

/// <summary>Identifies a TRTC video encode profile.</summary>
internal sealed record TrtcEncodeProfile(
    string Key,
    int Width,
    int Height,
    int Fps,
    int BitrateKbps,
    int MinBitrateKbps);
