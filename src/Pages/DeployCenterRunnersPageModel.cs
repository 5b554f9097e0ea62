using System.Globalization;
using BrinoRex.AI.Abstractions;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.Blazor.Presentation;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>Page model of the Deploy Center runners page: the fleet, pipeline access lists, registration tokens and VM runner provisioning.</summary>
/// <remarks>
/// Runners register themselves with a registration token; the engine reports their heartbeat,
/// jobs and performance. An access list restricts a runner to some pipelines (null = not
/// enforced, empty = cleared). A token's value is returned once, when it is created. The remote
/// provisioner sets up VM runners from the saved topology: a plan first, then a run whose
/// operation is polled until it ends.
/// </remarks>
[SxAgentRoute("/admin/deploycenter/runners", DisplayName = "Deploy Center Runners")]
[SxAgentObject("Deploy Center Runners", Name = "deployCenterRunners", Description = "Runner fleet, registration token and VM runner provisioning admin page object.")]
public sealed class DeployCenterRunnersPageModel : SxPageModel
{
    /// <summary>The Deploy Center admin domain the page actions are declared against.</summary>
    private const string Domain = "deploycenter-admin";

    /// <summary>How often a running provisioning operation is polled.</summary>
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(500);

    private readonly DeployCenterAdminApiClient apiClient;
    private readonly CancellationTokenSource _disposed = new();
    private IReadOnlyList<DeployCenterRunner> _runners = [];
    private bool _runnersLoaded;
    private bool _tokensLoaded;
    private string? _tokensLoadError;
    private bool _jobsLoaded = true;
    private string? _jobsError;
    private bool _drawerOpen;

    /// <summary>The page toolbar's actions.</summary>
    public enum Action
    {
        Refresh,
    }

    /// <summary>Whether the user may see and use the VM runner provisioning.</summary>
    /// <param name="HasAccess">True once the provisioning configuration could be read; the server refuses it to others.</param>
    public sealed record ProvisioningAccess(bool HasAccess);

    public DeployCenterRunnersPageModel(DeployCenterAdminApiClient apiClient)
    {
        this.apiClient = apiClient;
    }

    // ---- runners ----

    /// <summary>Whether a request is currently running.</summary>
    [SxAgentState("Whether a request is currently running")]
    public bool Busy { get; private set; }

    /// <summary>The older render code's name of <see cref="Busy"/>.</summary>
    [SxAgentIgnore("Alias of Busy")]
    public bool Loading => Busy;

    /// <summary>Error message of the last failed runner list load; null when it succeeded.</summary>
    [SxAgentState("Error message of the last failed runner list load; null when it succeeded")]
    public string? Error { get; private set; }

    /// <summary>Outcome of the last failed runner action (enable, disable, delete); null when none.</summary>
    [SxAgentState("Message of the last failed runner action; null when none")]
    public string? NoticeMessage { get; private set; }

    /// <summary>The older render code's name of <see cref="NoticeMessage"/>.</summary>
    [SxAgentIgnore("Alias of NoticeMessage")]
    public string? Notice => NoticeMessage;

    /// <summary>Text the runner list is filtered by (name, kind, version or a capability value).</summary>
    [SxAgentState("Text the runner list is filtered by (name, kind, version or a capability value)")]
    public string Search { get; set; } = "";

    /// <summary>The runners matching <see cref="Search"/>.</summary>
    [SxAgentState("The runners matching the search (id, name, kind, enabled/online, last seen, slots, active jobs, performance, capabilities, allowed pipelines)")]
    public IReadOnlyList<DeployCenterRunner> Runners => string.IsNullOrWhiteSpace(Search)
        ? _runners
        : _runners.Where(r => new[] { r.Name, r.Kind, r.Version }.Concat(r.Capabilities.Values)
            .Any(text => text?.Contains(Search.Trim(), StringComparison.OrdinalIgnoreCase) == true)).ToList();

    /// <summary>Whether at least one runner is registered.</summary>
    public bool HasLoadedRunners => _runners.Count > 0;

    /// <summary>How many registered runners send a heartbeat.</summary>
    public int OnlineCount => _runners.Count(r => r.IsOnline);

    /// <summary>Loading, failed or ready state of the runner list.</summary>
    [SxAgentIgnore("View state of the runner list")]
    public SxAsyncStatus RunnersState => StateOf(_runnersLoaded, Error);

    /// <summary>Id of the runner last opened; kept after the drawer closes so focus can return to its row.</summary>
    [SxAgentState("Id of the runner last opened in the detail drawer")]
    public Guid? SelectedRunnerId { get; private set; }

    /// <summary>The runner shown in the detail drawer; null while the drawer is closed.</summary>
    [SxAgentState("The runner shown in the detail drawer; null while it is closed")]
    public DeployCenterRunner? SelectedRunner => _drawerOpen ? _runners.FirstOrDefault(r => r.Id == SelectedRunnerId) : null;

    /// <summary>Whether the runner open in the drawer was no longer listed by the last load.</summary>
    [SxAgentState("Whether the runner open in the drawer disappeared from the fleet")]
    public bool SelectedRunnerMissing { get; private set; }

