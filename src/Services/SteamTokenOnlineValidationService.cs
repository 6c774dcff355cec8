/*
 * Checks a Steam refresh token in two stages: first offline through JwtTokenService, and only if
 * that passes, online by logging on to a Steam CM connection with the token and the SteamID read
 * from it. The result holds a pass flag and a status message.
 */
using System.Net.Http;
using OpenSteam.Localization;
using OpenSteam.Models;

namespace OpenSteam.Services;

internal sealed class SteamTokenOnlineValidationService
{
    /// <summary>
    /// A single HttpClient with a 30 s timeout is shared by every instance and handed to each
    /// SteamCmClient.
    /// </summary>
    private static readonly HttpClient HttpClient = new()
    {
        Timeout = TimeSpan.FromSeconds(30)
    };

    private readonly JwtTokenService _jwtTokenService = new();

    public async Task<SteamTokenOnlineValidationResult> ValidateAsync(
        string refreshToken,
        CancellationToken cancellationToken = default)
    {
        var inspection = _jwtTokenService.Inspect(refreshToken);
        if (!inspection.IsValid)
        {
            // A token that fails offline inspection is rejected with the inspection's status, and
            // no network call is made.
            return new SteamTokenOnlineValidationResult(false, inspection.Status);
        }

        if (string.IsNullOrWhiteSpace(inspection.SteamId))
        {
            return new SteamTokenOnlineValidationResult(false, Loc.T("Jwt_Status_MissingSteamId"));
        }

        // The client is disposed asynchronously on every exit path, including exceptions.
        await using var client = new SteamCmClient(HttpClient);
        try
        {
            await client.ConnectAndLogOnAsync(refreshToken, inspection.SteamId, cancellationToken);
            return new SteamTokenOnlineValidationResult(true, Loc.T("Token_Result_Accepted"));
        }
        catch (SteamCmException ex) when (ex.IsTokenFailure)
        {
            // Only token failures become a rejected result; other CM errors propagate to the
            // caller.
            return new SteamTokenOnlineValidationResult(false, ex.Message);
        }
    }
}
