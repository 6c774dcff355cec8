namespace OpenSteam.Services;

/// <summary>摄像机设备信息（设备 Id 与显示名称）。</summary>
internal sealed record CameraDeviceInfo(string Id, string Name);