    /// <summary>The older tabbed page's active tab.</summary>
    [SxAgentIgnore("View state of the older tabbed layout")]
    public string ActiveTab { get; set; } = "runners";

    /// <summary>Every pipeline of every project, for access lists and scopes.</summary>
    [SxAgentState("Every pipeline of every project (id, name), for access lists and token scopes")]
    public IReadOnlyList<DeployCenterPipeline> Pipelines { get; private set; } = [];

    /// <summary>A pipeline's name; its id when it is unknown.</summary>
    public string PipelineName(Guid pipelineId)
        => Pipelines.FirstOrDefault(p => p.Id == pipelineId)?.Name ?? pipelineId.ToString();

    /// <summary>"Disabled", "Offline", "Busy" (running a job) or "Idle".</summary>
    public static string StatusOf(DeployCenterRunner runner)
        => !runner.IsEnabled ? "Disabled" : !runner.IsOnline ? "Offline" : runner.ActiveJobs.Count > 0 ? "Busy" : "Idle";

    /// <summary>Whether an access list limits the runner to some pipelines.</summary>
    public static bool IsRestricted(DeployCenterRunner runner) => runner.AllowedPipelines is { Count: > 0 };

    /// <summary>Whether the runner waits for a pipeline scope before it takes jobs.</summary>
    public static bool RequiresPipelineScope(DeployCenterRunner runner) => runner.PipelineScopeRequired;

    /// <summary>The pipelines a runner is limited to; empty when it is not restricted.</summary>
    public static IReadOnlyList<Guid> AllowedPipelinesOf(DeployCenterRunner runner) => runner.EffectiveAllowedPipelines;

    /// <summary>Whether the runner is the engine's own.</summary>
    public static bool IsEmbedded(DeployCenterRunner runner) => runner.Kind == "embedded";

    /// <summary>Whether the runner provisions VM runners instead of running jobs.</summary>
    public static bool IsProvisioner(DeployCenterRunner runner) => runner.Kind == "provisioner";

    /// <summary>Only an offline or disabled runner without running jobs can be deleted, and never the embedded one.</summary>
    public static bool CanDelete(DeployCenterRunner runner)
        => !IsEmbedded(runner) && runner.ActiveJobs.Count == 0 && StatusOf(runner) is "Offline" or "Disabled";

    /// <summary>Reloads the fleet, the tokens, the pipeline catalog and the provisioning configuration.</summary>
    [SxAgentAction("Reload the runners, registration tokens, pipelines and the VM provisioning configuration", Name = "load-runners", Domain = Domain, ReadOnly = true)]
    public async Task LoadAsync()
    {
        Busy = true;
        NotifyChanged();
        try
        {
            await ReloadRunnersAsync().ConfigureAwait(false);
            await ReloadTokensAsync().ConfigureAwait(false);
            await ReloadPipelinesAsync().ConfigureAwait(false);
            await ReloadProvisioningAsync().ConfigureAwait(false);
        }
        finally
        {
            Busy = false;
            NotifyChanged();
        }
    }

    /// <summary>The live page's name of <see cref="LoadAsync"/>.</summary>
    public Task RefreshAsync() => LoadAsync();

    /// <summary>Hides the notice.</summary>
    public void DismissNotice()
    {
        NoticeMessage = null;
        NotifyChanged();
    }

    /// <summary>Hides the missing-runner warning.</summary>
    public void DismissRunnerMissing()
    {
        SelectedRunnerMissing = false;
        NotifyChanged();
    }

    /// <summary>Opens a listed runner in the drawer and loads its jobs; false when it is not listed.</summary>
    [SxAgentAction("Open a runner's details (status, capabilities, performance, active jobs, access list)", Name = "open-runner", Domain = Domain, ReadOnly = true)]
    public bool OpenRunner(Guid runnerId)
    {
        if (_runners.FirstOrDefault(r => r.Id == runnerId) is not { } runner)
        {
            return false;
        }

        SelectedRunnerId = runnerId;
        _drawerOpen = true;
        EditableAllowedPipelines = runner.EffectiveAllowedPipelines.ToList();
        AccessMessage = null;
        NotifyChanged();
        _ = ReloadJobsAsync();
        return true;
    }

    /// <summary>Closes the drawer; <see cref="SelectedRunnerId"/> stays.</summary>
    public void CloseRunner()
    {
        _drawerOpen = false;
        NotifyChanged();
    }

    /// <summary>Closes the drawer unless a request runs; false when it refused, with <see cref="ClosePrompt"/> saying why.</summary>
    public bool CloseDrawer(bool busy)
    {
        if (busy || Busy)
        {
            return false;
        }

        CloseRunner();
        return true;
    }

    /// <summary>Why the drawer cannot close yet.</summary>
    public string ClosePrompt => "Wait until the running request has finished.";

    /// <summary>The running jobs of the runner in the drawer.</summary>
    [SxAgentState("The running jobs of the runner in the drawer (job, pipeline, process id)")]
    public IReadOnlyList<DeployCenterRunnerActiveJob> Jobs { get; private set; } = [];

