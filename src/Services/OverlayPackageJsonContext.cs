using System.Text.Json;
using System.Text.Json.Serialization;

namespace OpenSteam.Services;

[JsonSourceGenerationOptions(JsonSerializerDefaults.Web)]
[JsonSerializable(typeof(OverlayPackageManifest))]
internal sealed partial class OverlayPackageJsonContext : JsonSerializerContext
{
}
