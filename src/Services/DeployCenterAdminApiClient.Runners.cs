namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>Runners: the fleet, its pipeline access lists, registration tokens and VM provisioning.</summary>
public sealed partial class DeployCenterAdminApiClient
{
    /// <summary>Lists the registered runners.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterRunner>>> ListRunnersAsync()
        => SendAsync<List<DeployCenterRunner>>(HttpMethod.Get, "runners");

    /// <summary>Lists the jobs a runner is running.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterRunnerActiveJob>>> ListRunnerJobsAsync(Guid runnerId)
        => SendAsync<List<DeployCenterRunnerActiveJob>>(HttpMethod.Get, $"runners/{runnerId}/jobs");

    /// <summary>Enables or disables a runner; a disabled runner takes no new jobs.</summary>
    public Task<DeployCenterApiResult<DeployCenterRunner>> SetRunnerEnabledAsync(Guid runnerId, bool enabled)
        => SendAsync<DeployCenterRunner>(HttpMethod.Post, $"runners/{runnerId}/{(enabled ? "enable" : "disable")}");

    /// <summary>Sets the pipelines a runner may run; an empty list clears the restriction.</summary>
    public Task<DeployCenterApiResult<DeployCenterRunner>> UpdateRunnerAccessAsync(Guid runnerId, IReadOnlyList<Guid>? allowedPipelineIds)
        => SendAsync<DeployCenterRunner>(HttpMethod.Put, $"runners/{runnerId}/access", new { allowedPipelineIds });

    /// <summary>Deletes a runner's registration.</summary>
    public Task<DeployCenterApiResult> DeleteRunnerAsync(Guid runnerId)
        => SendAsync(HttpMethod.Delete, $"runners/{runnerId}");

    /// <summary>Lists the registration tokens; revoked ones only when asked.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterRunnerToken>>> ListRunnerTokensAsync(bool includeRevoked = false)
        => SendAsync<List<DeployCenterRunnerToken>>(HttpMethod.Get, $"runner-tokens?includeRevoked={includeRevoked}");

    /// <summary>Creates a registration token; the answer carries its value, which is never readable again.</summary>
    public Task<DeployCenterApiResult<DeployCenterRunnerTokenCreated>> CreateRunnerTokenAsync(string name, string role, DateTimeOffset? expiresAt,
        IReadOnlyList<Guid>? allowedPipelineIds, IReadOnlyList<string>? allowedContracts, IReadOnlyList<Guid>? allowedEnvironmentIds)
        => SendAsync<DeployCenterRunnerTokenCreated>(HttpMethod.Post, "runner-tokens",
            new { name, role, expiresAt, allowedPipelineIds, allowedContracts, allowedEnvironmentIds });

    /// <summary>Revokes a registration token.</summary>
    public Task<DeployCenterApiResult> RevokeRunnerTokenAsync(Guid tokenId)
        => SendAsync(HttpMethod.Post, $"runner-tokens/{tokenId}/revoke");

    /// <summary>Reads the remote provisioner's topology and targets.</summary>
    public Task<DeployCenterApiResult<DeployCenterRunnerProvisioningConfiguration>> GetRunnerProvisioningConfigurationAsync()
        => SendAsync<DeployCenterRunnerProvisioningConfiguration>(HttpMethod.Get, "runner-provisioning/configuration");

    /// <summary>Saves the remote provisioner's topology and targets.</summary>
    public Task<DeployCenterApiResult<DeployCenterRunnerProvisioningConfiguration>> SaveRunnerProvisioningConfigurationAsync(DeployCenterRunnerProvisioningConfiguration configuration)
        => SendAsync<DeployCenterRunnerProvisioningConfiguration>(HttpMethod.Put, "runner-provisioning/configuration", configuration);

    /// <summary>Plans a provisioning run without starting it.</summary>
    public Task<DeployCenterApiResult<DeployCenterRunnerProvisioningPlan>> PlanRunnerProvisioningAsync(DeployCenterRunnerProvisioningRequest request)
        => SendAsync<DeployCenterRunnerProvisioningPlan>(HttpMethod.Post, "runner-provisioning/plan", request);

    /// <summary>Starts a provisioning run.</summary>
    public Task<DeployCenterApiResult<DeployCenterRunnerProvisioningOperation>> StartRunnerProvisioningAsync(DeployCenterRunnerProvisioningRequest request)
        => SendAsync<DeployCenterRunnerProvisioningOperation>(HttpMethod.Post, "runner-provisioning/operations", request);

    /// <summary>Reads a provisioning run's status and, once finished, its result.</summary>
    public Task<DeployCenterApiResult<DeployCenterRunnerProvisioningOperation>> GetRunnerProvisioningOperationAsync(Guid operationId)
        => SendAsync<DeployCenterRunnerProvisioningOperation>(HttpMethod.Get, $"runner-provisioning/operations/{operationId}");
}