    /// <summary>Loading, failed or ready state of <see cref="Jobs"/>.</summary>
    [SxAgentIgnore("View state of the job list")]
    public SxAsyncStatus JobsState => StateOf(_jobsLoaded, _jobsError);

    /// <summary>Reloads the jobs of the runner last opened.</summary>
    public async Task ReloadJobsAsync()
    {
        if (SelectedRunnerId is not { } runnerId)
        {
            return;
        }

        _jobsLoaded = false;
        _jobsError = null;
        NotifyChanged();
        var result = await apiClient.ListRunnerJobsAsync(runnerId).ConfigureAwait(false);
        Jobs = result.Value ?? [];
        _jobsError = result.Success ? null : DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
        _jobsLoaded = true;
        NotifyChanged();
    }

    /// <summary>Enables a runner so it takes jobs again.</summary>
    [SxAgentAction("Enable a runner so it takes jobs again", Name = "enable-runner", Domain = Domain, Risk = BrinoRexToolRiskLevel.Operate)]
    public Task EnableRunnerAsync(Guid runnerId)
        => ChangeAsync(() => Plain(apiClient.SetRunnerEnabledAsync(runnerId, true)), error => NoticeMessage = error);

    /// <inheritdoc cref="EnableRunnerAsync(Guid)"/>
    public Task EnableRunnerAsync(DeployCenterRunner runner) => EnableRunnerAsync(runner.Id);

    /// <summary>Disables a runner; it finishes its running jobs but takes no new ones.</summary>
    [SxAgentAction("Disable a runner; it finishes running jobs but takes no new ones", Name = "disable-runner", Domain = Domain, Risk = BrinoRexToolRiskLevel.Operate)]
    public Task DisableRunnerAsync(Guid runnerId)
        => ChangeAsync(() => Plain(apiClient.SetRunnerEnabledAsync(runnerId, false)), error => NoticeMessage = error);

    /// <inheritdoc cref="DisableRunnerAsync(Guid)"/>
    public Task DisableRunnerAsync(DeployCenterRunner runner) => DisableRunnerAsync(runner.Id);

    /// <summary>Deletes a runner's registration; the drawer closes when it showed that runner.</summary>
    [SxAgentAction("Delete an offline or disabled runner's registration", Name = "delete-runner", Domain = Domain, Risk = BrinoRexToolRiskLevel.Destructive)]
    public Task DeleteRunnerAsync(Guid runnerId)
    {
        if (SelectedRunnerId == runnerId)
        {
            _drawerOpen = false;
        }

        return ChangeAsync(() => apiClient.DeleteRunnerAsync(runnerId), error => NoticeMessage = error);
    }

    /// <inheritdoc cref="DeleteRunnerAsync(Guid)"/>
    public Task DeleteRunnerAsync(DeployCenterRunner runner) => DeleteRunnerAsync(runner.Id);

    // ---- pipeline access list ----

    /// <summary>The access list being edited in the drawer; the pipeline multiselect edits it in place.</summary>
    [SxAgentState("Pipeline ids selected in the drawer's access list editor")]
    public List<Guid> EditableAllowedPipelines { get; private set; } = [];

    /// <summary>The older render code's name of <see cref="EditableAllowedPipelines"/>.</summary>
    [SxAgentIgnore("Alias of EditableAllowedPipelines")]
    public List<Guid> AclDraftPipelineIds => EditableAllowedPipelines;

    /// <summary>Error of the last failed access list change; null when it succeeded.</summary>
    [SxAgentState("Error of the last failed access list change; null when it succeeded")]
    public string? AccessMessage { get; private set; }

    /// <summary>Whether the edited access list differs from the runner's.</summary>
    public bool AclDirty => SelectedRunner is { } runner && !EditableAllowedPipelines.ToHashSet().SetEquals(runner.EffectiveAllowedPipelines);

    /// <summary>Replaces the edited access list.</summary>
    public void SetAclDraft(IEnumerable<Guid> pipelineIds)
    {
        EditableAllowedPipelines = pipelineIds.ToList();
        NotifyChanged();
    }

    /// <summary>Saves the edited access list for a runner; an empty list clears the restriction.</summary>
    [SxAgentAction("Save the pipelines a runner may run (empty = no restriction)", Name = "save-runner-access", Domain = Domain, Risk = BrinoRexToolRiskLevel.Operate)]
    public Task SaveRunnerAccessAsync(DeployCenterRunner runner)
        => ChangeAsync(() => Plain(apiClient.UpdateRunnerAccessAsync(runner.Id, EditableAllowedPipelines.ToList())), error => AccessMessage = error);

    /// <summary>Saves the edited access list of the runner in the drawer.</summary>
    public Task SaveAclAsync() => SelectedRunner is { } runner ? SaveRunnerAccessAsync(runner) : Task.CompletedTask;

