namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>Аудит выпущенного токена runner'а: Name, TokenTail, ExpiresAt.</summary>
public sealed record DeployCenterRunnerProvisioningTokenAudit(string Name, string TokenTail, DateTimeOffset ExpiresAt);

/// <summary>Результат выпуска: базовые URL движка/host'а, срок действия, токены и per-runner результаты.</summary>
public sealed record DeployCenterRunnerProvisioningRunResult(
    string EngineBaseUrl,
    string HostBaseUrl,
    DateTimeOffset AssetExpiresAt,
    IReadOnlyList<DeployCenterRunnerProvisioningTokenAudit> Tokens,
    IReadOnlyList<DeployCenterRunnerProvisioningTargetResult> Targets);

/// <summary>Операция выпуска: статус, время, результат и ошибка.</summary>
public sealed record DeployCenterRunnerProvisioningOperation(
    Guid Id,
    string Status,
    DateTimeOffset CreatedAt,
    DateTimeOffset? StartedAt,
    DateTimeOffset? FinishedAt,
    DeployCenterRunnerProvisioningRunResult? Result,
    string? Error);
