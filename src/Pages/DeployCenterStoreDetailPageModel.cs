namespace BrinoRex.DeployCenter.Admin.Pages;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrinoRex.AI.Abstractions;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.Blazor.Components;
using BrinoRex.Blazor.Presentation;
using BrinoRex.DeployCenter.Admin.Services;

/// <summary>Admin page model of one store publishing account: its write-only credentials, store apps, releases and persisted jobs, shared by the UI and agent actions.</summary>
[SxAgentObject("Deploy Center Store Detail", Name = "deployCenterStoreDetail", Description = "Store publishing account detail admin page object (write-only credentials, apps, releases, jobs).")]
[SxAgentRoute("/admin/deploycenter/stores/{AccountId}", DisplayName = "Deploy Center Store Detail")]
public sealed class DeployCenterStoreDetailPageModel : SxPageModel
{
    /// <summary>Job types a store account can run.</summary>
    public static readonly IReadOnlyList<string> JobTypes = ["TestConnection", "SyncApps", "SyncReleaseStatus"];

    private const string Domain = "deploycenter-admin";

    /// <summary>ActiveTab value of the credentials tab.</summary>
    public const string CredentialsTab = "credentials";

    /// <summary>ActiveTab value of the apps and releases tab.</summary>
    public const string AppsTab = "apps";

    private readonly DeployCenterAdminApiClient _apiClient;
    private string _activeTab = CredentialsTab;

    /// <summary>Creates the page model.</summary>
    public DeployCenterStoreDetailPageModel(DeployCenterAdminApiClient apiClient)
    {
        _apiClient = apiClient;
        Apps = Array.Empty<DeployCenterStoreApp>();
        Releases = Array.Empty<DeployCenterStoreRelease>();
        SessionJobs = Array.Empty<DeployCenterStoreJob>();
    }

    /// <summary>Route input: the store account id from the page URL, set by the page shell.</summary>
    [SxAgentIgnore("Route input: the store account id from the page URL, set by the page shell")]
    public Guid AccountId { get; set; }

    /// <summary>The loaded store account (id, platform, name, allowed project ids, last sync time / error); null while loading or when not found.</summary>
    [SxAgentState("The loaded store account (id, platform, name, allowed project ids, last sync time / error); null while loading or when not found")]
    public DeployCenterStoreAccount? Account { get; private set; }

    /// <summary>Credential configuration status: seven configured/not-configured booleans only — credential values are write-only and never readable.</summary>
    [SxAgentState("Credential configuration status: seven configured/not-configured booleans only — credential values are write-only and never readable")]
    public DeployCenterStoreCredentialsStatus? CredentialsStatus { get; private set; }

    /// <summary>Whether the requested store account does not exist (HTTP 404) — the page shows a not-found state.</summary>
    [SxAgentState("Whether the requested store account does not exist (HTTP 404) — the page shows a not-found state")]
    public bool NotFound { get; private set; }

    /// <summary>The account's store apps (display name, external app id, active flag, last sync time / error), read-only.</summary>
    [SxAgentState("The account's store apps (display name, external app id, active flag, last sync time / error), read-only")]
    public IReadOnlyList<DeployCenterStoreApp> Apps { get; private set; }

    /// <summary>Id of the currently opened store app whose releases are shown; null when none is selected.</summary>
    [SxAgentState("Id of the currently opened store app whose releases are shown; null when none is selected")]
    public Guid? SelectedAppId { get; private set; }

    /// <summary>Releases of the opened store app (version, build number, state, track, published time), read-only.</summary>
    [SxAgentState("Releases of the opened store app (version, build number, state, track, published time), read-only")]
    public IReadOnlyList<DeployCenterStoreRelease> Releases { get; private set; }

    /// <summary>Recent persisted store jobs, newest first, including result or error details.</summary>
    [SxAgentState("Recent persisted store jobs, newest first, including result or error details")]
    public IReadOnlyList<DeployCenterStoreJob> SessionJobs { get; private set; }

    /// <summary>External app id or package name in the manual app registration form.</summary>
    [SxAgentState("External app id or package name in the manual app registration form")]
    public string NewAppExternalId { get; set; } = "";