    /// <summary>Clears a runner's access list, so it may run every pipeline again.</summary>
    [SxAgentAction("Clear a runner's pipeline access list so it may run every pipeline", Name = "clear-runner-access", Domain = Domain, Risk = BrinoRexToolRiskLevel.Destructive)]
    public Task RevokeRunnerAccessAsync(Guid runnerId)
        => ChangeAsync(() => Plain(apiClient.UpdateRunnerAccessAsync(runnerId, [])), error =>
        {
            AccessMessage = error;
            if (error is null && SelectedRunnerId == runnerId)
            {
                EditableAllowedPipelines = [];
            }
        });

    /// <inheritdoc cref="RevokeRunnerAccessAsync(Guid)"/>
    public Task RevokeRunnerAccessAsync(DeployCenterRunner runner) => RevokeRunnerAccessAsync(runner.Id);

    // ---- registration tokens ----

    /// <summary>The registration tokens, revoked ones included.</summary>
    [SxAgentState("Registration tokens (id, name, role, expiry, last use, revoked time); values are never listed")]
    public IReadOnlyList<DeployCenterRunnerToken> Tokens { get; private set; } = [];

    /// <summary>The listed tokens: revoked ones only while <see cref="ShowRevokedTokens"/> is on.</summary>
    [SxAgentIgnore("Filtered view of Tokens")]
    public IReadOnlyList<DeployCenterRunnerToken> VisibleTokens => ShowRevokedTokens ? Tokens : Tokens.Where(t => t.RevokedAt is null).ToList();

    /// <summary>Whether revoked tokens are listed too.</summary>
    [SxAgentState("Whether revoked tokens are listed too")]
    public bool ShowRevokedTokens { get; private set; }

    /// <summary>How many tokens are revoked.</summary>
    public int RevokedTokenCount => Tokens.Count(t => t.RevokedAt is not null);

    /// <summary>Loading, failed or ready state of the token list.</summary>
    [SxAgentIgnore("View state of the token list")]
    public SxAsyncStatus TokensState => StateOf(_tokensLoaded, _tokensLoadError);

    /// <summary>Whether the tokens card can be collapsed.</summary>
    [SxAgentIgnore("View state")]
    public bool TokensCollapsible { get; set; }

    /// <summary>Whether the tokens card is expanded.</summary>
    [SxAgentIgnore("View state")]
    public bool TokensExpanded { get; set; } = true;

    /// <summary>Message of the last failed token revoke; null when none.</summary>
    [SxAgentState("Message of the last failed token revoke; null when none")]
    public string? TokensNoticeMessage { get; private set; }

    /// <summary>Lists revoked tokens too, or not; the loaded list already holds them.</summary>
    public void SetShowRevokedTokens(bool show)
    {
        ShowRevokedTokens = show;
        NotifyChanged();
    }

    /// <summary>Hides the tokens notice.</summary>
    public void DismissTokensNotice()
    {
        TokensNoticeMessage = null;
        NotifyChanged();
    }

    /// <summary>Reloads the token list.</summary>
    public async Task ReloadTokensAsync()
    {
        var result = await apiClient.ListRunnerTokensAsync(includeRevoked: true).ConfigureAwait(false);
        if (result.Success)
        {
            Tokens = result.Value ?? [];
            _tokensLoaded = true;
        }

        _tokensLoadError = result.Success ? null : DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
        NotifyChanged();
    }

    /// <summary>Revokes a registration token; runners that have not registered with it yet can no longer do so.</summary>
    [SxAgentAction("Revoke a runner registration token", Name = "revoke-runner-token", Domain = Domain, Risk = BrinoRexToolRiskLevel.Destructive)]
    public Task RevokeTokenAsync(Guid tokenId)
        => ChangeAsync(() => apiClient.RevokeRunnerTokenAsync(tokenId), error => TokensNoticeMessage = error);

    /// <inheritdoc cref="RevokeTokenAsync(Guid)"/>
    public Task RevokeTokenAsync(DeployCenterRunnerToken token) => RevokeTokenAsync(token.Id);

    /// <summary>Whether the create-token dialog is open; view state.</summary>
    [SxAgentIgnore("Whether the create-token dialog is open; view state")]
    public bool CreateTokenDialogOpen { get; private set; }

    /// <summary>What keeps the token from being created: the form's errors or the server's message.</summary>
    [SxAgentState("Errors of the create-token form; null when none")]
    public string? TokensError { get; private set; }

    /// <summary>Role of the new token: "execution" or "provisioner".</summary>
    [SxAgentState("Role of the new token: 'execution' or 'provisioner'")]
    public string NewTokenRole { get; set; } = "execution";

    /// <summary>Whether the new token is a provisioner token.</summary>
    public bool CreatingProvisioningToken => NewTokenRole == "provisioner";

    /// <summary>Name of the new token; kept until its value is dismissed, for the download's file name.</summary>
    [SxAgentState("Name of the new token")]
    public string NewTokenName { get; set; } = "";

    /// <summary>Error of the name field; null when valid.</summary>
    public string? NewTokenNameError { get; private set; }

    /// <summary>Whether the new execution token never expires.</summary>
    [SxAgentState("Whether the new execution token never expires")]
    public bool NewTokenNeverExpires { get; set; }

