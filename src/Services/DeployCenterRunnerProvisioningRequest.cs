/*
 * Bundles engine and host base URLs with runner targets; reinstall defaults to false.
 */
#pragma warning disable CS1573

namespace BrinoRex.DeployCenter.Admin.Services;

public sealed record DeployCenterRunnerProvisioningRequest(
    string EngineBaseUrl,
    string HostBaseUrl,
    IReadOnlyList<DeployCenterRunnerProvisioningTarget> Targets,
    bool Reinstall = false);
