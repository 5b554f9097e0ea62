// Stand-in Deploy Center server: pipeline steps and job graphs.
using BrinoRex.DeployCenter.Admin.Services;

namespace AdminHost.Server;

public sealed partial class DeployCenterServerState
{
    public List<DeployCenterPipelineStep> PipelineSteps { get; set; } = [];

    /// <summary>Job graphs by pipeline id; a pipeline without one has no jobs.</summary>
    public Dictionary<Guid, DeployCenterPipelineGraph> PipelineGraphs { get; set; } = [];
}