    /// <summary>Expiry of the new execution token as entered (yyyy-MM-ddTHH:mm, read as UTC).</summary>
    [SxAgentState("Expiry of the new execution token (yyyy-MM-ddTHH:mm, UTC)")]
    public string NewTokenExpiresAt { get; set; } = "";

    /// <summary>Error of the expiry field; null when valid.</summary>
    public string? NewTokenExpiresAtError { get; private set; }

    /// <summary>Pipelines a runner registered with the new execution token may run; empty = any.</summary>
    [SxAgentState("Pipelines a runner registered with the new execution token may run (empty = any)")]
    public IReadOnlyList<Guid> NewTokenAllowedPipelineIds { get; private set; } = [];

    /// <summary>Error of the pipeline scope; null when valid.</summary>
    public string? NewTokenPipelineScopeError { get; private set; }

    /// <summary>Contracts the new provisioner token may fulfil.</summary>
    [SxAgentState("Contracts the new provisioner token may fulfil")]
    public IReadOnlyList<string> NewTokenAllowedContracts { get; private set; } = [];

    /// <summary>Environments the new provisioner token may provision for.</summary>
    [SxAgentState("Environment ids the new provisioner token may provision for")]
    public IReadOnlyList<Guid> NewTokenAllowedEnvironments { get; private set; } = [];

    /// <summary>Labels (contracts and environments) chosen for the new provisioner token.</summary>
    public int NewTokenProvisionerDone => NewTokenAllowedContracts.Count + NewTokenAllowedEnvironments.Count;

    /// <summary>Error of the provisioner labels; null when valid.</summary>
    public string? CreateTokenLabelsError { get; private set; }

    /// <summary>Whether the form can be sent.</summary>
    public bool CanSubmitToken => !Busy && !string.IsNullOrWhiteSpace(NewTokenName);

    /// <summary>The value of the token just created, shown once; null otherwise.</summary>
    [SxAgentIgnore("The one-time token value is never exposed to agents")]
    public string? CreatedTokenValue { get; private set; }

    /// <summary>Sets the new execution token's pipeline scope.</summary>
    public void SetNewTokenPipelineScope(IEnumerable<Guid> pipelineIds)
    {
        NewTokenAllowedPipelineIds = pipelineIds.ToList();
        NotifyChanged();
    }

    /// <summary>Sets the new provisioner token's contracts.</summary>
    public void SetAllowedContracts(IReadOnlyList<string> contracts)
    {
        NewTokenAllowedContracts = contracts;
        NotifyChanged();
    }

    /// <summary>Sets the new provisioner token's environments.</summary>
    public void SetAllowedEnvironments(IReadOnlyList<Guid> environmentIds)
    {
        NewTokenAllowedEnvironments = environmentIds;
        NotifyChanged();
    }

    /// <summary>Opens the create-token dialog with an empty form.</summary>
    public void BeginCreateToken()
    {
        NewTokenRole = "execution";
        NewTokenName = "";
        NewTokenNeverExpires = false;
        NewTokenExpiresAt = "";
        NewTokenAllowedPipelineIds = [];
        NewTokenAllowedContracts = [];
        NewTokenAllowedEnvironments = [];
        ClearTokenErrors();
        CreateTokenDialogOpen = true;
        NotifyChanged();
    }

    /// <summary>The live page's name of <see cref="BeginCreateToken"/>.</summary>
    public void OpenCreateToken() => BeginCreateToken();

    /// <summary>Closes the create-token dialog without creating a token.</summary>
    public void DismissCreateTokenDialog()
    {
        CreateTokenDialogOpen = false;
        NotifyChanged();
    }

    /// <summary>The older render code's name of <see cref="DismissCreateTokenDialog"/>.</summary>
    public Task CloseTokenDialogAsync()
    {
        DismissCreateTokenDialog();
        return Task.CompletedTask;
    }

