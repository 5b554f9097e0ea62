namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// A runner registration token as listed: never its value, which only the create answer carries.
/// </summary>
/// <param name="Role">"execution" (registers a runner that runs jobs) or "provisioner".</param>
/// <param name="AllowedPipelineIds">Pipelines a runner registered with an execution token may run; null = any.</param>
/// <param name="AllowedContracts">Contracts a provisioner token may fulfil.</param>
/// <param name="AllowedEnvironmentIds">Environments a provisioner token may provision for.</param>
public sealed record DeployCenterRunnerToken(
    Guid Id,
    string Name,
    string Role,
    DateTimeOffset CreatedAt,
    DateTimeOffset? ExpiresAt,
    DateTimeOffset? LastUsedAt,
    DateTimeOffset? RevokedAt,
    IReadOnlyList<Guid>? AllowedPipelineIds,
    IReadOnlyList<string>? AllowedContracts,
    IReadOnlyList<Guid>? AllowedEnvironmentIds);

/// <summary>A newly created token with its plain value, shown once.</summary>
public sealed record DeployCenterRunnerTokenCreated(DeployCenterRunnerToken Token, string Value);
