using BrinoRex.AI.Abstractions;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.DeployCenter.Admin.Services;
using Microsoft.Extensions.Configuration;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using BrinoRex.Blazor.Presentation;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// Filtering compares against the "D" form of the project id. ApplyQueryProjectFilter normalizes
/// incoming ids to that form so the comparison matches.
/// </summary>
[SxAgentObject(
    "Deploy Center Triggers",
    Name = "deployCenterTriggers",
    Description = "Cross-project pipeline trigger admin page object (webhooks and cron schedules).")]
[SxAgentRoute("/admin/deploycenter/triggers", DisplayName = "Deploy Center Triggers")]
public sealed class DeployCenterTriggersPageModel : SxPageModel
{
    private DeployCenterAdminApiClient _apiClient;
    private const string Domain = "deploycenter-admin";
    private const string DefaultBaseUrl = "";
    private readonly Dictionary<Guid, string> _tokenTails;
    private readonly Dictionary<Guid, List<DeployCenterPipeline>> _pipelinesByProject;
    // Lets one load run at a time, so a reload waits for the unawaited first load instead of
    // filling the maps and rows beside it.
    private readonly SemaphoreSlim _loadGate = new(1, 1);
    private string _projectFilter;
    private string _kindFilter;
    private string _formProjectId;
    private string _formKind;
    private string _formCron;
    private DateTimeOffset? _cronPreviewAt;

    /// <summary>Creates a trigger admin page object bound to the Engine base URL configured server-side.</summary>
    /// <param name="configuration">Application configuration; only its <c>DeployCenter:*</c> base URL keys are read.</param>
    /// <param name="apiClient">Same-origin admin API client used for all requests.</param>
    public DeployCenterTriggersPageModel(IConfiguration configuration, DeployCenterAdminApiClient apiClient)
    {
        this._apiClient = apiClient;
        this._tokenTails = new Dictionary<Guid, string>();
        this._pipelinesByProject = new Dictionary<Guid, List<DeployCenterPipeline>>();
        EngineBaseUrl = ResolveBaseUrl(configuration);
        Triggers = Array.Empty<DeployCenterTriggerRow>();
        ProjectCatalog = Array.Empty<DeployCenterProject>();
        PipelineCatalog = Array.Empty<DeployCenterPipeline>();
        _projectFilter = "";
        _kindFilter = "";
        LoadWarnings = Array.Empty<string>();
        _formProjectId = "";
        FormPipelineId = "";
        _formKind = "Webhook";
        _formCron = "";
        FormDescription = "";
        FormEnabled = true;
        FormSecret = "";
    }

    /// <summary>Engine base URL that relative webhook hook URLs are built on.</summary>
    public string EngineBaseUrl { get; }

    /// <summary>Trigger kinds the form accepts ("Webhook" and "Schedule").</summary>
    public static readonly IReadOnlyList<string> TriggerKinds = new[] { "Webhook", "Schedule" };

    /// <summary>All loaded triggers with project/pipeline names; webhook targets carry only a tail-4 token mask.</summary>
    [SxAgentState("All loaded triggers with project/pipeline names; webhook targets carry only a tail-4 token mask")]
    public IReadOnlyList<DeployCenterTriggerRow> Triggers { get; private set; }

    /// <summary>Projects available for the filter and the create form (id, name, key).</summary>
    [SxAgentState("Projects available for the filter and the create form (id, name, key)")]
    public IReadOnlyList<DeployCenterProject> ProjectCatalog { get; private set; }

    /// <summary>Pipelines of the project currently selected in the trigger form (cascade).</summary>
    [SxAgentState("Pipelines of the project currently selected in the trigger form (cascade)")]
    public IReadOnlyList<DeployCenterPipeline> PipelineCatalog { get; private set; }

    /// <summary>Project filter of the list; a project id or empty for all (client-side, no request).</summary>
    [SxAgentState("Project filter of the list; a project id or empty for all (client-side, no request)")]
    public string ProjectFilter
    {
        get => _projectFilter;
        // The equality check runs before null is coalesced. Assigning null while the filter is ""
        // therefore still stores "" and raises a change notification.
        set { if (_projectFilter == value) { return; } _projectFilter = value ?? ""; NotifyChanged(); }
    }

