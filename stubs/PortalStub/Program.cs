// Portal stand-in for tests and dev runs: starts the in-memory portal on a loopback address.
// dotnet run --project stubs/PortalStub -- --urls http://127.0.0.1:5080 [--director-token <token>]
// The director token is whatever is given here (the app's settings page unlocks with the same one); none opens nothing.
using PortalStub;

string? Arg(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;
var app = PortalStubServer.Build(Arg("--urls") ?? "http://127.0.0.1:5080", directorToken: Arg("--director-token"));
app.Run();
