/*
 * Plain model for a named, ordered group with a generated identifier.
 */
using System;

namespace OpenSteam.Models;

public sealed class AccountGroup
{
    public string Id { get; set; } = Guid.NewGuid().ToString("n");
    public string Name { get; set; } = "";
    public int Order { get; set; }
}
