namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>Store publishing accounts: their write-only credentials, store apps, releases and store jobs.</summary>
public sealed partial class DeployCenterAdminApiClient
{
    /// <summary>Lists the store publishing accounts.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterStoreAccount>>> ListStoreAccountsAsync()
        => SendAsync<List<DeployCenterStoreAccount>>(HttpMethod.Get, "stores/accounts");

    /// <summary>Reads an account with its credential status (configured flags only); an unknown id answers 404.</summary>
    public Task<DeployCenterApiResult<DeployCenterStoreAccountDetails>> GetStoreAccountAsync(Guid id)
        => SendAsync<DeployCenterStoreAccountDetails>(HttpMethod.Get, $"stores/accounts/{id}");

    /// <summary>Creates an account; an empty project list allows every project.</summary>
    public Task<DeployCenterApiResult<DeployCenterStoreAccount>> CreateStoreAccountAsync(string platform, string name, IReadOnlyList<Guid> allowedProjectIds)
        => SendAsync<DeployCenterStoreAccount>(HttpMethod.Post, "stores/accounts", new { platform, name, allowedProjectIds });

    /// <summary>Renames an account or changes its projects; the platform stays.</summary>
    public Task<DeployCenterApiResult<DeployCenterStoreAccount>> UpdateStoreAccountAsync(Guid id, string name, IReadOnlyList<Guid> allowedProjectIds)
        => SendAsync<DeployCenterStoreAccount>(HttpMethod.Put, $"stores/accounts/{id}", new { name, allowedProjectIds });

    /// <summary>Deletes an account with its credentials, apps and jobs.</summary>
    public Task<DeployCenterApiResult> DeleteStoreAccountAsync(Guid id)
        => SendAsync(HttpMethod.Delete, $"stores/accounts/{id}");

    /// <summary>Writes credentials; a null field keeps the stored value. Only the configured flags come back.</summary>
    public Task<DeployCenterApiResult<DeployCenterStoreCredentialsStatus>> SetStoreCredentialsAsync(Guid accountId, DeployCenterStoreCredentialsWrite credentials)
        => SendAsync<DeployCenterStoreCredentialsStatus>(HttpMethod.Put, $"stores/accounts/{accountId}/credentials", credentials);

    /// <summary>Lists an account's store apps.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterStoreApp>>> ListStoreAppsAsync(Guid accountId)
        => SendAsync<List<DeployCenterStoreApp>>(HttpMethod.Get, $"stores/accounts/{accountId}/apps");

    /// <summary>Registers a store app by its external id or package name.</summary>
    public Task<DeployCenterApiResult<DeployCenterStoreApp>> CreateStoreAppAsync(Guid accountId, string externalAppId, string displayName, Guid? projectId)
        => SendAsync<DeployCenterStoreApp>(HttpMethod.Post, $"stores/accounts/{accountId}/apps", new { externalAppId, displayName, projectId });

    /// <summary>Lists the releases of a store app.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterStoreRelease>>> ListStoreReleasesAsync(Guid storeAppId)
        => SendAsync<List<DeployCenterStoreRelease>>(HttpMethod.Get, $"stores/apps/{storeAppId}/releases");

    /// <summary>Lists an account's store jobs, newest first.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterStoreJob>>> ListStoreJobsAsync(Guid accountId, int limit)
        => SendAsync<List<DeployCenterStoreJob>>(HttpMethod.Get, $"stores/accounts/{accountId}/jobs?limit={limit}");

    /// <summary>Queues a store job (TestConnection, SyncApps, SyncReleaseStatus with its app).</summary>
    public Task<DeployCenterApiResult<DeployCenterStoreJob>> EnqueueStoreJobAsync(Guid accountId, string type, Guid? storeAppId)
        => SendAsync<DeployCenterStoreJob>(HttpMethod.Post, $"stores/accounts/{accountId}/jobs", new { type, storeAppId });
}
