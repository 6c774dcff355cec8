using System.Text.Json;
using System.Text.Json.Serialization;
using OpenSteam.Models;

namespace OpenSteam.Services;

[JsonSourceGenerationOptions(JsonSerializerDefaults.Web)]
[JsonSerializable(typeof(DirectorObConnectView))]
[JsonSerializable(typeof(DirectorDemoReplayView))]
[JsonSerializable(typeof(DirectorOverlayPackageView))]
internal sealed partial class DirectorApiJsonContext : JsonSerializerContext
{
}
