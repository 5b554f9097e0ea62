namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>Требование job'а: ключ, операция и значение.</summary>
public sealed record DeployCenterGraphRequirement(string Key, string Op, string Value);

/// <summary>
/// Artifact input for a job: FromJob names the producing job.
/// </summary>
public sealed record DeployCenterGraphArtifactInput(string FromJob, string Name);

/// <summary>
/// One job of a pipeline's job graph: its dependencies, runner requirements, artifact inputs and
/// scheduling settings. Its steps are the pipeline steps whose JobKey is this job's key.
/// </summary>
public sealed record DeployCenterGraphJob(
    string Key,
    string Name,
    IReadOnlyList<string> DependsOn,
    IReadOnlyList<DeployCenterGraphRequirement> Requirements,
    IReadOnlyList<DeployCenterGraphArtifactInput> ArtifactInputs,
    int? TimeoutMinutes,
    bool RetryOnRunnerLoss,
    int Priority,
    IReadOnlyList<string> PreferredLabels)
{
    /// <summary>How many runner requirements the job has.</summary>
    public int RequirementCount => Requirements.Count;
}

/// <summary>A pipeline's job graph.</summary>
public sealed record DeployCenterPipelineGraph(IReadOnlyList<DeployCenterGraphJob> Jobs);
