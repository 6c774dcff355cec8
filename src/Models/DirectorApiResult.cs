/*
 * Carries a director API call's status, an optional payload and an optional message.
 */
namespace OpenSteam.Models;

internal sealed class DirectorApiResult<T>
{
    public DirectorApiStatus Status { get; init; }

    public T? Data { get; init; }

    public string? Message { get; init; }
}
