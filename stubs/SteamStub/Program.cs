// Steam web API stand-in for tests and dev runs: starts it on a loopback address. Guard codes and QR
// approval links are written to its console, and the authenticator codes every 30 seconds.
// dotnet run --project stubs/SteamStub -- --urls http://127.0.0.1:5090
using SteamStub;

string? Arg(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;
var app = SteamStubServer.Build(Arg("--urls") ?? "http://127.0.0.1:5090");
foreach (var a in app.State().Accounts)
    Console.WriteLine($"[steam-stub] account {a.Name} / {a.Password} (SteamID {a.SteamId}, guard {a.Guard})");
// The phone's authenticator for the accounts that use one: the current code every 30 seconds.
_ = Task.Run(async () =>
{
    for (; ; await Task.Delay(TimeSpan.FromSeconds(30)))
        foreach (var a in app.State().Accounts.Where(a => a.Guard == 3))
            Console.WriteLine($"[steam-stub] authenticator code for {a.Name}: {app.State().DeviceCode(a.Name)}");
});
app.Run();
