// Portal stand-in for tests and dev runs: starts the in-memory portal on a loopback address.
// dotnet run --project stubs/PortalStub -- --urls http://127.0.0.1:5080
using PortalStub;

var i = Array.IndexOf(args, "--urls");
var url = i >= 0 && i + 1 < args.Length ? args[i + 1] : "http://127.0.0.1:5080";
var app = PortalStubServer.Build(url);
app.Run();