    /// <summary>Kind filter of the list; 'Webhook', 'Schedule' or empty for all (client-side, no request).</summary>
    [SxAgentState("Kind filter of the list; 'Webhook', 'Schedule' or empty for all (client-side, no request)")]
    public string KindFilter
    {
        get => _kindFilter;
        set { if (_kindFilter == value) { return; } _kindFilter = value ?? ""; NotifyChanged(); }
    }

    /// <summary>Filtered triggers grouped by project and then by pipeline (sorted project name, pipeline name, kind).</summary>
    public IReadOnlyList<DeployCenterTriggerGroup> VisibleGroups =>
        this.Triggers
            .Where(row =>
                (string.IsNullOrEmpty(this.ProjectFilter) || row.ProjectId.ToString("D") == this.ProjectFilter) &&
                (string.IsNullOrEmpty(this.KindFilter) || string.Equals(row.Kind, this.KindFilter, StringComparison.OrdinalIgnoreCase)))
            .GroupBy(row => row.PipelineId)
            .Select(group => new DeployCenterTriggerGroup(group.First().ProjectId, group.First().ProjectName, group.Key, group.First().PipelineName, group
                .OrderBy(row => row.Kind, StringComparer.Ordinal)
                .ThenBy(row => row.UpdatedAt)
                .ToList()))
            .OrderBy(group => group.ProjectName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(group => group.PipelineName, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>Whether a request is currently running.</summary>
    [SxAgentState("Whether a request is currently running")]
    public bool Loading { get; private set; }

    /// <summary>Error message of the last failed request, null when it succeeded.</summary>
    [SxAgentState("Error message of the last failed request, null when it succeeded")]
    public string? Error { get; private set; }

    /// <summary>Pipelines whose triggers could not be loaded during the fan-out (page renders the rest).</summary>
    [SxAgentState("Pipelines whose triggers could not be loaded during the fan-out (page renders the rest)")]
    public IReadOnlyList<string> LoadWarnings { get; private set; }

    /// <summary>Id of the trigger being edited in the form; null when the form is creating a new trigger.</summary>
    [SxAgentState("Id of the trigger being edited in the form; null when the form is creating a new trigger")]
    public Guid? EditingId { get; private set; }

    /// <summary>Whether the trigger dialog is open; view state.</summary>
    [SxAgentIgnore("Whether the trigger dialog is open; view state")]
    public bool FormOpen { get; private set; }

    /// <summary>Project id selected in the trigger form (cascades into the pipeline select).</summary>
    [SxAgentState("Project id selected in the trigger form (cascades into the pipeline select)")]
    public string FormProjectId
    {
        get => _formProjectId;
        set => SetFormProject(value ?? "");
    }

    /// <summary>Pipeline id selected in the trigger form.</summary>
    [SxAgentState("Pipeline id selected in the trigger form")]
    public string FormPipelineId { get; set; }

    /// <summary>Trigger kind selected in the form ('Webhook' or 'Schedule'; immutable when editing).</summary>
    [SxAgentState("Trigger kind selected in the form ('Webhook' or 'Schedule'; immutable when editing)")]
    public string FormKind
    {
        get => _formKind;
        set
        {
            // The kind is normalized to the canonical casing from TriggerKinds. Any unknown or
            // null value falls back to "Webhook", so _formKind is always one of the two kinds.
            _formKind = TriggerKinds.FirstOrDefault(k => string.Equals(k, value, StringComparison.OrdinalIgnoreCase)) ?? TriggerKinds[0];
            // Switching kind changes whether the cron field applies, so the preview and the cron
            // error are recomputed.
            RecomputeCronPreview();
            NotifyChanged();
        }
    }

    /// <summary>Five-field cron expression entered in the form (schedule triggers only).</summary>
    [SxAgentState("Five-field cron expression entered in the form (schedule triggers only)")]
    public string FormCron
    {
        get => _formCron;
        set
        {
            _formCron = value ?? "";
            RecomputeCronPreview();
            NotifyChanged();
        }
    }

    /// <summary>Description entered in the trigger form.</summary>
    [SxAgentState("Description entered in the trigger form")]
    public string FormDescription { get; set; }

    /// <summary>Whether the trigger form's enabled switch is on.</summary>
    [SxAgentState("Whether the trigger form's enabled switch is on")]
    public bool FormEnabled { get; set; }

    /// <summary>Write-only HMAC secret buffer of the form; secret values must never be agent-readable.</summary>
    [SxAgentIgnore("Write-only HMAC secret buffer of the form; secret values must never be agent-readable")]
    public string? FormSecret { get; set; }

    /// <summary>Inline validation error of the form's pipeline select; null when valid.</summary>
    [SxAgentState("Inline validation error of the form's pipeline select; null when valid")]
    public string? FormPipelineError { get; private set; }

    /// <summary>Inline validation error of the form's cron field; null when valid.</summary>
    [SxAgentState("Inline validation error of the form's cron field; null when valid")]
    public string? FormCronError { get; private set; }

    /// <summary>Inline error of the form's secret field mapped from an engine ValidationProblem; null when valid.</summary>
    [SxAgentState("Inline error of the form's secret field mapped from an engine ValidationProblem; null when valid")]
    public string? FormSecretError { get; private set; }

    /// <summary>Client-side preview of the cron expression's next occurrence, null when not applicable.</summary>
    public DateTimeOffset? CronPreviewAt => _cronPreviewAt;

    /// <summary>Client-side preview of the cron expression's next occurrence (local time), null when not applicable.</summary>
    [SxAgentState("Client-side preview of the cron expression's next occurrence (local time), null when not applicable")]
    public string? CronPreview => _cronPreviewAt == null
        ? null
        : _cronPreviewAt.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

    /// <summary>Whether the form currently passes client-side validation and can be saved.</summary>
    public bool CanSaveForm =>
        (EditingId != null || (Guid.TryParse(FormPipelineId, out _) && FormPipelineError == null)) &&
        (!IsScheduleForm || (FormCronError == null && !string.IsNullOrWhiteSpace(FormCron)));

    /// <summary>Whether the form is currently set to the schedule kind.</summary>
    public bool IsScheduleForm => string.Equals(FormKind, "Schedule", StringComparison.OrdinalIgnoreCase);

    /// <summary>One-time full hook URL buffer of the token dialog; cleared when the dialog closes and never persistent agent-readable state.</summary>
    [SxAgentIgnore("One-time full hook URL buffer of the token dialog; cleared when the dialog closes and never persistent agent-readable state")]
    public string? OneTimeHookUrl { get; private set; }

    /// <inheritdoc />
    protected override ValueTask OnInitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken)
    {
        // Loading is started without awaiting, so initialization returns at once. LoadAsync
        // reports its own progress and errors through Loading, Error and NotifyChanged.
        _ = LoadAsync();
        return ValueTask.CompletedTask;
    }

    /// <summary>Reload all pipeline triggers across projects (webhook targets are shown as a tail-4 token mask; full tokens are never readable).</summary>
    [SxAgentAction("Reload all pipeline triggers across projects (webhook targets are shown as a tail-4 token mask; full tokens are never readable)", Name = "load-triggers", Domain = Domain, ReadOnly = true)]
    public async Task LoadAsync()
    {
        await _loadGate.WaitAsync().ConfigureAwait(false);
        Loading = true;
        Error = null;
        NotifyChanged();

        try
        {
            var warnings = new List<string>();
            var projectsResult = await _apiClient.ListProjectsAsync(includeArchived: true).ConfigureAwait(false);
            if (!projectsResult.Success || projectsResult.Value == null)
            {
                Error = DeployCenterApiErrors.ToMessage(projectsResult.Error, projectsResult.StatusCode);
                return;
            }

            ProjectCatalog = projectsResult.Value;
            // Load projects first because each later request depends on their ids. If this fails,
            // the lists keep their previous contents and only Error is set.
            var pipelineFetches = projectsResult.Value
                .Select(async project => (project, result: await _apiClient.ListPipelinesAsync(project.Id).ConfigureAwait(false)))
                .ToArray();
            var pipelineResults = await Task.WhenAll(pipelineFetches).ConfigureAwait(false);

            // Cleared before refilling so projects whose pipeline fetch failed or that disappeared
            // leave no stale pipeline lists behind.
            _pipelinesByProject.Clear();
            var targets = new List<(DeployCenterProject Project, DeployCenterPipeline Pipeline)>();
            foreach (var (project, result) in pipelineResults)
            {
                if (!result.Success || result.Value == null)
                {
                    warnings.Add($"{project.Name}: {DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode)}");
                    continue;
                }

                _pipelinesByProject[project.Id] = result.Value;
                targets.AddRange(result.Value.Select(pipeline => (project, pipeline)));
            }

            // Triggers are fetched in parallel per pipeline. Pipelines of projects that already
            // failed are absent from targets, so they produce no second warning.
            var triggerFetches = targets
                .Select(async pair => (pair.Project, pair.Pipeline, result: await _apiClient.ListPipelineTriggersAsync(pair.Pipeline.Id).ConfigureAwait(false)))
                .ToArray();
            var triggerResults = await Task.WhenAll(triggerFetches).ConfigureAwait(false);

            var rows = new List<DeployCenterTriggerRow>();
            foreach (var (project, pipeline, result) in triggerResults)
            {
                if (!result.Success || result.Value == null)
                {
                    warnings.Add($"{project.Name} / {pipeline.Name}: {DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode)}");
                    continue;
                }

                rows.AddRange(result.Value.Select(trigger => ToRow(trigger, project, pipeline)));
            }

            // The results are published only after both fan-outs finish, so the page never shows a
            // half-built list. Failed pipelines simply contribute no rows.
            Triggers = rows;
            LoadWarnings = warnings;
            // The form's pipeline select is rebuilt from the fresh map, because the selected
            // project's pipelines may have changed.
            RefreshPipelineCatalog();
        }
        finally
        {
            _loadGate.Release();
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Applies a ?projectId= query filter from the navigation context; ignored when the id is not a valid project id.</summary>
    /// <param name="projectId">Project id.</param>
    public void ApplyQueryProjectFilter(string? projectId)
    {
        if (Guid.TryParse(projectId, out var id))
        {
            ProjectFilter = id.ToString("D");
        }
    }

    /// <summary>Opens the trigger form for a new trigger, defaulting to the single project when there is exactly one.</summary>
    public void BeginCreate()
    {
        EditingId = null;
        // With exactly one project it is preselected. Otherwise the user must pick a project
        // before any pipelines appear.
        _formProjectId = ProjectCatalog.Count == 1 ? ProjectCatalog[0].Id.ToString("D") : "";
        FormPipelineId = "";
        _formKind = TriggerKinds[0];
        _formCron = "";
        FormDescription = "";
        FormEnabled = true;
        FormSecret = "";
        ClearFieldErrors();
        RecomputeCronPreview();
        RefreshPipelineCatalog();
        FormOpen = true;
        NotifyChanged();
    }

    /// <summary>Opens the trigger form prefilled from an existing trigger (kind is immutable while editing; the enabled flag mirrors the row).</summary>
    /// <param name="id">Trigger id.</param>
    public bool BeginEdit(Guid id)
    {
        var row = Triggers.FirstOrDefault(t => t.Id == id);
        // Returning false lets UpdateTriggerAsync stop when the requested trigger is not in the
        // loaded list.
        if (row == null) { Error = "Trigger not found."; NotifyChanged(); return false; }

        EditingId = id;
        _formProjectId = row.ProjectId.ToString("D");
        FormPipelineId = row.PipelineId.ToString("D");
        // The kind is normalized the same way as the FormKind setter. It is written to the field
        // directly so no extra notification fires before the form is filled.
        _formKind = TriggerKinds.FirstOrDefault(k => string.Equals(k, row.Kind, StringComparison.OrdinalIgnoreCase)) ?? TriggerKinds[0];
        _formCron = row.CronExpression ?? "";
        FormDescription = row.Description ?? "";
        FormEnabled = row.IsEnabled;
        FormSecret = "";
        ClearFieldErrors();
        RecomputeCronPreview();
        RefreshPipelineCatalog();
        FormOpen = true;
        NotifyChanged();
        return true;
    }

    /// <summary>Closes the trigger form, discarding any unsaved secret input.</summary>
    public void CloseForm()
    {
        FormOpen = false;
        EditingId = null;
        FormSecret = "";
        ClearFieldErrors();
        NotifyChanged();
    }

    /// <summary>Clears the one-time full hook URL buffer once it has been shown or copied.</summary>
    public void DismissOneTimeToken()
    {
        OneTimeHookUrl = null;
        NotifyChanged();
    }

    /// <summary>Create a pipeline trigger (kind 'Webhook' or 'Schedule'; schedule needs a five-field cron expression). For webhooks the result carries the full hook URL exactly once — it can never be read again afterwards.</summary>
    /// <param name="pipelineId">Pipeline the trigger starts; optional, defaults to the form's selected pipeline.</param>
    /// <param name="kind">Trigger kind ('Webhook' or 'Schedule'); optional, defaults to the form's selected kind.</param>
    /// <param name="cron">Five-field cron expression; optional, defaults to the form's cron (schedule triggers only).</param>
    /// <param name="description">Trigger description; optional.</param>
    [SxAgentAction("Create a pipeline trigger (kind 'Webhook' or 'Schedule'; schedule needs a five-field cron expression). For webhooks the result carries the full hook URL exactly once — it can never be read again afterwards", Name = "create-trigger", Domain = Domain, Risk = BrinoRexToolRiskLevel.Moderate)]
    public async Task<DeployCenterTriggerCreatedResult?> CreateTriggerAsync(Guid? pipelineId = null, string? kind = null, string? cron = null, string? description = null)
    {
        // Clearing EditingId makes CanSaveForm and the rest of the form treat this call as a
        // create, even if an edit was in progress.
        EditingId = null;
        if (pipelineId != null) { FormPipelineId = pipelineId.Value.ToString("D"); }
        if (kind != null) { FormKind = kind; }
        if (cron != null) { FormCron = cron; }
        if (description != null) { FormDescription = description; }
        // Only fields passed explicitly override the form. Omitted arguments keep whatever the
        // form already holds.
        if (!ValidateForm(requirePipeline: true)) { NotifyChanged(); return null; }

        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            // The kind is sent lower-cased, empty description and secret are sent as null, and the
            // cron is trimmed and sent only for schedule triggers.
            var result = await _apiClient.CreateTriggerAsync(
                Guid.Parse(FormPipelineId), FormKind.ToLowerInvariant(),
                string.IsNullOrWhiteSpace(FormDescription) ? null : FormDescription,
                string.IsNullOrEmpty(FormSecret) ? null : FormSecret,
                IsScheduleForm ? FormCron.Trim() : null).ConfigureAwait(false);
            if (!result.Success || result.Value == null)
            {
                ApplyServerErrors(result.Error, result.StatusCode);
                return null;
            }

            var created = result.Value;
            // The tail must be stored before LoadAsync, because ToRow reads _tokenTails while
            // rebuilding rows. Without it the new row would show only "…".
            RememberTokenTail(created.Trigger.Id, created.Token);
            // This is the only place the full URL exists on the page. It stays until
            // DismissOneTimeToken clears it.
            OneTimeHookUrl = BuildFullHookUrl(created.HookUrl);
            FormOpen = false;
            FormSecret = "";
            // LoadAsync resets Loading in its own finally, so Loading is false again before this
            // method's finally runs.
            await LoadAsync().ConfigureAwait(false);
            return new DeployCenterTriggerCreatedResult(created.Trigger.Id, created.Trigger.Kind, OneTimeHookUrl);
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Update a pipeline trigger's description, cron expression, enabled flag, or HMAC secret (kind is immutable; an omitted or empty secret keeps the current one).</summary>
    /// <param name="id">Trigger id; optional, defaults to the trigger being edited.</param>
    /// <param name="description">Trigger description; optional.</param>
    /// <param name="cron">Five-field cron expression; optional, defaults to the form's cron (schedule triggers only).</param>
    /// <param name="secret">New HMAC secret; optional, empty keeps the current secret.</param>
    /// <param name="enabled">New enabled flag; optional, defaults to the form's enabled switch.</param>
    [SxAgentAction("Update a pipeline trigger's description, cron expression, enabled flag, or HMAC secret (kind is immutable; an omitted or empty secret keeps the current one)", Name = "update-trigger", Domain = Domain, Risk = BrinoRexToolRiskLevel.Moderate)]
    public async Task<bool> UpdateTriggerAsync(Guid? id = null, string? description = null, string? cron = null, string? secret = null, bool? enabled = null)
    {
        // Naming a different trigger reloads the form from that row through BeginEdit. The
        // explicit arguments are then applied on top of it.
        if (id is { } targetId && targetId != EditingId && !BeginEdit(targetId)) { return false; }
        if (EditingId is not { } editingId) { Error = "No trigger is being edited."; NotifyChanged(); return false; }
        if (description != null) { FormDescription = description; }
        if (cron != null) { FormCron = cron; }
        if (secret != null) { FormSecret = secret; }
        // Unlike the other arguments, enabled is only applied when it has a value, so FormEnabled
        // keeps the row's flag otherwise.
        if (enabled is { } on) { FormEnabled = on; }
        // The pipeline is not revalidated because it cannot change while editing.
        if (!ValidateForm(requirePipeline: false)) { NotifyChanged(); return false; }

        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            // The description is sent as-is, even when empty, while an empty secret becomes null
            // so the current secret is kept.
            var result = await _apiClient.UpdateTriggerAsync(
                editingId,
                FormDescription,
                FormEnabled,
                cronExpression: IsScheduleForm ? FormCron.Trim() : null,
                secret: string.IsNullOrEmpty(FormSecret) ? null : FormSecret).ConfigureAwait(false);
            if (!result.Success)
            {
                ApplyServerErrors(result.Error, result.StatusCode);
                return false;
            }

            FormOpen = false;
            EditingId = null;
            FormSecret = "";
            await LoadAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Enable or disable a pipeline trigger (only the enabled flag changes).</summary>
    /// <param name="id">Target trigger id.</param>
    /// <param name="enabled">Explicit new enabled flag; optional, defaults to the negation of the current flag.</param>
    [SxAgentAction("Enable or disable a pipeline trigger (only the enabled flag changes)", Name = "toggle-trigger", Domain = Domain, Risk = BrinoRexToolRiskLevel.Moderate)]
    public async Task<bool> ToggleTriggerAsync(Guid id, bool? enabled = null)
    {
        var row = Triggers.FirstOrDefault(t => t.Id == id);
        if (row == null) { Error = "Trigger not found."; NotifyChanged(); return false; }

        // Without an explicit value the flag is inverted relative to the loaded row, not the
        // server's current state.
        var newEnabled = enabled ?? !row.IsEnabled;
        Error = null;
        try
        {
            // Null description, cron and secret leave those fields unchanged, so only the enabled
            // flag moves. The casts select the overload taking strings.
            var result = await _apiClient.UpdateTriggerAsync(id, null, newEnabled, (string?)null, (string?)null).ConfigureAwait(false);
            if (!result.Success || result.Value == null)
            {
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return false;
            }

            // The row is patched locally from the server response instead of reloading the whole
            // list. Only IsEnabled and UpdatedAt change.
            Triggers = Triggers
                .Select(t => t.Id != id ? t : t with { IsEnabled = result.Value.IsEnabled, UpdatedAt = result.Value.UpdatedAt })
                .ToList();
            return true;
        }
        finally
        {
            NotifyChanged();
        }
    }

    /// <summary>Rotate a webhook trigger's token: the current hook URL stops working immediately and the result carries the new full hook URL exactly once — it can never be read again afterwards.</summary>
    /// <param name="id">Webhook trigger id.</param>
    [SxAgentAction("Rotate a webhook trigger's token: the current hook URL stops working immediately and the result carries the new full hook URL exactly once — it can never be read again afterwards", Name = "rotate-trigger-token", Domain = Domain, Risk = BrinoRexToolRiskLevel.High)]
    public async Task<string?> RotateTriggerTokenAsync(Guid id)
    {
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            var result = await _apiClient.RotateTriggerTokenAsync(id).ConfigureAwait(false);
            if (!result.Success || result.Value == null)
            {
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return null;
            }

            // The tail is updated before the reload so the refreshed row shows the new token's
            // mask instead of the old one.
            RememberTokenTail(id, result.Value.Token);
            OneTimeHookUrl = BuildFullHookUrl(result.Value.HookUrl);
            await LoadAsync().ConfigureAwait(false);
            return OneTimeHookUrl;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Synchronize an enabled webhook trigger with its configured Git provider using environment settings and encrypted credentials; this registers delivery only and does not start a deployment.</summary>
    /// <param name="id">Webhook trigger id.</param>
    [SxAgentAction("Synchronize an enabled webhook trigger with its configured Git provider using environment settings and encrypted credentials; this registers delivery only and does not start a deployment", Name = "synchronize-provider-webhook", Domain = Domain, Risk = BrinoRexToolRiskLevel.Moderate)]
    public async Task<DeployCenterProviderWebhookSync?> SynchronizeProviderWebhookAsync(Guid id)
    {
        // The request is only sent for triggers present in the loaded list.
        if (Triggers.All(row => row.Id != id))
        {
            Error = "Trigger not found.";
            NotifyChanged();
            return null;
        }

        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            var result = await _apiClient.SynchronizeProviderWebhookAsync(id).ConfigureAwait(false);
            if (!result.Success || result.Value == null)
            {
                var error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                // LoadAsync clears Error at its start, so the message is captured first and
                // reassigned after the reload; otherwise the failure would be lost.
                await LoadAsync().ConfigureAwait(false);
                Error = error;
                return null;
            }

            // On success LastError is cleared and UpdatedAt set to the sync time locally, without
            // a full reload.
            Triggers = Triggers
                .Select(row => row.Id != id ? row : row with { LastError = null, UpdatedAt = result.Value.SynchronizedAt })
                .ToList();
            return result.Value;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }
    /// <summary>Delete a pipeline trigger (webhook URLs and schedules of it stop working permanently).</summary>
    /// <param name="id">Trigger id.</param>
    [SxAgentAction("Delete a pipeline trigger (webhook URLs and schedules of it stop working permanently)", Name = "delete-trigger", Domain = Domain, Risk = BrinoRexToolRiskLevel.High)]
    public async Task<bool> DeleteTriggerAsync(Guid id)
    {
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            var result = await _apiClient.DeleteTriggerAsync(id).ConfigureAwait(false);
            if (!result.Success)
            {
                var error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                // Same order as the sync failure path. The list is reloaded to reflect the server
                // state, and the error is set afterwards so the reload does not erase it.
                await LoadAsync().ConfigureAwait(false);
                Error = error;
                return false;
            }

            // The stored tail is dropped so the map only keeps entries for triggers that may still
            // exist.
            _tokenTails.Remove(id);
            await LoadAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    private void SetFormProject(string projectId)
    {
        // Reselecting the same project keeps the chosen pipeline. Only a real change resets
        // FormPipelineId.
        if (_formProjectId == projectId) { return; }
        _formProjectId = projectId;
        FormPipelineId = "";
        RefreshPipelineCatalog();
        NotifyChanged();
    }

    private void RefreshPipelineCatalog()
    {
        // An unparsable id or a project whose pipelines failed to load yields an empty select, not
        // an error.
        PipelineCatalog = Guid.TryParse(_formProjectId, out var projectId) && _pipelinesByProject.TryGetValue(projectId, out var pipelines)
            ? pipelines
            : new List<DeployCenterPipeline>();
    }

    private DeployCenterTriggerRow ToRow(DeployCenterPipelineTrigger trigger, DeployCenterProject project, DeployCenterPipeline pipeline) =>
        new(Id: trigger.Id, ProjectId: project.Id, ProjectName: project.Name, PipelineId: pipeline.Id, PipelineName: pipeline.Name,
            Kind: trigger.Kind, IsEnabled: trigger.IsEnabled, HasSecret: trigger.HasSecret, CronExpression: trigger.CronExpression,
            NextDueAt: trigger.NextDueAt, LastFiredAt: trigger.LastFiredAt, LastError: trigger.LastError, Description: trigger.Description,
            UpdatedAt: trigger.UpdatedAt, TargetSummary: TargetSummaryOf(trigger));

    private string TargetSummaryOf(DeployCenterPipelineTrigger trigger)
    {
        if (string.Equals(trigger.Kind, "Schedule", StringComparison.OrdinalIgnoreCase))
        {
            return trigger.CronExpression ?? "";
        }

        // Tails are only known for tokens created or rotated through this page instance. Every
        // other webhook shows a bare "…".
        return _tokenTails.TryGetValue(trigger.Id, out var tail) ? $"…{tail}" : "…";
    }

    private void RememberTokenTail(Guid triggerId, string token)
    {
        if (string.IsNullOrEmpty(token)) { return; }
        // Only the last four characters are kept; for example "k9Xa7Qz2" becomes "7Qz2". Tokens of
        // four characters or fewer are kept whole.
        _tokenTails[triggerId] = token.Length > 4 ? token[^4..] : token;
    }

    private string? BuildFullHookUrl(string? hookUrl)
    {
        if (string.IsNullOrWhiteSpace(hookUrl)) { return null; }
        // Absolute http(s) URLs are returned unchanged. Only relative ones are joined onto
        // EngineBaseUrl.
        if (!hookUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !hookUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return string.IsNullOrWhiteSpace(EngineBaseUrl) ? hookUrl : EngineBaseUrl + (hookUrl.StartsWith('/') ? hookUrl : $"/{hookUrl}");
        }

        return hookUrl;
    }

    private void RecomputeCronPreview()
    {
        // The error and preview are reset on every call so a previous invalid value does not
        // linger after the kind or text changes.
        FormCronError = null;
        _cronPreviewAt = null;
        if (!IsScheduleForm || string.IsNullOrWhiteSpace(_formCron)) { return; }

        // The next occurrence is computed from the current UTC time. CronPreview converts it to
        // local time only for display.
        if (DeployCenterCronPreview.TryGetNextOccurrence(_formCron, DateTimeOffset.UtcNow, out var next)) { _cronPreviewAt = next; }
        else { FormCronError = "A valid five-field cron expression (minute hour day month weekday) is required."; }
    }

    private bool ValidateForm(bool requirePipeline)
    {
        FormPipelineError = requirePipeline && !Guid.TryParse(FormPipelineId, out _) ? "Pipeline is required." : null;
        // RecomputeCronPreview clears FormCronError, so the required-field check must come after
        // it or its message would be erased.
        RecomputeCronPreview();
        if (IsScheduleForm && string.IsNullOrWhiteSpace(FormCron))
        {
            FormCronError = "Cron expression is required for schedule triggers.";
        }
        // Secret errors come only from the server, so they are reset here and do not affect the
        // result.
        FormSecretError = null;
        return FormPipelineError == null && FormCronError == null;
    }

    private void ApplyServerErrors(string? errorBody, HttpStatusCode? statusCode)
    {
        var fields = DeployCenterApiErrors.ParseValidationErrors(errorBody);
        if (fields.Count > 0)
        {
            // Cron and secret errors go inline next to their fields. A key that is missing yields
            // null, which also clears an earlier inline error.
            FormCronError = fields.GetValueOrDefault("cronexpression");
            FormSecretError = fields.GetValueOrDefault("secret");
            // Errors for any other field have no inline slot, so they are joined into the
            // page-level Error.
            var others = fields.Where(pair => pair.Key is not ("cronexpression" or "secret")).Select(pair => pair.Value).ToList();
            if (others.Count > 0)
            {
                Error = string.Join(" ", others);
            }
        }
        else
        {
            // Without field errors, the whole response is turned into a single page-level message.
            Error = DeployCenterApiErrors.ToMessage(errorBody, statusCode);
        }
    }

    private void ClearFieldErrors()
    {
        FormPipelineError = null;
        FormCronError = null;
        FormSecretError = null;
    }

    private static string ResolveBaseUrl(IConfiguration configuration)
    {
        // PublicBaseUrl takes precedence over AdminBaseUrl. A trailing slash is trimmed so
        // BuildFullHookUrl can always add exactly one.
        var configured = configuration["DeployCenter:PublicBaseUrl"];
        if (string.IsNullOrWhiteSpace(configured))
        {
            configured = configuration["DeployCenter:AdminBaseUrl"];
        }

        return (string.IsNullOrWhiteSpace(configured) ? DefaultBaseUrl : configured).TrimEnd('/');
    }
}
