namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>Требование job'а: ключ, операция и значение.</summary>
public sealed record DeployCenterGraphRequirement(string Key, string Op, string Value);

/// <summary>
/// Artifact input for a job: FromJob names the producing job.
/// </summary>
public sealed record DeployCenterGraphArtifactInput(string FromJob, string Name);
