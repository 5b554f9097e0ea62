using System;

namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// Edit-session model for an Admin Center deployment pipeline.
/// </summary>
/// <param name="Id">Pipeline id.</param>
/// <param name="ProjectId">Owning project id.</param>
/// <param name="Name">Display name.</param>
/// <param name="Key">Stable pipeline key.</param>
/// <param name="TargetEnvironmentId">Target environment id.</param>
/// <param name="IsEnabled">Whether the pipeline is enabled.</param>
public sealed record DeployCenterPipeline(Guid Id, Guid ProjectId, string Name, string Key, Guid TargetEnvironmentId, bool IsEnabled);
