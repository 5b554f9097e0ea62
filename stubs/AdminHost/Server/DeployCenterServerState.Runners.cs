// Stand-in Deploy Center server: the runners' state — the fleet, registration tokens and VM runner provisioning.
using BrinoRex.DeployCenter.Admin.Services;

namespace AdminHost.Server;

public sealed partial class DeployCenterServerState
{
    /// <summary>The registered runners with their heartbeat, jobs and performance, as only real runners report them.</summary>
    public List<DeployCenterRunner> Runners { get; set; } = [];

    /// <summary>Runner registration tokens; their values are never kept.</summary>
    public List<DeployCenterRunnerToken> RunnerTokens { get; set; } = [];

    /// <summary>The remote provisioner's topology and the VM targets it can set up.</summary>
    public DeployCenterRunnerProvisioningConfiguration? RunnerProvisioning { get; set; }

    /// <summary>What a guest operating system gets when provisioned, as the real engine ships it.</summary>
    public List<RunnerPlatform> RunnerProvisioningPlatforms { get; set; } = [];

    /// <summary>Provisioning runs with the request each was started with.</summary>
    public List<ProvisioningRun> RunnerProvisioningRuns { get; set; } = [];

    /// <summary>The runtime and build toolchain of a guest operating system.</summary>
    public sealed record RunnerPlatform(string OperatingSystem, string RuntimeIdentifier, List<string> Toolchain);

    /// <summary>A provisioning operation and what it was asked to do.</summary>
    public sealed record ProvisioningRun(DeployCenterRunnerProvisioningOperation Operation, DeployCenterRunnerProvisioningRequest Request);
}
