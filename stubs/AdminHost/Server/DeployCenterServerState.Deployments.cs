// Stand-in Deploy Center server: what the executions already run left behind (their jobs with steps and logs, their artifacts), first read from the seed data file.
using BrinoRex.DeployCenter.Admin.Services;

namespace AdminHost.Server;

public sealed partial class DeployCenterServerState
{
    /// <summary>The jobs of every execution with their steps; a single-job execution has one job keyed "default".</summary>
    public List<StoredJob> ExecutionJobs { get; set; } = [];

    /// <summary>The artifacts the executions' jobs left.</summary>
    public List<StoredArtifact> ExecutionArtifacts { get; set; } = [];

    /// <summary>A job of an execution.</summary>
    public sealed record StoredJob(Guid ExecutionId, DeployCenterJobExecution Job);

    /// <summary>An artifact of an execution.</summary>
    public sealed record StoredArtifact(Guid ExecutionId, DeployCenterArtifact Artifact);
}