    /// <summary>Display name in the manual app registration form.</summary>
    [SxAgentState("Display name in the manual app registration form")]
    public string NewAppDisplayName { get; set; } = "";

    /// <summary>The active detail tab: 'credentials' or 'apps'.</summary>
    [SxAgentState("The active detail tab: 'credentials' or 'apps'")]
    public string ActiveTab
    {
        get => _activeTab;
        set
        {
            // Any value other than AppsTab, including null or different casing, falls back to the
            // credentials tab, so the tab is always one of the two constants.
            var normalized = value == AppsTab ? AppsTab : CredentialsTab;
            // Setting the same tab again does not raise a change notification.
            if (_activeTab == normalized)
            {
                return;
            }

            _activeTab = normalized;
            NotifyChanged();
        }
    }

    /// <summary>Whether a request is currently running.</summary>
    [SxAgentState("Whether a request is currently running")]
    public bool Loading { get; private set; }

    /// <summary>Error message of the last failed request (engine guard messages included), null when it succeeded.</summary>
    [SxAgentState("Error message of the last failed request (engine guard messages included), null when it succeeded")]
    public string? Error { get; private set; }

    /// <summary>Whether the store account uses the manifest-only Google Play platform.</summary>
    public bool IsGooglePlay => string.Equals(Account?.Platform, "GooglePlay", StringComparison.OrdinalIgnoreCase);

    /// <summary>Whether the account platform can list its apps automatically (every loaded platform except Google Play).</summary>
    public bool CanSyncApps => Account != null && !IsGooglePlay;

