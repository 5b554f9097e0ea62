using System;

namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// Edit-session model for an Admin Center deployment environment.
/// </summary>
/// <param name="Id">Environment id.</param>
/// <param name="ProjectId">Owning project id.</param>
/// <param name="EnvironmentName">Display name.</param>
/// <param name="EnvironmentKey">Stable environment key.</param>
/// <param name="SettingsJson">Raw environment settings JSON.</param>
public sealed record DeployCenterEnvironment(Guid Id, Guid ProjectId, string EnvironmentName, string EnvironmentKey, string? SettingsJson);