    /// <summary>Creates a registration token from the form; on success its value is shown once.</summary>
    [SxAgentAction("Create a runner registration token (execution with an optional expiry and pipeline scope, or provisioner with contracts and environments)", Name = "create-runner-token", Domain = Domain, Risk = BrinoRexToolRiskLevel.Operate)]
    public async Task CreateTokenAsync()
    {
        ClearTokenErrors();
        DateTimeOffset? expiresAt = null;
        NewTokenNameError = string.IsNullOrWhiteSpace(NewTokenName) ? "Name is required." : null;
        if (!CreatingProvisioningToken && !NewTokenNeverExpires)
        {
            if (!DateTimeOffset.TryParse(NewTokenExpiresAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed))
            {
                NewTokenExpiresAtError = "Enter when the token expires, or choose that it never expires.";
            }
            else if (parsed <= DateTimeOffset.UtcNow)
            {
                NewTokenExpiresAtError = "The expiry must be in the future.";
            }
            else
            {
                expiresAt = parsed;
            }
        }

        if (CreatingProvisioningToken)
        {
            CreateTokenLabelsError = NewTokenAllowedContracts.Count == 0 || NewTokenAllowedEnvironments.Count == 0
                ? "A provisioner token needs at least one contract and one environment."
                : NewTokenProvisionerDone > DeployCenterProvisioningPageModel.MaxAllowedLabels
                    ? $"A provisioner token takes at most {DeployCenterProvisioningPageModel.MaxAllowedLabels} contracts and environments together."
                    : null;
        }

        if (JoinTokenErrors() is { } formErrors)
        {
            TokensError = formErrors;
            NotifyChanged();
            return;
        }

        Busy = true;
        NotifyChanged();
        try
        {
            var result = await apiClient.CreateRunnerTokenAsync(
                NewTokenName.Trim(),
                NewTokenRole,
                expiresAt,
                CreatingProvisioningToken || NewTokenAllowedPipelineIds.Count == 0 ? null : NewTokenAllowedPipelineIds,
                CreatingProvisioningToken ? NewTokenAllowedContracts : null,
                CreatingProvisioningToken ? NewTokenAllowedEnvironments : null).ConfigureAwait(false);
            if (!result.Success || result.Value is null)
            {
                var fields = DeployCenterApiErrors.ParseValidationErrors(result.Error);
                NewTokenNameError = fields.GetValueOrDefault("name");
                NewTokenExpiresAtError = fields.GetValueOrDefault("expiresat");
                NewTokenPipelineScopeError = fields.GetValueOrDefault("allowedpipelineids");
                TokensError = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return;
            }

            CreatedTokenValue = result.Value.Value;
            CreateTokenDialogOpen = false;
            await ReloadTokensAsync().ConfigureAwait(false);
        }
        finally
        {
            Busy = false;
            NotifyChanged();
        }
    }

    /// <summary>Forgets the value of the token just created; it cannot be shown again.</summary>
    public void DismissTokenValue()
    {
        CreatedTokenValue = null;
        NewTokenName = "";
        NotifyChanged();
    }

    /// <summary>The older render code's name of <see cref="DismissTokenValue"/>.</summary>
    public Task DismissCreatedTokenAsync()
    {
        DismissTokenValue();
        return Task.CompletedTask;
    }

    private void ClearTokenErrors()
    {
        TokensError = null;
        NewTokenNameError = null;
        NewTokenExpiresAtError = null;
        NewTokenPipelineScopeError = null;
        CreateTokenLabelsError = null;
    }

    private string? JoinTokenErrors()
    {
        var errors = new[] { NewTokenNameError, NewTokenExpiresAtError, NewTokenPipelineScopeError, CreateTokenLabelsError }.OfType<string>().ToList();
        return errors.Count == 0 ? null : string.Join(" ", errors);
    }

    // ---- VM runner provisioning ----

    /// <summary>Whether the user may provision VM runners.</summary>
    [SxAgentState("Whether the user may provision VM runners")]
    public ProvisioningAccess Access { get; private set; } = new(false);

    /// <summary>Name of the remote provisioner (the virtualization host's runner).</summary>
    [SxAgentState("Name of the remote provisioner (the virtualization host's runner)")]
    public string ProvisioningRemoteProvisionerName { get; set; } = "";

    /// <summary>Engine address the provisioned runners register with.</summary>
    [SxAgentState("Engine address the provisioned runners register with")]
    public string ProvisioningEngineBaseUrl { get; set; } = "";

    /// <summary>Address the provisioned runners download their assets from.</summary>
    [SxAgentState("Address the provisioned runners download their assets from")]
    public string ProvisioningHostBaseUrl { get; set; } = "";

    /// <summary>The provisionable VM runners, edited in place.</summary>
    [SxAgentState("The provisionable VM runners (runner and VM name, OS, guest user, CPUs, build CPU limit, memory, slots, pipeline scope)")]
    public IReadOnlyList<DeployCenterRunnerProvisioningTarget> ProvisioningTargets { get; private set; } = [];

    /// <summary>VMs the remote provisioner may use.</summary>
    [SxAgentState("VM names the remote provisioner may use")]
    public IReadOnlyList<string> ProvisioningAllowedVmNames { get; private set; } = [];

    /// <summary>Runner names of the targets the next plan or run covers.</summary>
    [SxAgentState("Runner names of the targets the next plan or run covers")]
    public IReadOnlyList<string> ProvisioningRunTargetNames { get; private set; } = [];

    /// <summary>Whether a provisioning request or run is going on.</summary>
    [SxAgentState("Whether a provisioning request or run is going on")]
    public bool ProvisioningBusy { get; private set; }

    /// <summary>Error of the last provisioning request; null when it succeeded.</summary>
    [SxAgentState("Error of the last provisioning request or run; null when it succeeded")]
    public string? ProvisioningError { get; private set; }

    /// <summary>The last plan built.</summary>
    [SxAgentState("The last provisioning plan (runtime, toolchain and commands per target)")]
    public DeployCenterRunnerProvisioningPlan? ProvisioningPlan { get; private set; }

    /// <summary>The last provisioning run.</summary>
    [SxAgentState("The last provisioning run (status, times, result)")]
    public DeployCenterRunnerProvisioningOperation? ProvisioningOperation { get; private set; }

    /// <summary>What the last finished run did.</summary>
    public DeployCenterRunnerProvisioningRunResult? ProvisioningResult => ProvisioningOperation?.Result;

