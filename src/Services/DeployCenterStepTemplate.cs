using System;

namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// Library pipeline step identified by a stable key.
/// </summary>
public sealed record DeployCenterStepTemplate(
    Guid Id,
    string Key,
    string Name,
    string HandlerType,
    string? Description,
    DateTimeOffset CreatedAt);

/// <summary>
/// Version of a library pipeline step that captures handler config and assertions.
/// </summary>
public sealed record DeployCenterStepTemplateVersion(
    Guid Id,
    Guid TemplateId,
    int Version,
    DateTimeOffset CreatedAt,
    string CreatedBy,
    string DefaultStepName,
    string HandlerType,
    string HandlerConfigJson,
    string AssertionsJson,
    int? TimeoutMinutes);
