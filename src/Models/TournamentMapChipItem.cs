/*
 * Wraps one map name string that is empty by default and set only during initialization.
 */
namespace OpenSteam.Models;

/// <summary>Portal 赛事图池里单张地图（VDF 内部名）。</summary>
public sealed class TournamentMapChipItem
{
    public string Name { get; init; } = "";
}