    /// <summary>Whether the topology can be saved.</summary>
    public bool CanSaveProvisioningConfiguration => !string.IsNullOrWhiteSpace(ProvisioningRemoteProvisionerName);

    /// <summary>Whether a plan can be built or a run started.</summary>
    public bool CanProvisionTargets => ProvisioningRunTargetNames.Count > 0;

    /// <summary>Sets the VMs the remote provisioner may use.</summary>
    public void SetProvisioningAllowedVmNames(IEnumerable<string> vmNames)
    {
        ProvisioningAllowedVmNames = vmNames.ToList();
        NotifyChanged();
    }

    /// <summary>Sets the targets the next plan or run covers.</summary>
    public void SetProvisioningRunTargetNames(IEnumerable<string> runnerNames)
    {
        ProvisioningRunTargetNames = runnerNames.ToList();
        NotifyChanged();
    }

    /// <summary>Sets a target's guest user; blank = the VM's default.</summary>
    public void SetProvisioningTargetGuestUser(string runnerName, string value)
        => EditTarget(runnerName, t => t.GuestUser = string.IsNullOrWhiteSpace(value) ? null : value.Trim());

    /// <summary>Sets a target's VM CPU count; anything but a positive whole number is ignored.</summary>
    public void SetProvisioningTargetVmCpuCount(string runnerName, string value)
        => EditTarget(runnerName, t => t.VmCpuCount = int.TryParse(value, out var n) && n > 0 ? n : t.VmCpuCount);

    /// <summary>Sets a target's build CPU limit, pinned to 0 (no limit) … its VM CPU count.</summary>
    public void SetProvisioningTargetBuildMaxCpu(string runnerName, string value)
        => EditTarget(runnerName, t => t.BuildMaxCpu = int.TryParse(value, out var n) ? Math.Clamp(n, 0, t.VmCpuCount) : 0);

    /// <summary>Sets a target's VM memory; less than 1024 MiB is ignored.</summary>
    public void SetProvisioningTargetVmMemoryMiB(string runnerName, string value)
        => EditTarget(runnerName, t => t.VmMemoryMiB = int.TryParse(value, out var n) && n >= 1024 ? n : t.VmMemoryMiB);

    /// <summary>Sets the pipelines a target's runner may run.</summary>
    public void SetProvisioningTargetScope(string runnerName, IEnumerable<Guid> pipelineIds)
        => EditTarget(runnerName, t => t.AllowedPipelineIds = pipelineIds.ToList());

    /// <summary>Clears the provisioning error.</summary>
    public void DismissProvisioning()
    {
        ProvisioningError = null;
        NotifyChanged();
    }

    /// <summary>Saves the remote provisioner's name, its allowed VMs, the addresses and the targets.</summary>
    [SxAgentAction("Save the remote runner provisioning topology (provisioner name, allowed VMs, addresses, targets)", Name = "save-runner-provisioning", Domain = Domain, Risk = BrinoRexToolRiskLevel.Operate)]
    public Task SaveProvisioningConfigurationAsync()
        => ProvisionAsync(async () =>
        {
            var result = await apiClient.SaveRunnerProvisioningConfigurationAsync(new(
                ProvisioningRemoteProvisionerName, ProvisioningAllowedVmNames, ProvisioningEngineBaseUrl, ProvisioningHostBaseUrl, ProvisioningTargets)).ConfigureAwait(false);
            if (result.Success && result.Value is not null)
            {
                Apply(result.Value);
            }

            return result.Success ? null : DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
        });

    /// <summary>Plans the run of the chosen targets; null addresses take the entered ones.</summary>
    [SxAgentAction("Build the VM runner provisioning plan of the chosen targets", Name = "plan-runner-provisioning", Domain = Domain, ReadOnly = true)]
    public Task BuildRunnerProvisioningPlanAsync(string? engineBaseUrl, string? hostBaseUrl)
        => ProvisionAsync(async () =>
        {
            var result = await apiClient.PlanRunnerProvisioningAsync(Request(engineBaseUrl, hostBaseUrl)).ConfigureAwait(false);
            ProvisioningPlan = result.Value;
            return result.Success ? null : DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
        });

    /// <summary>Runs the provisioning of the chosen targets and follows the operation until it ends.</summary>
    [SxAgentAction("Provision the chosen VM runners and wait for the operation's result", Name = "run-runner-provisioning", Domain = Domain, Risk = BrinoRexToolRiskLevel.High)]
    public Task RunRunnerProvisioningAsync()
        => ProvisionAsync(async () =>
        {
            var result = await apiClient.StartRunnerProvisioningAsync(Request(null, null)).ConfigureAwait(false);
            while (result.Success && result.Value is { Status: not ("Succeeded" or "Failed" or "Canceled") } running)
            {
                ProvisioningOperation = running;
                NotifyChanged();
                await Task.Delay(PollInterval, _disposed.Token).ConfigureAwait(false);
                result = await apiClient.GetRunnerProvisioningOperationAsync(running.Id).ConfigureAwait(false);
            }

            if (!result.Success)
            {
                return DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
            }

            ProvisioningOperation = result.Value;
            // The run issues a registration token per target.
            await ReloadTokensAsync().ConfigureAwait(false);
            return ProvisioningOperation?.Error;
        });

