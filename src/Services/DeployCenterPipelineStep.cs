using System;

namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// Pipeline step; TemplateId and TemplateVersionId are null when not linked to a template.
/// </summary>
public sealed record DeployCenterPipelineStep(
    Guid Id,
    Guid PipelineId,
    int Order,
    string Name,
    string HandlerType,
    string HandlerConfigJson,
    string AssertionsJson,
    Guid? TemplateId,
    Guid? TemplateVersionId,
    int? TimeoutMinutes);
