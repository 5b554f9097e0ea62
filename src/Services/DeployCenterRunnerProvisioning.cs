namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>One VM runner the remote provisioner can set up; edited in place by the provisioning view.</summary>
public sealed class DeployCenterRunnerProvisioningTarget
{
    /// <summary>Name the runner registers under; unique among the targets.</summary>
    public string? RunnerName { get; set; }
    public string? VmName { get; set; }
    public string OperatingSystem { get; set; } = "";
    /// <summary>Guest account the runner runs as; null = the VM's default.</summary>
    public string? GuestUser { get; set; }
    public int VmCpuCount { get; set; }
    /// <summary>CPUs a build may use; 0 = no limit.</summary>
    public int BuildMaxCpu { get; set; }
    public int VmMemoryMiB { get; set; }
    public int Slots { get; set; }
    /// <summary>Pipelines the provisioned runner may run.</summary>
    public IReadOnlyList<Guid>? AllowedPipelineIds { get; set; }
}

/// <summary>What a provisioning run did for one target.</summary>
public sealed record DeployCenterRunnerProvisioningTargetResult(
    string RunnerName,
    string VmName,
    string Status,
    bool Online,
    string? Message,
    string? Error);

/// <summary>What a provisioning run would do, per target.</summary>
public sealed record DeployCenterRunnerProvisioningPlan(IReadOnlyList<DeployCenterRunnerProvisioningPlanTarget> Targets);

/// <summary>The runtime, toolchain and commands planned for one target.</summary>
public sealed record DeployCenterRunnerProvisioningPlanTarget(
    string RunnerName,
    string RuntimeIdentifier,
    IReadOnlyList<string> Toolchain,
    IReadOnlyList<string> Commands);

/// <summary>The remote provisioner's topology and the provisionable targets.</summary>
public sealed record DeployCenterRunnerProvisioningConfiguration(
    string RemoteProvisionerName,
    IReadOnlyList<string> AllowedVmNames,
    string EngineBaseUrl,
    string HostBaseUrl,
    IReadOnlyList<DeployCenterRunnerProvisioningTarget> Targets);
