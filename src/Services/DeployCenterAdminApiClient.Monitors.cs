namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>The client's calls of the Monitors page: service monitors and their last probe results.</summary>
public sealed partial class DeployCenterAdminApiClient
{
    /// <summary>Lists the service monitors with their last probe results.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterMonitor>>> ListMonitorsAsync()
        => SendAsync<List<DeployCenterMonitor>>(HttpMethod.Get, "monitors");

    /// <summary>Creates a service monitor; it stays unknown until the engine probes it.</summary>
    public Task<DeployCenterApiResult<DeployCenterMonitor>> CreateMonitorAsync(string name, bool isEnabled, string probesJson)
        => SendAsync<DeployCenterMonitor>(HttpMethod.Post, "monitors", new { name, isEnabled, probesJson });

    /// <summary>Replaces a monitor's name, enabled flag and probes; its probe results stay.</summary>
    public Task<DeployCenterApiResult<DeployCenterMonitor>> UpdateMonitorAsync(Guid id, string name, bool isEnabled, string probesJson)
        => SendAsync<DeployCenterMonitor>(HttpMethod.Put, $"monitors/{id}", new { name, isEnabled, probesJson });

    /// <summary>Inverts a monitor's enabled flag.</summary>
    public Task<DeployCenterApiResult<DeployCenterMonitor>> ToggleMonitorAsync(Guid id)
        => SendAsync<DeployCenterMonitor>(HttpMethod.Post, $"monitors/{id}/toggle");

    /// <summary>Deletes a monitor with its probe results.</summary>
    public Task<DeployCenterApiResult> DeleteMonitorAsync(Guid id)
        => SendAsync(HttpMethod.Delete, $"monitors/{id}");
}
