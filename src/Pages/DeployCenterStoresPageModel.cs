using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.Blazor.Presentation;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>Agent-callable page model for the Deploy Center store publishing account list (/admin/deploycenter/stores) — lists the platform/store-connection accounts with their allowed deployment projects and last sync result, lets the agent create an account (choosing AppleAppStore/GooglePlay/MicrosoftStore), rename it or change its project subset, and delete it.</summary>
[SxAgentRoute("/admin/deploycenter/stores", DisplayName = "Deploy Center Stores")]
[SxAgentObject("Deploy Center Stores", Name = "deployCenterStores", Description = "Store publishing account admin list page object.")]
public sealed class DeployCenterStoresPageModel : SxPageModel
{
    /// <summary>
    /// The order here is also the order of the supported values named in the platform validation
    /// message.
    /// </summary>
    public static readonly IReadOnlyList<string> Platforms = new[] { "AppleAppStore", "GooglePlay", "MicrosoftStore" };

    private readonly DeployCenterAdminApiClient apiClient;
    private const string Domain = "deploycenter-admin";

    public DeployCenterStoresPageModel(DeployCenterAdminApiClient apiClient)
    {
        this.apiClient = apiClient;
        Accounts = Array.Empty<DeployCenterStoreAccount>();
        ProjectDirectory = Array.Empty<DeployCenterProject>();
        FormPlatform = "";
        FormName = "";
        FormAllowedProjectIds = Array.Empty<Guid>();
    }

    [SxAgentState("All store publishing accounts (id, platform, name, allowed project ids, last sync time / error)")]
    public IReadOnlyList<DeployCenterStoreAccount> Accounts { get; private set; }

    [SxAgentState("Deployment project directory backing the allowed-projects selection (id + name), archived rows included")]
    public IReadOnlyList<DeployCenterProject> ProjectDirectory { get; private set; }

    [SxAgentState("Whether a request is currently running")]
    public bool Loading { get; private set; }

    [SxAgentState("Error message of the last failed request, null when it succeeded")]
    public string? Error { get; private set; }

    [SxAgentState("Id of the store account being edited in the form; null when the form is creating a new account")]
    public Guid? EditingId { get; private set; }

    [SxAgentIgnore("Whether the account dialog is open; view state")]
    public bool FormOpen { get; private set; }

    [SxAgentState("Platform selected in the account form (AppleAppStore, GooglePlay, MicrosoftStore); read-only in edit mode")]
    public string FormPlatform { get; set; }

    [SxAgentState("Display name entered in the account form")]
    public string FormName { get; set; }

    /// <summary>
    /// An empty list means the account may deploy every project, not none.
    /// </summary>
    [SxAgentState("Allowed project ids selected in the account form (empty = every project is allowed)")]
    public IReadOnlyList<Guid> FormAllowedProjectIds { get; set; }

    [SxAgentState("Inline validation error of the account form's platform field; null when valid")]
    public string? FormPlatformError { get; private set; }

    [SxAgentState("Inline validation error of the account form's name field; null when valid")]
    public string? FormNameError { get; private set; }

