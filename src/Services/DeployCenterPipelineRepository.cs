/*
 * Declares immutable record types for deploy pipeline data: job execution state, trigger requests,
 * batch archive counts, approval outcomes and artifact metadata.
 */
namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// SchedulingBlocker is the only optional parameter, so a positional construction may leave it out
/// and get null.
/// </summary>
public sealed record DeployCenterJobExecution(
    Guid Id,
    string JobKey,
    string Name,
    int Order,
    string Status,
    IReadOnlyList<string> DependsOn,
    Guid? RunnerId,
    string RunnerName,
    int Attempt,
    DateTimeOffset? QueuedAt,
    DateTimeOffset? StartedAt,
    DateTimeOffset? FinishedAt,
    string Error,
    bool Ready,
    bool NoMatchingRunner,
    IReadOnlyList<DeployCenterExecutionStep> Steps,
    string? SchedulingBlocker = null);

public sealed record DeployCenterTriggerRequest(Guid PipelineId, string TriggeredBy, string? Note);

public sealed record DeployCenterBatchArchiveResult(int Requested, int Archived);

public sealed record DeployCenterApprovalResult(Guid ExecutionId, string Status, string Actor, DateTimeOffset ResolvedAt);

/// <summary>
/// JobKey becomes "default" when a caller leaves it out.
/// </summary>
public sealed record DeployCenterArtifact(string Name, long SizeBytes, DateTimeOffset ModifiedAt, string JobKey = "default");
