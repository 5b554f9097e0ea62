// Stand-in Deploy Center server: store publishing accounts, their credentials, apps, releases and jobs,
// and what the app stores would answer (read from the seed data file; no store is reached from here).
using BrinoRex.DeployCenter.Admin.Services;

namespace AdminHost.Server;

public sealed partial class DeployCenterServerState
{
    public List<DeployCenterStoreAccount> StoreAccounts { get; set; } = [];
    public List<DeployCenterStoreApp> StoreApps { get; set; } = [];
    public List<DeployCenterStoreRelease> StoreReleases { get; set; } = [];
    public List<DeployCenterStoreJob> StoreJobs { get; set; } = [];

    /// <summary>Store credentials with their values, which no endpoint returns.</summary>
    public List<StoredStoreCredentials> StoreCredentials { get; set; } = [];

    /// <summary>The apps and releases the app stores know, by platform; store jobs read them instead of a store.</summary>
    public List<StoreCatalogApp> StoreCatalog { get; set; } = [];

    /// <summary>An account's credentials as the server keeps them.</summary>
    public sealed record StoredStoreCredentials(Guid AccountId, DeployCenterStoreCredentialsWrite Values);

    /// <summary>An app as a store lists it, with its releases (their ids are given when a sync copies them).</summary>
    public sealed record StoreCatalogApp(string Platform, string ExternalAppId, string DisplayName, List<DeployCenterStoreRelease> Releases);
}