    protected override ValueTask OnInitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken)
    {
        // The load is started without being awaited so initialization finishes immediately;
        // LoadAsync itself raises Loading and NotifyChanged while the request runs, and errors
        // surface through Error rather than through this method.
        _ = LoadAsync();
        return ValueTask.CompletedTask;
    }

    [SxAgentAction("Reload the store publishing account list (with the project directory backing the allowed-projects selection)", Name = "load-store-accounts", Domain = "deploycenter-admin", ReadOnly = true)]
    public async Task LoadAsync()
    {
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            await ReloadDataAsync().ConfigureAwait(false);
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Open the account dialog for a new account (clears any previous edit target).</summary>
    public void BeginCreate()
    {
        EditingId = null;
        FormPlatform = "";
        FormName = "";
        FormAllowedProjectIds = Array.Empty<Guid>();
        ClearFieldErrors();
        FormOpen = true;
        NotifyChanged();
    }

    /// <summary>Open the account dialog for editing the given account (platform is immutable).</summary>
    public bool BeginEdit(Guid id)
    {
        // Looks up only the accounts loaded by the last successful reload, so an account created
        // elsewhere since then is reported as not found.
        DeployCenterStoreAccount? account = Accounts.FirstOrDefault(a => a.Id == id);
        if (account is null)
        {
            Error = "Store account not found.";
            NotifyChanged();
            return false;
        }

        EditingId = id;
        FormPlatform = account.Platform;
        FormName = account.Name;
        // The stored ids are copied into a new list so edits to the form selection do not alter
        // the listed account before it is saved.
        FormAllowedProjectIds = account.AllowedProjectIds.ToList();
        ClearFieldErrors();
        FormOpen = true;
        NotifyChanged();
        return true;
    }

    public void CloseForm()
    {
        FormOpen = false;
        EditingId = null;
        ClearFieldErrors();
        NotifyChanged();
    }

    /// <summary>
    /// Create a store publishing account from the account form state (platform must be AppleAppStore,
    /// GooglePlay or MicrosoftStore, name non-blank). The optional arguments let the agent set the form then submit in one call.
    /// </summary>
    [SxAgentAction("Create a store publishing account (platform AppleAppStore/GooglePlay/MicrosoftStore, display name, optional allowed project ids; the platform cannot be changed later)", Name = "create-store-account", Domain = "deploycenter-admin", Risk = BrinoRex.AI.Abstractions.BrinoRexToolRiskLevel.Confirmation)]
    public async Task<bool> CreateStoreAccountAsync(string? platform = null, string? name = null, IReadOnlyList<Guid>? allowedProjectIds = null)
    {
        // Clearing the edit target makes a create call never reuse an account that was opened for
        // editing.
        EditingId = null;
        ApplyFormOverrides(platform, name, allowedProjectIds);
        if (!ValidateForm(requirePlatform: true))
        {
            NotifyChanged();
            return false;
        }

        FormPlatform = Platforms.First(p => string.Equals(p, FormPlatform, StringComparison.OrdinalIgnoreCase));
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            DeployCenterApiResult<DeployCenterStoreAccount> result = await apiClient
                .CreateStoreAccountAsync(FormPlatform, FormName.Trim(), FormAllowedProjectIds)
                .ConfigureAwait(false);
            if (!result.Success)
            {
                // On failure the dialog stays open with the entered values so they can be
                // corrected and submitted again.
                ApplyServerErrors(result.Error, result.StatusCode);
                return false;
            }

            FormOpen = false;
            Error = null;
            await ReloadDataAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>
    /// Update the account being edited (opened via begin-edit) from the account form state — display name and allowed
    /// project ids (empty = allow everything; the platform is immutable);
    /// pass an id to open that account for editing first. The optional arguments let the agent set the form then submit in one call.
    /// </summary>
    [SxAgentAction("Update a store account's display name or allowed project ids (the platform is immutable; omitted values keep the current ones)", Name = "update-store-account", Domain = "deploycenter-admin", Risk = BrinoRex.AI.Abstractions.BrinoRexToolRiskLevel.Confirmation)]
    public async Task<bool> UpdateStoreAccountAsync(Guid? id = null, string? name = null, IReadOnlyList<Guid>? allowedProjectIds = null)
    {
        // An id different from the current edit target reopens the form for that account,
        // replacing the form values with the stored ones before the overrides apply; an unknown id
        // stops here with Error already set by BeginEdit.
        if (id is { } targetId && targetId != EditingId && !BeginEdit(targetId))
        {
            return false;
        }

        if (EditingId is not { } editingId)
        {
            Error = "No store account is being edited.";
            NotifyChanged();
            return false;
        }

        // The platform is never overridden on update because it is immutable, so only the name is
        // validated and FormPlatform is not sent to the server.
        ApplyFormOverrides(platform: null, name, allowedProjectIds);
        if (!ValidateForm(requirePlatform: false))
        {
            NotifyChanged();
            return false;
        }

        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            DeployCenterApiResult<DeployCenterStoreAccount> result = await apiClient
                .UpdateStoreAccountAsync(editingId, FormName.Trim(), FormAllowedProjectIds)
                .ConfigureAwait(false);
            if (!result.Success)
            {
                ApplyServerErrors(result.Error, result.StatusCode);
                return false;
            }

            // The edit target is cleared only after the server accepts the change, so a failed
            // update can be retried against the same account.
            FormOpen = false;
            EditingId = null;
            Error = null;
            await ReloadDataAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    [SxAgentAction("Delete a store publishing account together with its stored credentials (irreversible)", Name = "delete-store-account", Domain = "deploycenter-admin", Risk = BrinoRex.AI.Abstractions.BrinoRexToolRiskLevel.Danger)]
    public async Task<bool> DeleteStoreAccountAsync(Guid id)
    {
        // Deletion does not touch the form; if the deleted account is being edited, EditingId
        // still points at it and a later update call will fail on the server.
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            DeployCenterApiResult result = await apiClient.DeleteStoreAccountAsync(id).ConfigureAwait(false);
            if (!result.Success)
            {
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                // A 404 means the account is already gone, so the list is refreshed to drop the
                // stale row while the error message is kept.
                if (result.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    await ReloadDataAsync().ConfigureAwait(false);
                }

                return false;
            }

            await ReloadDataAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Reload the account list and the project directory backing the allowed-projects selection.</summary>
    private async Task ReloadDataAsync()
    {
        DeployCenterApiResult<List<DeployCenterStoreAccount>> accountsResult = await apiClient.ListStoreAccountsAsync().ConfigureAwait(false);
        if (accountsResult.Success && accountsResult.Value is not null)
        {
            Accounts = accountsResult.Value;
        }
        else
        {
            // ??= keeps the first error from this reload and also keeps any error already set by
            // the caller; a failed list leaves the previous Accounts in place instead of clearing
            // them.
            Error ??= DeployCenterApiErrors.ToMessage(accountsResult.Error, accountsResult.StatusCode);
        }

        // Archived projects are included so an account whose allowed ids point at an archived
        // project can still show that project's name.
        DeployCenterApiResult<List<DeployCenterProject>> projectsResult = await apiClient.ListProjectsAsync(includeArchived: true).ConfigureAwait(false);
        if (projectsResult.Success && projectsResult.Value is not null)
        {
            ProjectDirectory = projectsResult.Value;
        }
        else
        {
            Error ??= DeployCenterApiErrors.ToMessage(projectsResult.Error, projectsResult.StatusCode);
        }
    }

    /// <summary>Apply the optional agent arguments over the currently selected form values.</summary>
    private void ApplyFormOverrides(string? platform, string? name, IReadOnlyList<Guid>? allowedProjectIds)
    {
        if (platform is not null)
        {
            FormPlatform = platform;
        }

        if (name is not null)
        {
            FormName = name;
        }

        if (allowedProjectIds is not null)
        {
            FormAllowedProjectIds = allowedProjectIds;
        }
    }

    /// <summary>Validate the account form — name is required, and (when requested) the platform must be one of the supported values.</summary>
    private bool ValidateForm(bool requirePlatform)
    {
        // A name made only of whitespace fails here; on submit the name is trimmed, so "  Main  "
        // is stored as "Main".
        FormNameError = string.IsNullOrWhiteSpace(FormName) ? "Display name is required." : null;
        // The platform check ignores case, so "googleplay" passes; the create call then sends the
        // listed spelling ("GooglePlay").
        FormPlatformError = requirePlatform && !Platforms.Contains(FormPlatform, StringComparer.OrdinalIgnoreCase)
            ? "Platform must be one of: AppleAppStore, GooglePlay, MicrosoftStore."
            : null;
        return FormNameError is null && FormPlatformError is null;
    }

    /// <summary>Apply a failed-submit response — field errors when the server names the offending fields, otherwise one summary message.</summary>
    private void ApplyServerErrors(string? errorBody, System.Net.HttpStatusCode? statusCode)
    {
        IReadOnlyDictionary<string, string> fieldErrors = DeployCenterApiErrors.ParseValidationErrors(errorBody);
        if (fieldErrors.Count > 0)
        {
            // Only the "name" and "platform" keys map to inline errors; if the server names only
            // other fields, their messages are joined into one summary Error so the failure is
            // never silent.
            FormNameError = fieldErrors.GetValueOrDefault("name");
            FormPlatformError = fieldErrors.GetValueOrDefault("platform");
            if (FormNameError is null && FormPlatformError is null)
            {
                Error = string.Join(" ", fieldErrors.Values);
            }
        }
        else
        {
            Error = DeployCenterApiErrors.ToMessage(errorBody, statusCode);
        }
    }

    private void ClearFieldErrors()
    {
        FormPlatformError = null;
        FormNameError = null;
    }

    /// <summary>Render the pure relative-time / not-yet-synced display of a store account row's last-synced timestamp.</summary>
    /// <param name="timestamp">Last-synced timestamp; null when the account has never been synced.</param>
    /// <param name="now">The reference "now" (passed in so the logic stays pure and testable).</param>
    public static DeployCenterStoreSyncRecency RelativeSyncTime(DateTimeOffset? timestamp, DateTimeOffset now)
    {
        if (timestamp is null)
        {
            // The count is unused for the never-synced and just-now keys and is passed as 0.
            return new DeployCenterStoreSyncRecency("DeployCenterAdmin.Stores.Sync.Never", 0);
        }

        // A timestamp later than now gives a negative elapsed time, which falls into the "just
        // now" bucket.
        TimeSpan elapsed = now - timestamp.Value;
        if (elapsed < TimeSpan.FromMinutes(1))
        {
            return new DeployCenterStoreSyncRecency("DeployCenterAdmin.Stores.Sync.JustNow", 0);
        }

        if (elapsed < TimeSpan.FromHours(1))
        {
            // Counts are truncated, not rounded: 59 minutes 50 seconds shows as 59 minutes, and 90
            // minutes falls to the hours bucket as 1.
            return new DeployCenterStoreSyncRecency("DeployCenterAdmin.Stores.Sync.MinutesAgo", (int)elapsed.TotalMinutes);
        }

        if (elapsed < TimeSpan.FromDays(1))
        {
            return new DeployCenterStoreSyncRecency("DeployCenterAdmin.Stores.Sync.HoursAgo", (int)elapsed.TotalHours);
        }

        // Anything from one day up is shown in whole days, e.g. 47 hours is 1 day.
        return new DeployCenterStoreSyncRecency("DeployCenterAdmin.Stores.Sync.DaysAgo", (int)elapsed.TotalDays);
    }
}