    /// <summary>Loads the account, its apps and its jobs when the model is initialized.</summary>
    protected override ValueTask OnInitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken)
    {
        // Fire-and-forget so initialization does not wait on the network; LoadAsync reports its
        // own failures through Error and NotifyChanged, so nothing is observed from the discarded
        // task.
        _ = LoadAsync();
        return ValueTask.CompletedTask;
    }

    /// <summary>Reload the store account with its credential configuration status (booleans only, never values) and its apps.</summary>
    [SxAgentAction("Reload the store account with its credential configuration status (booleans only, never values) and its apps", Name = "load-store-account", Domain = Domain, ReadOnly = true)]
    public async Task LoadAsync()
    {
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            // When the account cannot be loaded there are no apps or jobs to fetch; the finally
            // block still clears Loading.
            if (!await RefreshDetailsAsync().ConfigureAwait(false))
            {
                return;
            }

            await ReloadAppsAsync().ConfigureAwait(false);
            await ReloadJobsAsync().ConfigureAwait(false);
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>The Apple issuer id form input, written only.</summary>
    [SxAgentIgnore("credential material — write-only form input, never agent-readable state")]
    public string AppleIssuerId { get; set; } = "";

    /// <summary>The Apple key id form input, written only.</summary>
    [SxAgentIgnore("credential material — write-only form input, never agent-readable state")]
    public string AppleKeyId { get; set; } = "";

    /// <summary>The Apple private key PEM form input, written only.</summary>
    [SxAgentIgnore("secret material — write-only form input, never agent-readable state")]
    public string ApplePrivateKeyPem { get; set; } = "";

    /// <summary>The Google service account JSON form input, written only.</summary>
    [SxAgentIgnore("secret material — write-only form input, never agent-readable state")]
    public string GoogleServiceAccountJson { get; set; } = "";

    /// <summary>The Microsoft Entra tenant id form input, written only.</summary>
    [SxAgentIgnore("credential material — write-only form input, never agent-readable state")]
    public string MicrosoftTenantId { get; set; } = "";

    /// <summary>The Microsoft client id form input, written only.</summary>
    [SxAgentIgnore("credential material — write-only form input, never agent-readable state")]
    public string MicrosoftClientId { get; set; } = "";

    /// <summary>The Microsoft client secret form input, written only.</summary>
    [SxAgentIgnore("secret material — write-only form input, never agent-readable state")]
    public string MicrosoftClientSecret { get; set; } = "";

    /// <summary>Save the store account's credentials, write-only: only the account platform's fields are sent, secret fields left blank keep the stored values, and the result is the configured/not-configured status — never the values.</summary>
    [SxAgentAction("Save the store account's credentials, write-only: only the account platform's fields are sent, secret fields left blank keep the stored values, and the result is the configured/not-configured status — never the values", Name = "save-store-credentials", Domain = Domain, Risk = BrinoRexToolRiskLevel.External)]
    public async Task<bool> SaveCredentialsAsync(string? appleIssuerId = null, string? appleKeyId = null, string? applePrivateKeyPem = null, string? googleServiceAccountJson = null, string? microsoftTenantId = null, string? microsoftClientId = null, string? microsoftClientSecret = null)
    {
        // Without a loaded account the platform is not known, so no credential body can be built.
        if (Account == null)
        {
            Error = "No store account is loaded.";
            NotifyChanged();
            return false;
        }

        // A null argument leaves the form value as it is, so the UI can call with no arguments and
        // an agent can set only some fields.
        if (appleIssuerId != null)
        {
            AppleIssuerId = appleIssuerId;
        }

        if (appleKeyId != null)
        {
            AppleKeyId = appleKeyId;
        }

        if (applePrivateKeyPem != null)
        {
            ApplePrivateKeyPem = applePrivateKeyPem;
        }

        if (googleServiceAccountJson != null)
        {
            GoogleServiceAccountJson = googleServiceAccountJson;
        }

        if (microsoftTenantId != null)
        {
            MicrosoftTenantId = microsoftTenantId;
        }

        if (microsoftClientId != null)
        {
            MicrosoftClientId = microsoftClientId;
        }

        if (microsoftClientSecret != null)
        {
            MicrosoftClientSecret = microsoftClientSecret;
        }

        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            // Account is checked non-null above; its Platform picks which fields go into the body,
            // so values typed for another platform are never sent.
            var result = await _apiClient.SetStoreCredentialsAsync(AccountId, BuildCredentialsWrite(Account.Platform)).ConfigureAwait(false);
            if (!result.Success)
            {
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return false;
            }

            // The secret material leaves the form the same way it left the wire: written only, never echoed back.
            ApplePrivateKeyPem = "";
            GoogleServiceAccountJson = "";
            MicrosoftClientSecret = "";

            // Refreshing afterwards updates CredentialsStatus so the configured booleans reflect
            // the save; a refresh failure sets Error but the save still returns true.
            await RefreshDetailsAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Queue a store job for this account: TestConnection, SyncApps, or SyncReleaseStatus (SyncReleaseStatus requires a store app id; SyncApps is unavailable for Google Play accounts, whose apps are registered manually).</summary>
    [SxAgentAction("Queue a store job for this account: TestConnection, SyncApps, or SyncReleaseStatus (SyncReleaseStatus requires a store app id; SyncApps is unavailable for Google Play accounts, whose apps are registered manually)", Name = "enqueue-store-job", Domain = Domain, Risk = BrinoRexToolRiskLevel.Mutating)]
    public async Task<bool> EnqueueJobAsync(string type, Guid? storeAppId = null)
    {
        // Enqueueing needs the account's platform to apply the Google Play rule below.
        if (Account == null)
        {
            Error = "No store account is loaded.";
            NotifyChanged();
            return false;
        }

        // Matching is case-insensitive, but the canonical spelling from JobTypes is what gets
        // compared below and sent, so "syncapps" is sent as "SyncApps".
        var jobType = JobTypes.FirstOrDefault(t => string.Equals(t, type, StringComparison.OrdinalIgnoreCase));
        if (jobType == null)
        {
            Error = $"Type must be one of: {string.Join(", ", JobTypes)}.";
            NotifyChanged();
            return false;
        }

        // Google Play accounts cannot list apps, so the guard runs before any request; apps there
        // are registered through RegisterAppAsync.
        if (jobType == "SyncApps" && IsGooglePlay)
        {
            Error = "Sync apps is not supported for Google Play accounts. Add apps manually instead.";
            NotifyChanged();
            return false;
        }

        if (jobType == "SyncReleaseStatus" && storeAppId == null)
        {
            Error = "storeAppId is required for SyncReleaseStatus jobs.";
            NotifyChanged();
            return false;
        }

        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            var result = await _apiClient.EnqueueStoreJobAsync(AccountId, jobType, storeAppId).ConfigureAwait(false);
            if (!result.Success || result.Value == null)
            {
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return false;
            }

            var job = result.Value;
            // The new job is put in front so SessionJobs stays newest first without a reload; the
            // list can grow past the 50 loaded by ReloadJobsAsync until the next reload.
            SessionJobs = new[] { job }.Concat(SessionJobs).ToArray();
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Register a store app by external app id or package name for platforms that cannot list apps automatically.</summary>
    [SxAgentAction("Register a store app by external app id or package name for platforms that cannot list apps automatically", Name = "register-store-app", Domain = Domain, Risk = BrinoRexToolRiskLevel.Mutating)]
    public async Task<bool> RegisterAppAsync(string? externalAppId = null, string? displayName = null)
    {
        if (externalAppId != null)
        {
            NewAppExternalId = externalAppId;
        }

        if (displayName != null)
        {
            NewAppDisplayName = displayName;
        }

        // Both fields are checked after the optional arguments are copied in, so an agent may pass
        // one and rely on the form for the other.
        if (string.IsNullOrWhiteSpace(NewAppExternalId) || string.IsNullOrWhiteSpace(NewAppDisplayName))
        {
            Error = "External app id and display name are required.";
            NotifyChanged();
            return false;
        }

        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            // A project id is sent only when the account allows exactly one project; with none or
            // several the server gets null and does not receive a guess. Account may be null here
            // because this action does not check it first.
            var result = await _apiClient.CreateStoreAppAsync(AccountId, NewAppExternalId.Trim(), NewAppDisplayName.Trim(), Account?.AllowedProjectIds.Count == 1 ? Account.AllowedProjectIds[0] : null).ConfigureAwait(false);
            if (!result.Success)
            {
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return false;
            }

            // The form is cleared only after a successful create; on failure the typed values stay
            // for another try.
            NewAppExternalId = "";
            NewAppDisplayName = "";
            await ReloadAppsAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Reload persisted store jobs together with the account and app synchronization health.</summary>
    [SxAgentAction("Reload persisted store jobs together with the account and app synchronization health", Name = "load-store-jobs", Domain = Domain, ReadOnly = true)]
    public async Task LoadJobsAsync()
    {
        // Same sequence as LoadAsync: the account is refreshed first because the sync health shown
        // with jobs lives on the account and its apps.
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            if (!await RefreshDetailsAsync().ConfigureAwait(false))
            {
                return;
            }

            await ReloadAppsAsync().ConfigureAwait(false);
            await ReloadJobsAsync().ConfigureAwait(false);
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Open a store app of this account and load its releases (version, build, state, track, published time).</summary>
    [SxAgentAction("Open a store app of this account and load its releases (version, build, state, track, published time)", Name = "open-store-app", Domain = Domain, ReadOnly = true)]
    public async Task<bool> OpenAppAsync(Guid appId)
    {
        // Only apps already in Apps can be opened, so an id from another account is refused
        // without a request.
        if (Apps.All(a => a.Id != appId))
        {
            Error = "Store app not found.";
            NotifyChanged();
            return false;
        }

        // The selection is set before the request, so a failed load still shows this app as opened
        // with an empty release list.
        SelectedAppId = appId;
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            var result = await _apiClient.ListStoreReleasesAsync(appId).ConfigureAwait(false);
            if (result.Success && result.Value != null)
            {
                Releases = result.Value;
                return true;
            }

            // Releases are cleared on failure so those of a previously opened app are not shown
            // under the new selection.
            Releases = Array.Empty<DeployCenterStoreRelease>();
            Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
            return false;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    private async Task<bool> RefreshDetailsAsync()
    {
        var result = await _apiClient.GetStoreAccountAsync(AccountId).ConfigureAwait(false);
        if (!result.Success || result.Value == null)
        {
            Account = null;
            CredentialsStatus = null;
            // A 404 is shown as the not-found state rather than as an error message; other
            // failures set Error and leave NotFound false.
            NotFound = result.StatusCode == System.Net.HttpStatusCode.NotFound;
            if (!NotFound)
            {
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
            }

            return false;
        }

        Account = result.Value.Account;
        CredentialsStatus = result.Value.Credentials;
        NotFound = false;
        return true;
    }

    private async Task ReloadAppsAsync()
    {
        var appsResult = await _apiClient.ListStoreAppsAsync(AccountId).ConfigureAwait(false);
        if (appsResult.Success && appsResult.Value != null)
        {
            Apps = appsResult.Value;
            // After a reload the opened app may be gone; its selection and releases are cleared so
            // the releases shown never belong to a missing app.
            if (SelectedAppId is { } selected && Apps.All(a => a.Id != selected))
            {
                SelectedAppId = null;
                Releases = Array.Empty<DeployCenterStoreRelease>();
            }
        }
        else
        {
            // An apps failure does not stop the jobs reload that follows; ReloadJobsAsync only
            // writes Error if it is still null, so the first failure message is kept.
            Error = DeployCenterApiErrors.ToMessage(appsResult.Error, appsResult.StatusCode);
        }
    }

    private async Task ReloadJobsAsync()
    {
        // At most 50 jobs are asked for.
        var jobsResult = await _apiClient.ListStoreJobsAsync(AccountId, 50).ConfigureAwait(false);
        if (jobsResult.Success && jobsResult.Value != null)
        {
            SessionJobs = jobsResult.Value;
            return;
        }
        else if (Error == null)
        {
            Error = DeployCenterApiErrors.ToMessage(jobsResult.Error, jobsResult.StatusCode);
        }
    }

    /// <summary>Builds the sparse store credential body for one platform: only that platform's fields are set, blank values are sent as null.</summary>
    internal DeployCenterStoreCredentialsWrite BuildCredentialsWrite(string platform) => platform switch
    {
        "AppleAppStore" => new DeployCenterStoreCredentialsWrite(BlankToNull(AppleIssuerId), BlankToNull(AppleKeyId), BlankToNull(ApplePrivateKeyPem), null, null, null, null),
        "GooglePlay" => new DeployCenterStoreCredentialsWrite(null, null, null, BlankToNull(GoogleServiceAccountJson), null, null, null),
        _ => new DeployCenterStoreCredentialsWrite(null, null, null, null, BlankToNull(MicrosoftTenantId), BlankToNull(MicrosoftClientId), BlankToNull(MicrosoftClientSecret)),
    };

    /// <summary>
    /// Whitespace-only input becomes null, meaning "keep the stored value"; other input is trimmed,
    /// so " abc " is sent as "abc".
    /// </summary>
    private static string? BlankToNull(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>The canonical release state name of a numeric or named state value; unknown values map to 'Unknown'.</summary>
    public static string NormalizeReleaseState(string? state)
    {
        if (string.IsNullOrWhiteSpace(state))
        {
            return "Unknown";
        }

        // Unknown is last, so index 8 and any unmatched name both land on it.
        string[] names = ["Draft", "Submitted", "InReview", "Approved", "Rejected", "Published", "RollingOut", "Unpublished", "Unknown"];
        // A digit string is read as an index into names, so "5" becomes "Published"; the order of
        // names must therefore match the numeric state values. Out-of-range numbers such as "-1"
        // or "9" and unmatched names fall back to "Unknown".
        return int.TryParse(state, out var index) && index >= 0 && index < names.Length
            ? names[index]
            : names.FirstOrDefault(n => string.Equals(n, state, StringComparison.OrdinalIgnoreCase)) ?? "Unknown";
    }

    /// <summary>The badge appearance of a store release state.</summary>
    public static BadgeAppearance ReleaseStateAppearance(string? state) => NormalizeReleaseState(state) switch
    {
        "Published" or "Approved" => BadgeAppearance.Success,
        "Submitted" or "InReview" or "RollingOut" => BadgeAppearance.Warning,
        "Rejected" => BadgeAppearance.Error,
        "Unpublished" => BadgeAppearance.Outline,
        _ => BadgeAppearance.Neutral,
    };
}

/// <summary>A synchronization recency: a display key with its time amount.</summary>
public readonly record struct DeployCenterStoreSyncRecency(string Key, int Amount);
