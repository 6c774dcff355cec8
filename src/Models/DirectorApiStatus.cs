namespace OpenSteam.Models;

/// <summary>Outcome of a director API call, from the HTTP status and the JSON envelope.</summary>
internal enum DirectorApiStatus
{
    Success,
    NotFound,
    Unauthorized,
    Error,
}
