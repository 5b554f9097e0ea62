using System;

namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// Displayable metadata for an environment secret. Secret values are never included.
/// </summary>
/// <param name="Name">Secret name.</param>
/// <param name="CreatedAt">Creation timestamp.</param>
/// <param name="UpdatedAt">Last update timestamp.</param>
public sealed record DeployCenterEnvironmentSecret(string Name, DateTimeOffset CreatedAt, DateTimeOffset UpdatedAt);
