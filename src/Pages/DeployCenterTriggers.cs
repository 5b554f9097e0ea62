/*
 * Immutable records that carry trigger data for admin pages: one row per trigger, rows grouped
 * under a project and pipeline, and the result of creating a trigger.
 */
namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// HasSecret only says whether a secret exists; the row never holds the secret itself.
/// </summary>
public sealed record DeployCenterTriggerRow(
    Guid Id,
    Guid ProjectId,
    string ProjectName,
    Guid PipelineId,
    string PipelineName,
    string Kind,
    bool IsEnabled,
    bool HasSecret,
    string? CronExpression,
    DateTimeOffset? NextDueAt,
    DateTimeOffset? LastFiredAt,
    string? LastError,
    string? Description,
    DateTimeOffset UpdatedAt,
    string TargetSummary);

public sealed record DeployCenterTriggerGroup(
    Guid ProjectId,
    string ProjectName,
    Guid PipelineId,
    string PipelineName,
    IReadOnlyList<DeployCenterTriggerRow> Rows);

/// <summary>
/// HookUrl is nullable, so callers must handle a result without one.
/// </summary>
public sealed record DeployCenterTriggerCreatedResult(
    Guid TriggerId,
    string Kind,
    string? HookUrl);
