using System.Text.Json;
using Microsoft.AspNetCore.Components;

using BrinoRex.AI.Abstractions;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.Blazor;
using BrinoRex.Blazor.Presentation;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>Page model of the Deploy Center project detail: its environments and pipelines.</summary>
/// <remarks>
/// Environments are created within a project; their secrets are write-only (the list only shows
/// secret names and timestamps, values can never be read back). Pipelines
/// link a project to one of its environments via <c>targetEnvironmentId</c>; the engine rejects
/// deleting an environment while a pipeline still targets it and deleting a pipeline that has
/// deployment executions.
/// </remarks>
[SxAgentRoute("/admin/deploycenter/projects/{ProjectId}", DisplayName = "Deploy Center Project Detail")]
[SxAgentObject("Deploy Center Project Detail", Name = "deployCenterProjectDetail", Description = "Deployment project detail admin page object (environments, secrets, pipelines).")]
public sealed class DeployCenterProjectDetailPageModel : SxPageModel
{
    private readonly DeployCenterAdminApiClient _apiClient;

    /// <summary>The Deploy Center admin domain the page actions are declared against.</summary>
    private const string Domain = "deploycenter-admin";

    /// <summary>Tab key of the environments section.</summary>
    public const string EnvironmentsTab = "environments";

    /// <summary>Tab key of the pipelines section.</summary>
    public const string PipelinesTab = "pipelines";

    private string _activeTab;

    public DeployCenterProjectDetailPageModel(DeployCenterAdminApiClient apiClient)
    {
        _apiClient = apiClient;
        Environments = [];
        Pipelines = [];
        _activeTab = EnvironmentsTab;
        EnvName = "";
        EnvKey = "";
        EnvSettingsJson = "";
        SecretNames = [];
        SecretName = "";
        SecretValue = "";
        PipelineName = "";
        PipelineKey = "";
        PipelineEnabled = true;
    }

    /// <summary>The project id from the page URL, set by the page shell.</summary>
    [SxAgentIgnore("Route input: the project id from the page URL, set by the page shell")]
    public Guid ProjectId { get; set; }

    /// <summary>The loaded project (id, name, key, project type, description, active flag); null while loading or when not found.</summary>
    [SxAgentState("The loaded project (id, name, key, project type, description, active flag); null while loading or when not found")]
    public DeployCenterProject? Project { get; private set; }

    /// <summary>Whether the requested project does not exist (HTTP 404) — the page shows a not-found state.</summary>
    [SxAgentState("Whether the requested project does not exist (HTTP 404) — the page shows a not-found state")]
    public bool NotFound { get; private set; }

    /// <summary>The project's environments (id, name, key, non-sensitive settings JSON).</summary>
    [SxAgentState("The project's environments (id, name, key, non-sensitive settings JSON)")]
    public IReadOnlyList<DeployCenterEnvironment> Environments { get; private set; }

    /// <summary>The project's pipelines (id, name, key, target environment id, enabled flag).</summary>
    [SxAgentState("The project's pipelines (id, name, key, target environment id, enabled flag)")]
    public IReadOnlyList<DeployCenterPipeline> Pipelines { get; private set; }

    /// <summary>The active detail tab: 'environments' or 'pipelines'.</summary>
    [SxAgentState("The active detail tab: 'environments' or 'pipelines'")]
    public string ActiveTab
    {
        get => _activeTab;
        set
        {
            // Any value other than the pipelines key, including null or an unknown string, falls
            // back to the environments tab. Change notifications are raised only when the
            // normalized value actually differs.
            var normalized = value == PipelinesTab ? PipelinesTab : EnvironmentsTab;
            if (_activeTab != normalized)
            {
                _activeTab = normalized;
                NotifyChanged();
            }
        }
    }

    /// <summary>Whether a request is currently running.</summary>
    [SxAgentState("Whether a request is currently running")]
    public bool Loading { get; private set; }

    /// <summary>Error message of the last failed request (engine guard messages included), null when it succeeded.</summary>
    [SxAgentState("Error message of the last failed request (engine guard messages included), null when it succeeded")]
    public string? Error { get; private set; }

    /// <summary>Whether a pipeline can be created — a pipeline needs an environment as its target.</summary>
    public bool CanCreatePipeline => Environments.Count > 0;