    private DeployCenterRunnerProvisioningRequest Request(string? engineBaseUrl, string? hostBaseUrl)
        => new(engineBaseUrl ?? ProvisioningEngineBaseUrl, hostBaseUrl ?? ProvisioningHostBaseUrl,
            ProvisioningTargets.Where(t => ProvisioningRunTargetNames.Contains(t.RunnerName ?? "")).ToList());

    private void EditTarget(string runnerName, System.Action<DeployCenterRunnerProvisioningTarget> edit)
    {
        foreach (var target in ProvisioningTargets.Where(t => (t.RunnerName ?? "") == runnerName))
        {
            edit(target);
        }

        NotifyChanged();
    }

    private void Apply(DeployCenterRunnerProvisioningConfiguration configuration)
    {
        ProvisioningRemoteProvisionerName = configuration.RemoteProvisionerName;
        ProvisioningAllowedVmNames = configuration.AllowedVmNames;
        ProvisioningEngineBaseUrl = configuration.EngineBaseUrl;
        ProvisioningHostBaseUrl = configuration.HostBaseUrl;
        ProvisioningTargets = configuration.Targets;
        ProvisioningRunTargetNames = ProvisioningRunTargetNames.Where(n => configuration.Targets.Any(t => t.RunnerName == n)).ToList();
    }

    /// <summary>Runs a provisioning request with the provisioning busy flag; the request answers its error or null.</summary>
    private async Task ProvisionAsync(Func<Task<string?>> request)
    {
        ProvisioningBusy = true;
        ProvisioningError = null;
        NotifyChanged();
        try
        {
            ProvisioningError = await request().ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // The page went away while a run was followed.
        }
        finally
        {
            ProvisioningBusy = false;
            NotifyChanged();
        }
    }

    // ---- toolbar ----

    /// <summary>CSS class of a toolbar action.</summary>
    public string ActionClass(Action action) => "sx-dcr-action-" + action.ToString().ToLowerInvariant();

    /// <summary>Whether a toolbar action can run now.</summary>
    public bool CanRun(Action action) => !Busy;

    // ---- loading ----

    private async Task ReloadRunnersAsync()
    {
        var result = await apiClient.ListRunnersAsync().ConfigureAwait(false);
        if (!result.Success)
        {
            Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
            return;
        }

        Error = null;
        _runners = result.Value ?? [];
        _runnersLoaded = true;
        // A runner deleted elsewhere while its drawer is open closes the drawer with a warning.
        SelectedRunnerMissing = _drawerOpen && SelectedRunner is null;
        if (SelectedRunnerMissing)
        {
            _drawerOpen = false;
            SelectedRunnerId = null;
        }
    }

    private async Task ReloadPipelinesAsync()
    {
        var projects = await apiClient.ListProjectsAsync(includeArchived: true).ConfigureAwait(false);
        var pipelineResults = await Task.WhenAll((projects.Value ?? []).Select(p => apiClient.ListPipelinesAsync(p.Id))).ConfigureAwait(false);
        Pipelines = pipelineResults.SelectMany(r => r.Value ?? []).ToList();
    }

    private async Task ReloadProvisioningAsync()
    {
        var result = await apiClient.GetRunnerProvisioningConfigurationAsync().ConfigureAwait(false);
        Access = new(result.Success);
        if (result.Value is { } configuration)
        {
            Apply(configuration);
        }
    }

    /// <summary>Runs a runner or token change, reports its error (null on success) and reloads the fleet and tokens.</summary>
    private async Task ChangeAsync(Func<Task<DeployCenterApiResult>> change, System.Action<string?> report)
    {
        Busy = true;
        NotifyChanged();
        try
        {
            var result = await change().ConfigureAwait(false);
            report(result.Success ? null : DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode));
            await ReloadRunnersAsync().ConfigureAwait(false);
            await ReloadTokensAsync().ConfigureAwait(false);
        }
        finally
        {
            Busy = false;
            NotifyChanged();
        }
    }

    private static async Task<DeployCenterApiResult> Plain<T>(Task<DeployCenterApiResult<T>> call)
    {
        var result = await call.ConfigureAwait(false);
        return new DeployCenterApiResult(result.Success, result.StatusCode, result.Error);
    }

    private static SxAsyncStatus StateOf(bool loaded, string? error)
        => error is not null ? SxAsyncStatus.Failed(error) : loaded ? SxAsyncStatus.Ready : SxAsyncStatus.Loading;

    /// <inheritdoc />
    protected override ValueTask OnInitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken)
    {
        // Fire-and-forget, so the page first renders its loading states.
        _ = LoadAsync();
        return ValueTask.CompletedTask;
    }

    /// <inheritdoc />
    protected override ValueTask DisposeAsyncCore()
    {
        // Stops following a provisioning run.
        _disposed.Cancel();
        return ValueTask.CompletedTask;
    }
}
