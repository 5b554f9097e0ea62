namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// A registered runner as the engine reports it: identity, kind, lifecycle flags, last heartbeat,
/// capacity, running jobs, the latest performance snapshot and its pipeline access list.
/// </summary>
/// <param name="Kind">"embedded" (the engine's own runner), "dedicated" or "provisioner".</param>
/// <param name="IsOnline">Whether the engine currently receives the runner's heartbeat.</param>
/// <param name="CpuPercent">Host CPU use at the last heartbeat; null when not reported.</param>
/// <param name="MemoryUsedPercent">Host memory use at the last heartbeat; null when not reported.</param>
/// <param name="AllowedPipelines">Pipelines the runner may run: null = not enforced, empty = cleared (open).</param>
/// <param name="PipelineScopeRequired">Whether the runner takes jobs only once it has a pipeline scope.</param>
public sealed record DeployCenterRunner(
    Guid Id,
    string Name,
    string? Description,
    string Kind,
    string? Version,
    bool IsEnabled,
    bool IsOnline,
    DateTimeOffset RegisteredAt,
    DateTimeOffset? LastSeenAt,
    int Slots,
    IReadOnlyList<DeployCenterRunnerActiveJob> ActiveJobs,
    DeployCenterRunnerPerformance? Performance,
    IReadOnlyDictionary<string, string> Capabilities,
    double? CpuPercent,
    double? MemoryUsedPercent,
    IReadOnlyList<Guid>? AllowedPipelines,
    bool PipelineScopeRequired)
{
    /// <summary>Free disk space of the last performance snapshot; 0 without one.</summary>
    public long DiskFreeBytes => Performance?.DiskFreeBytes ?? 0;

    /// <summary>The execution of the first running job, if any.</summary>
    public Guid? CurrentRunId => ActiveJobs.FirstOrDefault()?.ExecutionId;

    /// <summary>The access list, empty when it is not enforced.</summary>
    public IReadOnlyList<Guid> EffectiveAllowedPipelines => AllowedPipelines ?? [];
}

/// <summary>A job a runner is running: which job of which deployment execution, and its process.</summary>
public sealed record DeployCenterRunnerActiveJob(
    Guid JobExecutionId,
    Guid ExecutionId,
    string JobKey,
    string JobName,
    string? PipelineName,
    int? ProcessId);