    /// <summary>Resolves an environment id to its name for display; null/unknown map to an empty dash.</summary>
    public string EnvironmentName(Guid? environmentId)
    {
        // A null id never equals an environment's Guid, so it yields the dash, as does a pipeline
        // whose target environment is no longer in the loaded list.
        return Environments.FirstOrDefault(e => e.Id == environmentId)?.EnvironmentName ?? "—";
    }

    // ---- environment form ----

    /// <summary>Whether the environment dialog is open; view state.</summary>
    [SxAgentIgnore("Whether the environment dialog is open; view state")]
    public bool EnvFormOpen { get; private set; }

    /// <summary>Id of the environment being edited in the form; null when the form is creating a new environment.</summary>
    [SxAgentState("Id of the environment being edited in the form; null when the form is creating a new environment")]
    public Guid? EnvEditingId { get; private set; }

    /// <summary>Name entered in the environment form.</summary>
    [SxAgentState("Name entered in the environment form")]
    public string? EnvName { get; set; }

    /// <summary>Key entered in the environment form.</summary>
    [SxAgentState("Key entered in the environment form")]
    public string? EnvKey { get; set; }

    /// <summary>Non-sensitive plain-text settings JSON in the environment form; sensitive values belong in secrets.</summary>
    [SxAgentState("Non-sensitive plain-text settings JSON in the environment form; sensitive values belong in secrets")]
    public string? EnvSettingsJson { get; set; }

    /// <summary>Inline validation error of the environment form's name field; null when valid.</summary>
    [SxAgentState("Inline validation error of the environment form's name field; null when valid")]
    public string? EnvNameError { get; private set; }

    /// <summary>Inline validation error of the environment form's key field; null when valid.</summary>
    [SxAgentState("Inline validation error of the environment form's key field; null when valid")]
    public string? EnvKeyError { get; private set; }

    /// <summary>Inline validation error of the environment form's settings JSON (must parse as JSON); null when valid.</summary>
    [SxAgentState("Inline validation error of the environment form's settings JSON (must parse as JSON); null when valid")]
    public string? EnvSettingsJsonError { get; private set; }

    /// <summary>Opens the environment dialog in create mode.</summary>
    public void BeginCreateEnvironment()
    {
        EnvEditingId = null;
        EnvName = "";
        EnvKey = "";
        EnvSettingsJson = "";
        ClearEnvErrors();
        EnvFormOpen = true;
        NotifyChanged();
    }

    /// <summary>Opens the environment dialog in edit mode, filled from an environment of the loaded project. Returns false when the environment is unknown.</summary>
    public bool BeginEditEnvironment(Guid environmentId)
    {
        // Only environments of the currently loaded list can be edited. A stale id sets the
        // page-level Error, not a field error, because there is no form to attach it to.
        var target = Environments.FirstOrDefault(e => e.Id == environmentId);
        if (target is null)
        {
            Error = "Environment not found.";
            NotifyChanged();
            return false;
        }
        EnvEditingId = environmentId;
        EnvName = target.EnvironmentName;
        EnvKey = target.EnvironmentKey;
        // Settings JSON may be null on an environment; the form field is kept non-null so
        // validation and the view treat it as blank.
        EnvSettingsJson = target.SettingsJson ?? "";
        ClearEnvErrors();
        EnvFormOpen = true;
        NotifyChanged();
        return true;
    }

    /// <summary>Closes the environment dialog without submitting.</summary>
    public void CloseEnvForm()
    {
        EnvFormOpen = false;
        ClearEnvErrors();
        NotifyChanged();
    }

