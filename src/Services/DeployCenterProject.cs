using System;

namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// Edit-session model for an Admin Center deployment project.
/// </summary>
/// <param name="Id">Project id.</param>
/// <param name="Name">Display name.</param>
/// <param name="Key">Stable project key.</param>
/// <param name="Description">Optional project description.</param>
/// <param name="ProjectType">Project type value.</param>
/// <param name="IsActive">Whether the project is active.</param>
public sealed record DeployCenterProject(Guid Id, string Name, string Key, string? Description, string ProjectType, bool IsActive);
