namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>Одна запись журнала выполнения конвейера.</summary>
public sealed record DeployCenterExecution(
    Guid Id,
    Guid PipelineId,
    DateTimeOffset CreatedAt,
    DateTimeOffset? StartedAt,
    DateTimeOffset? FinishedAt,
    string Status,
    string TriggeredBy,
    string? Note,
    bool IsArchived,
    int? StartFromStepOrder,
    Guid? RootExecutionId,
    Guid? ParentExecutionId,
    string? TriggerKind = null);

/// <summary>Этап внутри выполнения конвейера.</summary>
public sealed record DeployCenterExecutionStep(
    Guid Id,
    Guid PipelineStepId,
    int Order,
    string StepName,
    string Status,
    DateTimeOffset? StartedAt,
    DateTimeOffset? FinishedAt,
    string? Log);

/// <summary>Выполнение и его этапы.</summary>
public sealed record DeployCenterExecutionDetails(
    DeployCenterExecution Execution,
    IReadOnlyList<DeployCenterExecutionStep> Steps,
    IReadOnlyList<DeployCenterExecution> Chain,
    IReadOnlyList<DeployCenterJobExecution>? Jobs = null);