    /// <summary>Creates an environment for this project (name, key, optional non-sensitive settings JSON; secrets are set separately). Returns true when created.</summary>
    [SxAgentAction("Create an environment for this project (name, key, optional non-sensitive settings JSON; secrets are set separately)", Name = "create-environment", Domain = Domain, Risk = BrinoRexToolRiskLevel.Operate)]
    public async Task<bool> CreateEnvironmentAsync(string? name = null, string? key = null, string? settingsJson = null)
    {
        // Clears edit mode first, so an agent calling create while an edit form is open submits a
        // new environment instead of updating the edited one. The form fields are reused, so
        // omitted arguments take whatever the form currently holds.
        EnvEditingId = null;
        ApplyEnvOverrides(name, key, settingsJson);
        if (!ValidateEnvForm())
        {
            NotifyChanged();
            return false;
        }
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            // Guid.Empty is sent as the id of a new environment; the server response is not read
            // for the created id, the list is reloaded instead. Both texts are trimmed, so
            // surrounding whitespace never reaches the engine.
            var environment = new DeployCenterEnvironment(Guid.Empty, ProjectId, EnvName!.Trim(), EnvKey!.Trim(), NormalizedSettingsJson());
            var result = await _apiClient.CreateEnvironmentAsync(ProjectId, environment).ConfigureAwait(false);
            if (!result.Success)
            {
                // Field validation errors from the server land on the form fields and leave the
                // dialog open; other failures go to the page-level Error.
                ApplyEnvServerErrors(result.Error, result.StatusCode);
                return false;
            }
            // The dialog closes before the reload, so a failed reload still leaves the form closed
            // while Error reports the list failure.
            EnvFormOpen = false;
            await ReloadEnvironmentsAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Updates an environment's name, key, or non-sensitive settings JSON (omitted values keep the current ones). Returns true when updated.</summary>
    [SxAgentAction("Update an environment's name, key, or non-sensitive settings JSON (omitted values keep the current ones)", Name = "update-environment", Domain = Domain, Risk = BrinoRexToolRiskLevel.Operate)]
    public async Task<bool> UpdateEnvironmentAsync(Guid? id = null, string? name = null, string? key = null, string? settingsJson = null)
    {
        // Passing an id switches the form to that environment and refills its fields from the
        // loaded list before the overrides apply. Omitted arguments therefore keep the stored
        // values, or the form values when that environment is already being edited.
        if (id is { } requestedId)
        {
            // When the same environment is already being edited, the form is not refilled, so
            // values the operator typed are kept.
            if (EnvEditingId != requestedId && !BeginEditEnvironment(requestedId))
            {
                return false;
            }
        }
        if (EnvEditingId is not { } environmentId)
        {
            Error = "No environment is being edited.";
            NotifyChanged();
            return false;
        }
        ApplyEnvOverrides(name, key, settingsJson);
        if (!ValidateEnvForm())
        {
            NotifyChanged();
            return false;
        }
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            // The full environment is sent, not just changed fields; keep the override step above
            // so omitted values carry the current ones.
            var environment = new DeployCenterEnvironment(environmentId, ProjectId, EnvName!.Trim(), EnvKey!.Trim(), NormalizedSettingsJson());
            var result = await _apiClient.UpdateEnvironmentAsync(ProjectId, environmentId, environment).ConfigureAwait(false);
            if (!result.Success)
            {
                ApplyEnvServerErrors(result.Error, result.StatusCode);
                return false;
            }
            EnvFormOpen = false;
            // Edit mode is cleared only on success, so a rejected update can be retried with the
            // same target.
            EnvEditingId = null;
            await ReloadEnvironmentsAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Deletes an environment of this project; blocked by the engine while a pipeline still targets it. Returns true when deleted.</summary>
    [SxAgentAction("Delete an environment of this project (blocked by the engine while a pipeline still targets it)", Name = "delete-environment", Domain = Domain, Risk = BrinoRexToolRiskLevel.Destructive)]
    public async Task<bool> DeleteEnvironmentAsync(Guid environmentId)
    {
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            // No local check that a pipeline targets this environment; the engine's rejection
            // message reaches the operator through Error. Pipelines are not reloaded afterwards
            // because a deletable environment has none targeting it.
            var result = await _apiClient.DeleteEnvironmentAsync(ProjectId, environmentId).ConfigureAwait(false);
            if (!result.Success)
            {
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return false;
            }
            await ReloadEnvironmentsAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    // ---- environment secrets ----

    /// <summary>Id of the environment whose secrets dialog is open; null when closed.</summary>
    [SxAgentState("Id of the environment whose secrets dialog is open; null when closed")]
    public Guid? SecretsEnvironmentId { get; private set; }

    /// <summary>Secret names and created/updated timestamps of the opened environment — values are write-only and never readable.</summary>
    [SxAgentState("Secret names and created/updated timestamps of the opened environment — values are write-only and never readable")]
    public IReadOnlyList<DeployCenterEnvironmentSecret> SecretNames { get; private set; }

    /// <summary>Name entered for the secret being saved (1-100 letters, digits, '-', '_' or '.').</summary>
    [SxAgentState("Name entered for the secret being saved (1-100 letters, digits, '-', '_' or '.')")]
    public string? SecretName { get; set; }

    /// <summary>Value entered for the secret being saved — a write-only field, it is never exposed back.</summary>
    [SxAgentIgnore("secret material — write-only input, never an agent-readable state")]
    public string? SecretValue { get; set; }

    /// <summary>Error of the last secret operation, shown inside the secrets dialog; null when it succeeded.</summary>
    [SxAgentState("Error of the last secret operation, shown inside the secrets dialog; null when it succeeded")]
    public string? SecretError { get; private set; }

    /// <summary>Whether the entered secret name overwrites an existing secret — the write endpoint is an upsert.</summary>
    public bool SecretWillOverwrite => SecretNames.Any(s => string.Equals(s.Name, SecretName!.Trim(), StringComparison.Ordinal));

    /// <summary>Opens the secrets dialog of an environment and loads its secret names (values are never readable).</summary>
    [SxAgentAction("Open an environment's secret list (names and timestamps only — secret values are write-only and can never be read)", Name = "list-environment-secrets", Domain = Domain, ReadOnly = true)]
    public async Task OpenSecretsAsync(Guid environmentId)
    {
        // The environment is set before loading so RefreshSecretNamesAsync has a target. The names
        // list is emptied up front so a previously opened environment's secrets never show while
        // the new list loads.
        SecretsEnvironmentId = environmentId;
        SecretNames = Array.Empty<DeployCenterEnvironmentSecret>();
        SecretName = "";
        SecretValue = "";
        SecretError = null;
        NotifyChanged();
        await RefreshSecretNamesAsync().ConfigureAwait(false);
        // Second notification after the list arrives; the first one already rendered the cleared
        // dialog.
        NotifyChanged();
    }

    /// <summary>Closes the secrets dialog.</summary>
    public void CloseSecrets()
    {
        SecretsEnvironmentId = null;
        SecretNames = Array.Empty<DeployCenterEnvironmentSecret>();
        SecretName = "";
        SecretValue = "";
        SecretError = null;
        NotifyChanged();
    }

    /// <summary>Saves a secret by name; saving a name that already exists overwrites its value (the write endpoint is an upsert). Returns true when saved.</summary>
    [SxAgentAction("Set an environment secret by name (write-only: saving a name that already exists overwrites its value)", Name = "set-environment-secret", Domain = Domain, Risk = BrinoRexToolRiskLevel.Destructive)]
    public async Task<bool> SetSecretAsync(string? name = null, string? value = null)
    {
        if (SecretsEnvironmentId is not { } environmentId)
        {
            SecretError = "No environment secrets dialog is open.";
            NotifyChanged();
            return false;
        }
        // Null means "keep the form value" while an empty string overwrites it, which then fails
        // the value check below.
        if (name is not null)
        {
            SecretName = name;
        }
        if (value is not null)
        {
            SecretValue = value;
        }
        // The name is trimmed before validation and before sending, so " db.password " and
        // "db.password" refer to the same secret.
        var trimmedName = SecretName!.Trim();
        if (!IsValidSecretName(trimmedName))
        {
            SecretError = "Secret name must be 1-100 letters, digits, '-', '_' or '.'.";
            NotifyChanged();
            return false;
        }
        // Only an empty value is refused; a value of whitespace is saved as is and never trimmed.
        if (string.IsNullOrEmpty(SecretValue))
        {
            SecretError = "Secret value must not be empty.";
            NotifyChanged();
            return false;
        }
        Loading = true;
        SecretError = null;
        NotifyChanged();
        try
        {
            var result = await _apiClient.SetEnvironmentSecretAsync(environmentId, trimmedName, SecretValue!).ConfigureAwait(false);
            if (!result.Success)
            {
                SecretError = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return false;
            }
            // Name and value are cleared only on success; after a failure both stay so the
            // operator can correct and resend.
            SecretName = "";
            SecretValue = "";
            await RefreshSecretNamesAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Deletes a secret of the opened environment by name; the value can never be read back afterwards. Returns true when deleted.</summary>
    [SxAgentAction("Delete an environment secret by name (irreversible; the value cannot be recovered)", Name = "delete-environment-secret", Domain = Domain, Risk = BrinoRexToolRiskLevel.Destructive)]
    public async Task<bool> DeleteSecretAsync(string name)
    {
        if (SecretsEnvironmentId is not { } environmentId)
        {
            SecretError = "No environment secrets dialog is open.";
            NotifyChanged();
            return false;
        }
        Loading = true;
        SecretError = null;
        NotifyChanged();
        try
        {
            // The name is sent as given, without trimming or format checks; the engine decides
            // whether it exists.
            var result = await _apiClient.DeleteEnvironmentSecretAsync(environmentId, name).ConfigureAwait(false);
            if (!result.Success)
            {
                SecretError = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return false;
            }
            await RefreshSecretNamesAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    // ---- pipeline form ----

    /// <summary>Whether the new-pipeline dialog is open; view state.</summary>
    [SxAgentIgnore("Whether the new-pipeline dialog is open; view state")]
    public bool PipelineFormOpen { get; private set; }

    /// <summary>Name entered in the new-pipeline form.</summary>
    [SxAgentState("Name entered in the new-pipeline form")]
    public string? PipelineName { get; set; }

    /// <summary>Key entered in the new-pipeline form.</summary>
    [SxAgentState("Key entered in the new-pipeline form")]
    public string? PipelineKey { get; set; }

    /// <summary>Target environment id selected in the new-pipeline form; null when none is selected.</summary>
    [SxAgentState("Target environment id selected in the new-pipeline form; null when none is selected")]
    public Guid? PipelineTargetEnvironmentId { get; set; }

    /// <summary>Whether the new pipeline starts enabled (default on).</summary>
    [SxAgentState("Whether the new pipeline starts enabled (default on)")]
    public bool PipelineEnabled { get; set; }

    /// <summary>Inline validation error of the pipeline form's name field; null when valid.</summary>
    [SxAgentState("Inline validation error of the pipeline form's name field; null when valid")]
    public string? PipelineNameError { get; private set; }

    /// <summary>Inline validation error of the pipeline form's key field; null when valid.</summary>
    [SxAgentState("Inline validation error of the pipeline form's key field; null when valid")]
    public string? PipelineKeyError { get; private set; }

    /// <summary>Inline validation error of the pipeline form's target environment; null when valid.</summary>
    [SxAgentState("Inline validation error of the pipeline form's target environment; null when valid")]
    public string? PipelineEnvironmentError { get; private set; }

    /// <summary>Opens the new-pipeline dialog; the first environment of this project is preselected.</summary>
    public void BeginCreatePipeline()
    {
        PipelineName = "";
        PipelineKey = "";
        // Preselects the first environment, or null when there are none; validation then refuses
        // the form, which is why CanCreatePipeline gates the dialog.
        PipelineTargetEnvironmentId = Environments.FirstOrDefault()?.Id;
        PipelineEnabled = true;
        ClearPipelineErrors();
        PipelineFormOpen = true;
        NotifyChanged();
    }

    /// <summary>Closes the new-pipeline dialog without submitting.</summary>
    public void ClosePipelineForm()
    {
        PipelineFormOpen = false;
        ClearPipelineErrors();
        NotifyChanged();
    }

    /// <summary>Creates a pipeline for this project; requires an existing environment that it targets. Returns true when created.</summary>
    [SxAgentAction("Create a pipeline for this project (name, key, target environment id, enabled flag; requires an existing environment)", Name = "create-pipeline", Domain = Domain, Risk = BrinoRexToolRiskLevel.Operate)]
    public async Task<bool> CreatePipelineAsync(string? name = null, string? key = null, Guid? targetEnvironmentId = null, bool? isEnabled = null)
    {
        // Null arguments keep the form values, so an agent can fill only some fields. Unlike the
        // environment form, a target id here replaces the selection only when given.
        if (name is not null)
        {
            PipelineName = name;
        }
        if (key is not null)
        {
            PipelineKey = key;
        }
        if (targetEnvironmentId is not null)
        {
            PipelineTargetEnvironmentId = targetEnvironmentId;
        }
        if (isEnabled is not null)
        {
            PipelineEnabled = isEnabled.Value;
        }
        if (!ValidatePipelineForm())
        {
            NotifyChanged();
            return false;
        }
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            // The target Value is safe here only because validation above proved it is non-null
            // and present in the loaded environments.
            var pipeline = new DeployCenterPipeline(Guid.Empty, ProjectId, PipelineName!.Trim(), PipelineKey!.Trim(), PipelineTargetEnvironmentId!.Value, PipelineEnabled);
            var result = await _apiClient.CreatePipelineAsync(ProjectId, pipeline).ConfigureAwait(false);
            if (!result.Success)
            {
                var fieldErrors = DeployCenterApiErrors.ParseValidationErrors(result.Error);
                if (fieldErrors.Count > 0)
                {
                    // The server is matched on "name" and "key" field keys only; any other field
                    // errors, including about the target, appear together in the page-level Error
                    // when neither of these is present.
                    PipelineNameError = fieldErrors.GetValueOrDefault("name");
                    PipelineKeyError = fieldErrors.GetValueOrDefault("key");
                    if (PipelineNameError is null && PipelineKeyError is null)
                    {
                        Error = string.Join(" ", fieldErrors.Values);
                    }
                }
                else
                {
                    Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                }
                return false;
            }
            PipelineFormOpen = false;
            await ReloadPipelinesAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Deletes a pipeline of this project; blocked by the engine when deployment executions exist for it. Returns true when deleted.</summary>
    [SxAgentAction("Delete a pipeline of this project (blocked by the engine when deployment executions exist for it)", Name = "delete-pipeline", Domain = Domain, Risk = BrinoRexToolRiskLevel.Destructive)]
    public async Task<bool> DeletePipelineAsync(Guid pipelineId)
    {
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            var result = await _apiClient.DeletePipelineAsync(ProjectId, pipelineId).ConfigureAwait(false);
            if (!result.Success)
            {
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return false;
            }
            await ReloadPipelinesAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    // ---- private logic ----

    /// <summary>Lifecycle: loads the project with its environments and pipelines.</summary>
    protected override ValueTask OnInitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken)
    {
        // Fire-and-forget, so initialization returns before the project is loaded; the page first
        // renders with Loading set and empty lists. A faulted LoadAsync here is not observed by
        // this caller.
        _ = LoadAsync();
        return ValueTask.CompletedTask;
    }

    /// <summary>Loads the project (via <c>GetProjectAsync</c>, mapping 404 to the not-found state) and then its environments and pipelines.</summary>
    [SxAgentAction("Reload the project with its environments and pipelines", Name = "load-project", Domain = Domain, ReadOnly = true)]
    public async Task LoadAsync()
    {
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            var result = await _apiClient.GetProjectAsync(ProjectId).ConfigureAwait(false);
            // On failure Project is cleared and the environment and pipeline lists keep whatever
            // they held before; only a 404 switches to the not-found state, and any other status
            // fills Error instead.
            if (!result.Success)
            {
                Project = null;
                // The not-found state is set only from a 404; a later successful load resets it.
                NotFound = result.StatusCode == System.Net.HttpStatusCode.NotFound;
                if (!NotFound)
                {
                    Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                }
                return;
            }
            Project = result.Value;
            NotFound = false;
            // Environments load before pipelines, so the pipeline list can resolve target names
            // through EnvironmentName as soon as it renders. If both reloads fail, the pipeline
            // error overwrites the environment one.
            await ReloadEnvironmentsAsync().ConfigureAwait(false);
            await ReloadPipelinesAsync().ConfigureAwait(false);
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    private async Task ReloadEnvironmentsAsync()
    {
        var result = await _apiClient.ListEnvironmentsAsync(ProjectId).ConfigureAwait(false);
        // A failed or empty reload keeps the previous list rather than clearing it, so the page
        // keeps showing the last known environments next to the error.
        if (result.Success && result.Value is not null)
        {
            Environments = result.Value;
        }
        else
        {
            // This can overwrite Error after a create or update has already succeeded; the action
            // still returns true while the banner shows the reload failure.
            Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
        }
    }

    private async Task ReloadPipelinesAsync()
    {
        var result = await _apiClient.ListPipelinesAsync(ProjectId).ConfigureAwait(false);
        if (result.Success && result.Value is not null)
        {
            Pipelines = result.Value;
        }
        else
        {
            Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
        }
    }

    private async Task RefreshSecretNamesAsync()
    {
        if (SecretsEnvironmentId is not { } environmentId)
        {
            return;
        }
        var result = await _apiClient.ListEnvironmentSecretsAsync(environmentId).ConfigureAwait(false);
        // A late answer for an environment whose dialog was closed or replaced meanwhile is dropped.
        if (SecretsEnvironmentId != environmentId)
        {
            return;
        }
        // On failure SecretNames keeps its previous contents; right after OpenSecretsAsync that is
        // the empty array it set, so no names from another environment can show.
        if (result.Success && result.Value is not null)
        {
            SecretNames = result.Value;
        }
        else
        {
            SecretError = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
        }
    }

    /// <summary>
    /// Null leaves the form field untouched; an empty string overwrites it, so an agent can clear
    /// settings by passing "".
    /// </summary>
    private void ApplyEnvOverrides(string? name, string? key, string? settingsJson)
    {
        if (name is not null)
        {
            EnvName = name;
        }
        if (key is not null)
        {
            EnvKey = key;
        }
        if (settingsJson is not null)
        {
            EnvSettingsJson = settingsJson;
        }
    }

    private bool ValidateEnvForm()
    {
        // Whitespace-only name or key counts as missing, matching the trim applied before sending.
        EnvNameError = string.IsNullOrWhiteSpace(EnvName) ? "Environment name is required." : null;
        EnvKeyError = string.IsNullOrWhiteSpace(EnvKey) ? "Environment key is required." : null;
        EnvSettingsJsonError = null;
        if (!string.IsNullOrWhiteSpace(EnvSettingsJson))
        {
            try
            {
                // The parse result is discarded; only well-formedness is checked. Any JSON value
                // passes, so "5" or "[]" is accepted as well as an object.
                using var document = JsonDocument.Parse(EnvSettingsJson);
            }
            catch (JsonException ex)
            {
                EnvSettingsJsonError = "Settings must be valid JSON: " + ex.Message;
            }
        }
        return EnvNameError is null && EnvKeyError is null && EnvSettingsJsonError is null;
    }

    private void ApplyEnvServerErrors(string? errorBody, System.Net.HttpStatusCode? statusCode)
    {
        var fieldErrors = DeployCenterApiErrors.ParseValidationErrors(errorBody);
        if (fieldErrors.Count > 0)
        {
            // The server may report environment fields under either a prefixed or a plain key;
            // both are checked, prefixed first.
            EnvNameError = fieldErrors.GetValueOrDefault("environmentname") ?? fieldErrors.GetValueOrDefault("name");
            EnvKeyError = fieldErrors.GetValueOrDefault("environmentkey") ?? fieldErrors.GetValueOrDefault("key");
            // Field errors that map to neither input would otherwise be lost, so they are joined
            // into the page-level Error.
            if (EnvNameError is null && EnvKeyError is null)
            {
                Error = string.Join(" ", fieldErrors.Values);
            }
            return;
        }
        Error = DeployCenterApiErrors.ToMessage(errorBody, statusCode);
    }

    /// <summary>The entered settings JSON, or null when blank (the argument is optional and nullable).</summary>
    private string? NormalizedSettingsJson()
    {
        // Blank or whitespace-only settings are sent as null rather than as empty text. Non-blank
        // text is sent untrimmed, exactly as entered.
        return string.IsNullOrWhiteSpace(EnvSettingsJson) ? null : EnvSettingsJson;
    }

    private bool ValidatePipelineForm()
    {
        PipelineNameError = string.IsNullOrWhiteSpace(PipelineName) ? "Name is required." : null;
        PipelineKeyError = string.IsNullOrWhiteSpace(PipelineKey) ? "Key is required." : null;
        // The target must be in the currently loaded environment list, so an id from another
        // project or a deleted environment is refused before any request.
        PipelineEnvironmentError = PipelineTargetEnvironmentId is not { } target || Environments.All(e => e.Id != target)
            ? "A target environment is required." : null;
        return PipelineNameError is null && PipelineKeyError is null && PipelineEnvironmentError is null;
    }

    private void ClearEnvErrors()
    {
        EnvNameError = null;
        EnvKeyError = null;
        EnvSettingsJsonError = null;
    }

    private void ClearPipelineErrors()
    {
        PipelineNameError = null;
        PipelineKeyError = null;
        PipelineEnvironmentError = null;
    }

    /// <summary>
    /// Accepts 1-100 letters, digits, '-', '_' or '.'.
    /// Used for secret names; an invalid name is refused before any request.
    /// </summary>
    internal static bool IsValidSecretName(string name)
    {
        // char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII.
        // Whitespace-only input fails the first check; the length limit counts UTF-16 chars.
        // Example: "api.key_2" passes, "api key" and a 101-char name fail.
        return !string.IsNullOrWhiteSpace(name) && name.Length <= 100
            && name.All(c => char.IsLetterOrDigit(c) || c is '-' or '.' or '_');
    }
}
