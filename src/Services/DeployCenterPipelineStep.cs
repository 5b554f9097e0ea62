using System;

namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// Pipeline step; TemplateId and TemplateVersionId are null when not linked to a template.
/// JobKey names the job of the pipeline's job graph the step belongs to.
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
    int? TimeoutMinutes,
    string? JobKey = null);
