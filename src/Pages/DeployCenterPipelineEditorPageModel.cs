using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using BrinoRex.AI.Abstractions;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.Blazor.Presentation;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// Pipeline editor page object: the pipeline's basic info, its job graph (an edit buffer saved as a
/// whole) and its steps (each job's steps, edited in a buffer of dirty steps), YAML export and
/// import, and the unsaved-changes guard.
/// </summary>
[SxAgentRoute("/admin/deploycenter/pipelines/{PipelineId}", DisplayName = "Deploy Center Pipeline Editor")]
[SxAgentObject("Deploy Center Pipeline Editor", Name = "deployCenterPipelineEditor", Description = "Pipeline editor: basic info, job graph, steps, step templates and YAML.")]
public sealed class DeployCenterPipelineEditorPageModel : SxPageModel
{
    /// <summary>Capability domain id.</summary>
    private const string Domain = "deploycenter-admin";

    /// <summary>Step handler types, in display order.</summary>
    public static readonly IReadOnlyList<string> HandlerTypeCatalog = ["mock", "shell", "http", "docker", "ssh", "manual.approval"];

    /// <summary>Operators of a runner requirement; "exists" takes no value.</summary>
    public static readonly IReadOnlyList<string> RequirementOps = ["equals", "notEquals", "in", "exists"];

    private static readonly Regex JobKeyPattern = new("^[a-z0-9][a-z0-9_-]{0,62}$");

    private readonly DeployCenterAdminApiClient _apiClient;
    private List<DeployCenterGraphJob> _jobs = [];
    private List<DeployCenterGraphJob> _savedJobs = [];
    // Job key the server knows (on its steps) → the job's key in the buffer, for jobs renamed since the last save.
    private readonly Dictionary<string, string> _renames = new(StringComparer.Ordinal);
    private List<DeployCenterPipelineStep> _steps = [];
    private readonly Dictionary<Guid, DeployCenterPipelineStep> _dirtySteps = [];
    private DeployCenterPipelineStep? _deleteStepTarget;
    private string _jobKeyText = "";
    private string _newJobKey = "";

    /// <summary>Creates the page object.</summary>
    public DeployCenterPipelineEditorPageModel(DeployCenterAdminApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    /// <summary>Pipeline id from the route.</summary>
    [SxAgentIgnore("Route input: the edited pipeline's id")]
    public Guid PipelineId { get; set; }

    /// <summary>Project id from the <c>?projectId=</c> query, when the caller named one.</summary>
    [SxAgentIgnore("Route input: the project the editor was opened from")]
    public Guid? ProjectIdHint { get; set; }

    /// <summary>The edited pipeline; null until loaded or when not found.</summary>
    [SxAgentState("The edited pipeline (name, key, target environment, enabled)")]
    public DeployCenterPipeline? Pipeline { get; private set; }

    /// <summary>The environments of the pipeline's project.</summary>
    [SxAgentState("Environments of the pipeline's project")]
    public IReadOnlyList<DeployCenterEnvironment> Environments { get; private set; } = [];

    /// <summary>The step templates that can be applied to a step.</summary>
    [SxAgentState("Step templates that can be applied to the selected step")]
    public IReadOnlyList<DeployCenterStepTemplate> Templates { get; private set; } = [];

    /// <summary>Name of the pipeline's target environment, null when unknown.</summary>
    public string? TargetEnvironmentName => Environments.FirstOrDefault(e => e.Id == Pipeline?.TargetEnvironmentId)?.EnvironmentName;

    /// <summary>Whether the load is running.</summary>
    [SxAgentState("Whether the editor is loading")]
    public bool Loading { get; private set; }

    /// <summary>Whether the pipeline does not exist.</summary>
    [SxAgentState("Whether the pipeline was not found")]
    public bool NotFound { get; private set; }

    /// <summary>Error message of the last failed request, null when it succeeded.</summary>
    [SxAgentState("Error message of the last failed request, null when it succeeded")]
    public string? Error { get; private set; }

    /// <summary>Whether a save, delete, export or import request is running.</summary>
    [SxAgentState("Whether a save, delete, export or import is running")]
    public bool Saving { get; private set; }

    /// <summary>Whether the placeholder hint was dismissed.</summary>
    [SxAgentIgnore("View state of the placeholder hint")]
    public bool PlaceholderHintDismissed { get; private set; }

    // ── Basic info dialog ──

    /// <summary>Whether the basic-info dialog is open.</summary>
    [SxAgentIgnore("Whether the basic-info dialog is open; view state")]
    public bool IsPipelineDialogOpen { get; private set; }

    /// <summary>Name entered in the basic-info dialog.</summary>
    [SxAgentState("Pipeline name entered in the basic-info dialog")]
    public string EditPipelineName { get; set; } = "";

    /// <summary>Key entered in the basic-info dialog.</summary>
    [SxAgentState("Pipeline key entered in the basic-info dialog")]
    public string EditPipelineKey { get; set; } = "";

    /// <summary>Target environment chosen in the basic-info dialog.</summary>
    [SxAgentState("Target environment chosen in the basic-info dialog")]
    public Guid? EditTargetEnvironmentId { get; set; }

    /// <summary>Enabled flag in the basic-info dialog.</summary>
    [SxAgentState("Enabled flag in the basic-info dialog")]
    public bool EditPipelineEnabled { get; set; }

    /// <summary>Whether the basic-info dialog can be saved: name, key and an environment of the project.</summary>
    public bool CanSavePipeline => !string.IsNullOrWhiteSpace(EditPipelineName) && !string.IsNullOrWhiteSpace(EditPipelineKey)
        && Environments.Any(e => e.Id == EditTargetEnvironmentId);

    // ── Job graph ──

    /// <summary>The jobs of the graph edit buffer.</summary>
    [SxAgentState("Jobs of the graph edit buffer (key, name, dependencies, requirements, artifact inputs, timeout, retry, priority, preferred labels)")]
    public IReadOnlyList<DeployCenterGraphJob> Jobs => _jobs;

    /// <summary>Key of the selected job.</summary>
    [SxAgentState("Key of the selected job")]
    public string? SelectedJobKey { get; private set; }

    /// <summary>Whether the graph buffer differs from the saved graph.</summary>
    [SxAgentState("Whether the job graph has unsaved changes")]
    public bool GraphDirty { get; private set; }

    /// <summary>Server errors of the last graph save, by job key.</summary>
    [SxAgentState("Server validation errors of the last graph save, by job key")]
    public IReadOnlyDictionary<string, string> GraphFieldErrors { get; private set; } = new Dictionary<string, string>();

    /// <summary>Why the last dependency edge was refused; null when none was.</summary>
    [SxAgentState("Why the last dependency edge was refused (it would close a cycle)")]
    public string? EdgeNotice { get; private set; }

    /// <summary>The keys of the jobs on a dependency cycle of the buffer.</summary>
    public IReadOnlyCollection<string> CycleKeys => FindCycle();

    /// <summary>The cycle of the buffer as text, null when the graph has none.</summary>
    [SxAgentState("The dependency cycle of the graph buffer, null when there is none")]
    public string? CycleError => CycleKeys is { Count: > 0 } cycle ? string.Join(" → ", cycle) : null;

    /// <summary>Whether the graph band is collapsed.</summary>
    [SxAgentIgnore("View state of the graph band")]
    public bool GraphPreviewCollapsed { get; private set; }

    /// <summary>Whether the user has toggled the graph band.</summary>
    [SxAgentIgnore("View state of the graph band")]
    public bool GraphPreviewUserToggled { get; private set; }

    // ── New / delete job ──

    /// <summary>Whether the new-job dialog is open.</summary>
    [SxAgentIgnore("Whether the new-job dialog is open; view state")]
    public bool IsNewJobDialogOpen { get; private set; }

    /// <summary>Name entered for the new job.</summary>
    public string NewJobName { get; set; } = "";

    /// <summary>Key entered for the new job.</summary>
    public string NewJobKey
    {
        get => _newJobKey;
        set
        {
            _newJobKey = value;
            NewJobKeyError = value.Length == 0 ? null : KeyError(value, null);
        }
    }

    /// <summary>"duplicate" or "invalid" for the new job's key; null when it is usable or empty.</summary>
    public string? NewJobKeyError { get; private set; }

    /// <summary>Template of the new job: "blank", or "fanin" (depends on every job nothing depends on yet).</summary>
    public string NewJobTemplate { get; set; } = "blank";

    /// <summary>Whether the new job can be added.</summary>
    public bool CanAddJob => !string.IsNullOrWhiteSpace(NewJobName) && NewJobKey.Length > 0 && NewJobKeyError is null;

    /// <summary>Whether the delete-job dialog is open.</summary>
    [SxAgentIgnore("Whether the delete-job dialog is open; view state")]
    public bool IsDeleteJobDialogOpen { get; set; }

    /// <summary>Key of the job the delete dialog asks about.</summary>
    public string? DeleteJobTargetName { get; set; }

    // ── Selected job settings ──

    private DeployCenterGraphJob? SelectedJob => _jobs.FirstOrDefault(j => j.Key == SelectedJobKey);

    /// <summary>Name of the selected job.</summary>
    public string JobName
    {
        get => SelectedJob?.Name ?? "";
        set => UpdateSelectedJob(j => j with { Name = value });
    }

    /// <summary>Key of the selected job as typed; it renames the job once it is valid and unique.</summary>
    public string JobKey
    {
        get => _jobKeyText;
        set
        {
            _jobKeyText = value;
            JobKeyError = SelectedJobKey is null ? null : KeyError(value, SelectedJobKey);
            if (JobKeyError is null && SelectedJobKey is { } oldKey && oldKey != value)
            {
                RenameJob(oldKey, value);
            }

            NotifyChanged();
        }
    }

    /// <summary>"duplicate" or "invalid" for the typed job key; null when it is in use.</summary>
    public string? JobKeyError { get; private set; }

    /// <summary>The jobs the selected job may depend on.</summary>
    public IReadOnlyList<string> DependsOnCandidates => _jobs.Where(j => j.Key != SelectedJobKey).Select(j => j.Key).ToList();

    /// <summary>The jobs the selected job depends on.</summary>
    public IReadOnlyList<string> JobDependsOn => SelectedJob?.DependsOn ?? [];

    /// <summary>The runner requirements of the selected job.</summary>
    public IReadOnlyList<DeployCenterGraphRequirement> JobRequirements => SelectedJob?.Requirements ?? [];

    /// <summary>The jobs upstream of the selected job, whose artifacts it may take.</summary>
    public IReadOnlyCollection<string> ArtifactInputCandidates => SelectedJobKey is { } key ? Upstream(key) : [];

    /// <summary>The artifact inputs of the selected job.</summary>
    public IReadOnlyList<DeployCenterGraphArtifactInput> JobArtifactInputs => SelectedJob?.ArtifactInputs ?? [];

    /// <summary>Timeout of the selected job in minutes.</summary>
    public int? JobTimeoutMinutes
    {
        get => SelectedJob?.TimeoutMinutes;
        set => UpdateSelectedJob(j => j with { TimeoutMinutes = value });
    }

    /// <summary>Whether the selected job is retried when its runner is lost.</summary>
    public bool JobRetryOnRunnerLoss
    {
        get => SelectedJob?.RetryOnRunnerLoss ?? false;
        set => UpdateSelectedJob(j => j with { RetryOnRunnerLoss = value });
    }

    /// <summary>Scheduling priority of the selected job.</summary>
    public int JobPriority
    {
        get => SelectedJob?.Priority ?? 0;
        set => UpdateSelectedJob(j => j with { Priority = value });
    }

    /// <summary>Preferred runner labels of the selected job, comma or space separated.</summary>
    public string JobPreferredLabelsText
    {
        get => string.Join(", ", SelectedJob?.PreferredLabels ?? []);
        set => UpdateSelectedJob(j => j with { PreferredLabels = value.Split([',', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) });
    }

    // ── Steps ──

    /// <summary>The steps of the selected job, in order, with their unsaved edits.</summary>
    [SxAgentState("Steps of the selected job in order (name, handler, config, assertions, timeout, template link), unsaved edits included")]
    public IReadOnlyList<DeployCenterPipelineStep> StepsOfSelectedJob => _steps
        .Where(s => CurrentKey(s.JobKey) == SelectedJobKey).Select(s => _dirtySteps.GetValueOrDefault(s.Id, s)).OrderBy(s => s.Order).ToList();

    /// <summary>Id of the selected step.</summary>
    [SxAgentState("Id of the selected step")]
    public Guid? SelectedStepId { get; private set; }

    /// <summary>How many steps a job of the buffer has.</summary>
    public int StepCount(string jobKey) => _steps.Count(s => CurrentKey(s.JobKey) == jobKey);

    /// <summary>The selected step with its unsaved edits.</summary>
    public DeployCenterPipelineStep? SelectedStep => SelectedStepId is { } id && _steps.FirstOrDefault(s => s.Id == id) is { } step
        ? _dirtySteps.GetValueOrDefault(id, step)
        : null;

    /// <summary>Whether any step has unsaved edits.</summary>
    [SxAgentState("Whether any step has unsaved edits")]
    public bool IsDirty => _dirtySteps.Count > 0;

    /// <summary>Whether a step is marked as edited and not saved.</summary>
    public bool IsStepDirty(Guid stepId) => _dirtySteps.ContainsKey(stepId);

    /// <summary>Whether the selected job has steps besides the selected one (a manual approval must stand alone).</summary>
    public bool SelectedJobHasOtherSteps => StepsOfSelectedJob.Any(s => s.Id != SelectedStepId);

    /// <summary>Name of the selected step.</summary>
    public string StepName
    {
        get => SelectedStep?.Name ?? "";
        set => UpdateSelectedStep(s => s with { Name = value });
    }

    /// <summary>Handler type of the selected step.</summary>
    public string HandlerType
    {
        get => SelectedStep?.HandlerType ?? "mock";
        set => UpdateSelectedStep(s => s with { HandlerType = value });
    }

    /// <summary>Handler configuration JSON of the selected step.</summary>
    public string HandlerConfigJson
    {
        get => SelectedStep?.HandlerConfigJson ?? "";
        set => UpdateSelectedStep(s => s with { HandlerConfigJson = value ?? "" });
    }

    /// <summary>Assertions JSON of the selected step.</summary>
    public string AssertionsJson
    {
        get => SelectedStep?.AssertionsJson ?? "";
        set => UpdateSelectedStep(s => s with { AssertionsJson = value ?? "" });
    }

    /// <summary>Timeout of the selected step in minutes.</summary>
    public int? TimeoutMinutes
    {
        get => SelectedStep?.TimeoutMinutes;
        set => UpdateSelectedStep(s => s with { TimeoutMinutes = value });
    }

    /// <summary>Whether the selected step's handler configuration is valid JSON.</summary>
    public bool HandlerConfigJsonValid => IsJson(HandlerConfigJson);

    /// <summary>Whether the selected step's assertions are valid JSON.</summary>
    public bool AssertionsJsonValid => IsJson(AssertionsJson);

    /// <summary>Whether the edited steps can be saved: each has a name and valid JSON.</summary>
    public bool CanSaveStep => IsDirty && _dirtySteps.Values.All(s => !string.IsNullOrWhiteSpace(s.Name) && IsJson(s.HandlerConfigJson) && IsJson(s.AssertionsJson));

    /// <summary>Key of the step template chosen for the selected step.</summary>
    public string? SelectedTemplateKey { get; set; }

    /// <summary>Version of the template last applied to the selected step.</summary>
    public int? AppliedTemplateVersion { get; private set; }

    /// <summary>Whether the delete-step dialog is open.</summary>
    public bool IsDeleteStepDialogOpen => _deleteStepTarget is not null;

    // ── Leave guard ──

    /// <summary>Whether a navigation away waits for the user's answer.</summary>
    public bool PendingLeave { get; private set; }

    /// <summary>Whether the unsaved-changes dialog is open.</summary>
    public bool IsLeaveDialogOpen { get; private set; }

    // ── YAML ──

    /// <summary>Whether the YAML dialog is open.</summary>
    public bool IsYamlDialogOpen { get; private set; }

    /// <summary>Whether the YAML dialog imports (else it exports).</summary>
    public bool YamlDialogImportMode { get; private set; }

    /// <summary>YAML pasted for import.</summary>
    public string YamlImportText { get; set; } = "";

    /// <summary>Errors of the last import, by key.</summary>
    [SxAgentState("Errors of the last YAML import, by key")]
    public IReadOnlyDictionary<string, string[]> YamlImportErrors { get; private set; } = new Dictionary<string, string[]>();

    /// <summary>The exported YAML, null while it is being made.</summary>
    [SxAgentState("The exported pipeline YAML")]
    public string? ExportedYaml { get; private set; }

    /// <inheritdoc />
    protected override ValueTask OnInitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken)
    {
        _ = LoadAsync();
        return ValueTask.CompletedTask;
    }

    /// <summary>Loads the pipeline, its project's environments, the step templates, the job graph and the steps.</summary>
    [SxAgentAction("Reload the pipeline, its job graph and steps (unsaved edits are dropped)", Name = "load-pipeline-editor", Domain = Domain, ReadOnly = true)]
    public async Task LoadAsync()
    {
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            var pipeline = await _apiClient.GetPipelineAsync(PipelineId).ConfigureAwait(false);
            if (!pipeline.Success || pipeline.Value is null)
            {
                Pipeline = null;
                NotFound = pipeline.StatusCode == HttpStatusCode.NotFound;
                Error = NotFound ? null : DeployCenterApiErrors.ToMessage(pipeline.Error, pipeline.StatusCode);
                return;
            }

            Pipeline = pipeline.Value;
            var environments = await _apiClient.ListEnvironmentsAsync(ProjectIdHint ?? Pipeline.ProjectId).ConfigureAwait(false);
            Environments = environments.Value ?? [];
            var templates = await _apiClient.ListStepTemplatesAsync().ConfigureAwait(false);
            Templates = templates.Value ?? [];
            var graph = await _apiClient.GetPipelineGraphAsync(PipelineId).ConfigureAwait(false);
            var steps = await _apiClient.ListPipelineStepsAsync(PipelineId).ConfigureAwait(false);
            foreach (var failed in new[] { (environments.Success, environments.Error, environments.StatusCode), (templates.Success, templates.Error, templates.StatusCode), (graph.Success, graph.Error, graph.StatusCode), (steps.Success, steps.Error, steps.StatusCode) }.Where(r => !r.Success))
            {
                Error ??= DeployCenterApiErrors.ToMessage(failed.Error, failed.StatusCode);
            }

            SetSavedGraph(graph.Value?.Jobs ?? []);
            _steps = steps.Value ?? [];
            _dirtySteps.Clear();
            SelectJobByKey(_jobs.FirstOrDefault()?.Key);
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Hides the placeholder hint.</summary>
    public void DismissPlaceholderHint()
    {
        PlaceholderHintDismissed = true;
        NotifyChanged();
    }

    /// <summary>Opens the basic-info dialog with the pipeline's values.</summary>
    public void OpenPipelineDialog()
    {
        if (Pipeline is null)
        {
            return;
        }

        EditPipelineName = Pipeline.Name;
        EditPipelineKey = Pipeline.Key;
        EditTargetEnvironmentId = Pipeline.TargetEnvironmentId;
        EditPipelineEnabled = Pipeline.IsEnabled;
        IsPipelineDialogOpen = true;
        NotifyChanged();
    }

    /// <summary>Closes the basic-info dialog without saving.</summary>
    public void ClosePipelineDialog()
    {
        IsPipelineDialogOpen = false;
        NotifyChanged();
    }

    /// <summary>Saves the pipeline's basic info, falling back to the dialog's values for any omitted argument.</summary>
    [SxAgentAction("Update the pipeline's name, key, target environment or enabled flag (omitted values keep the dialog's)", Name = "update-pipeline", Domain = Domain, Risk = BrinoRexToolRiskLevel.Operate)]
    public async Task<bool> UpdatePipelineAsync(string? name = null, string? key = null, Guid? targetEnvironmentId = null, bool? isEnabled = null)
    {
        if (Pipeline is null)
        {
            return false;
        }

        EditPipelineName = name ?? EditPipelineName;
        EditPipelineKey = key ?? EditPipelineKey;
        EditTargetEnvironmentId = targetEnvironmentId ?? EditTargetEnvironmentId;
        EditPipelineEnabled = isEnabled ?? EditPipelineEnabled;
        if (!CanSavePipeline)
        {
            Error = "Name, key and a target environment of the project are required.";
            NotifyChanged();
            return false;
        }

        Saving = true;
        Error = null;
        NotifyChanged();
        try
        {
            var updated = Pipeline with { Name = EditPipelineName.Trim(), Key = EditPipelineKey.Trim(), TargetEnvironmentId = EditTargetEnvironmentId!.Value, IsEnabled = EditPipelineEnabled };
            var result = await _apiClient.UpdatePipelineAsync(Pipeline.ProjectId, PipelineId, updated).ConfigureAwait(false);
            if (!result.Success || result.Value is null)
            {
                var fields = DeployCenterApiErrors.ParseValidationErrors(result.Error);
                Error = fields.Count > 0 ? string.Join(" ", fields.Values) : DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return false;
            }

            Pipeline = result.Value;
            IsPipelineDialogOpen = false;
            return true;
        }
        finally
        {
            Saving = false;
            NotifyChanged();
        }
    }

    /// <summary>Selects a job by key (null clears the selection); its settings show until one of its steps is selected.</summary>
    public void SelectJobByKey(string? key)
    {
        SelectedJobKey = _jobs.Any(j => j.Key == key) ? key : null;
        _jobKeyText = SelectedJobKey ?? "";
        JobKeyError = null;
        SelectStepCore(null);
        NotifyChanged();
    }

    /// <summary>Adds the edge "<paramref name="toKey"/> depends on <paramref name="fromKey"/>"; refused when it would close a cycle.</summary>
    [SxAgentAction("Make one job depend on another (refused when it would close a cycle)", Name = "add-job-dependency", Domain = Domain, Risk = BrinoRexToolRiskLevel.Operate)]
    public bool TryAddDependencyEdge(string fromKey, string toKey)
    {
        var to = _jobs.FirstOrDefault(j => j.Key == toKey);
        if (to is null || fromKey == toKey || !_jobs.Any(j => j.Key == fromKey) || to.DependsOn.Contains(fromKey))
        {
            return false;
        }

        if (Upstream(fromKey).Contains(toKey))
        {
            EdgeNotice = $"{fromKey} → {toKey}";
            NotifyChanged();
            return false;
        }

        ReplaceJob(to with { DependsOn = [.. to.DependsOn, fromKey] });
        return true;
    }

    /// <summary>Whether making the selected job depend on <paramref name="key"/> would close a cycle.</summary>
    public bool WouldCreateCycle(string key) => SelectedJobKey is { } selected && (key == selected || Upstream(key).Contains(selected));

    /// <summary>Sets the selected job's dependencies; a candidate that would close a cycle is refused.</summary>
    public void SetJobDependsOn(IEnumerable<string> keys)
    {
        if (SelectedJob is not { } job)
        {
            return;
        }

        var accepted = new List<string>();
        foreach (string key in keys.Distinct())
        {
            if (!job.DependsOn.Contains(key) && WouldCreateCycle(key))
            {
                EdgeNotice = $"{key} → {job.Key}";
                continue;
            }

            accepted.Add(key);
        }

        ReplaceJob(job with { DependsOn = accepted });
    }

    /// <summary>Hides the refused-edge notice.</summary>
    public void DismissEdgeNotice()
    {
        EdgeNotice = null;
        NotifyChanged();
    }

    /// <summary>Collapses or expands the graph band.</summary>
    public void ToggleGraphPreview()
    {
        GraphPreviewCollapsed = !GraphPreviewCollapsed;
        GraphPreviewUserToggled = true;
        NotifyChanged();
    }

    /// <summary>Sets the key of a requirement row.</summary>
    public void SetRequirementKey(int index, string value) => UpdateRequirement(index, r => r with { Key = value ?? "" });

    /// <summary>Sets the operator of a requirement row; "exists" drops the value.</summary>
    public void SetRequirementOp(int index, string value) => UpdateRequirement(index, r => r with { Op = value, Value = value == "exists" ? "" : r.Value });

    /// <summary>Sets the value of a requirement row.</summary>
    public void SetRequirementValue(int index, string value) => UpdateRequirement(index, r => r with { Value = value ?? "" });

    /// <summary>Adds an empty requirement row.</summary>
    public void AddRequirementRow() => UpdateSelectedJob(j => j with { Requirements = [.. j.Requirements, new DeployCenterGraphRequirement("", RequirementOps[0], "")] });

    /// <summary>Removes a requirement row.</summary>
    public void RemoveRequirementRow(int index) => UpdateSelectedJob(j => j with { Requirements = j.Requirements.Where((_, i) => i != index).ToList() });

    /// <summary>Sets the producing job of an artifact-input row.</summary>
    public void SetArtifactInputFromJob(int index, string value) => UpdateArtifactInput(index, a => a with { FromJob = value });

    /// <summary>Sets the name pattern of an artifact-input row.</summary>
    public void SetArtifactInputName(int index, string value) => UpdateArtifactInput(index, a => a with { Name = string.IsNullOrWhiteSpace(value) ? "*" : value });

    /// <summary>Adds an artifact input from the first upstream job.</summary>
    public void AddArtifactInputRow()
    {
        if (ArtifactInputCandidates.FirstOrDefault() is { } from)
        {
            UpdateSelectedJob(j => j with { ArtifactInputs = [.. j.ArtifactInputs, new DeployCenterGraphArtifactInput(from, "*")] });
        }
    }

    /// <summary>Removes an artifact-input row.</summary>
    public void RemoveArtifactInputRow(int index) => UpdateSelectedJob(j => j with { ArtifactInputs = j.ArtifactInputs.Where((_, i) => i != index).ToList() });

    /// <summary>Opens the new-job dialog.</summary>
    public void OpenNewJobDialog()
    {
        NewJobName = "";
        NewJobKey = "";
        NewJobTemplate = "blank";
        IsNewJobDialogOpen = true;
        NotifyChanged();
    }

    /// <summary>Closes the new-job dialog.</summary>
    public void CloseNewJobDialog()
    {
        IsNewJobDialogOpen = false;
        NotifyChanged();
    }

    /// <summary>Adds the new job to the graph buffer and selects it.</summary>
    [SxAgentAction("Add a job to the graph edit buffer (saved with the graph)", Name = "add-job", Domain = Domain, Risk = BrinoRexToolRiskLevel.Operate)]
    public void ConfirmAddJob()
    {
        if (!CanAddJob)
        {
            return;
        }

        // A fan-in job waits for every job that nothing depends on yet.
        IReadOnlyList<string> dependsOn = NewJobTemplate == "fanin"
            ? _jobs.Where(j => !_jobs.Any(o => o.DependsOn.Contains(j.Key))).Select(j => j.Key).ToList()
            : [];
        _jobs.Add(new DeployCenterGraphJob(NewJobKey, NewJobName.Trim(), dependsOn, [], [], null, false, 0, []));
        GraphDirty = true;
        IsNewJobDialogOpen = false;
        SelectJobByKey(NewJobKey);
    }

    /// <summary>Asks to delete a job.</summary>
    public void RequestDeleteJob(string key)
    {
        DeleteJobTargetName = key;
        IsDeleteJobDialogOpen = true;
        NotifyChanged();
    }

    /// <summary>Closes the delete-job dialog.</summary>
    public void CancelDeleteJob()
    {
        IsDeleteJobDialogOpen = false;
        DeleteJobTargetName = null;
        NotifyChanged();
    }

    /// <summary>Removes the job from the graph buffer; its steps are deleted when the graph is saved.</summary>
    [SxAgentAction("Remove a job from the graph edit buffer (its steps go when the graph is saved)", Name = "delete-job", Domain = Domain, Risk = BrinoRexToolRiskLevel.Destructive)]
    public void ConfirmDeleteJob()
    {
        string? key = DeleteJobTargetName;
        IsDeleteJobDialogOpen = false;
        DeleteJobTargetName = null;
        if (key is not null && _jobs.RemoveAll(j => j.Key == key) > 0)
        {
            _jobs = _jobs.Select(j => j with { DependsOn = j.DependsOn.Where(d => d != key).ToList(), ArtifactInputs = j.ArtifactInputs.Where(a => a.FromJob != key).ToList() }).ToList();
            GraphDirty = true;
            SelectJobByKey(SelectedJobKey == key ? _jobs.FirstOrDefault()?.Key : SelectedJobKey);
        }

        NotifyChanged();
    }

    /// <summary>Saves the graph buffer; then moves the steps of renamed jobs and deletes those of removed jobs.</summary>
    [SxAgentAction("Save the job graph edit buffer", Name = "save-job-graph", Domain = Domain, Risk = BrinoRexToolRiskLevel.Operate)]
    public async Task<bool> SaveGraphAsync()
    {
        if (CycleError is { } cycle)
        {
            Error = "The job graph has a dependency cycle: " + cycle;
            NotifyChanged();
            return false;
        }

        Saving = true;
        Error = null;
        GraphFieldErrors = new Dictionary<string, string>();
        NotifyChanged();
        try
        {
            var result = await _apiClient.SavePipelineGraphAsync(PipelineId, new DeployCenterPipelineGraph(_jobs)).ConfigureAwait(false);
            if (!result.Success || result.Value is null)
            {
                GraphFieldErrors = DeployCenterApiErrors.ParseValidationErrors(result.Error);
                Error = GraphFieldErrors.Count > 0 ? string.Join(" ", GraphFieldErrors.Select(e => $"{e.Key}: {e.Value}")) : DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return false;
            }

            // The steps follow their renamed jobs, and go with their removed ones.
            foreach (var step in _steps.ToList())
            {
                string? key = CurrentKey(step.JobKey);
                if (key == step.JobKey)
                {
                    if (key is null || _jobs.Any(j => j.Key == key))
                    {
                        continue;
                    }

                    var deleted = await _apiClient.DeletePipelineStepAsync(PipelineId, step.Id).ConfigureAwait(false);
                    if (deleted.Success)
                    {
                        _steps.Remove(step);
                        _dirtySteps.Remove(step.Id);
                    }

                    Error ??= deleted.Success ? null : DeployCenterApiErrors.ToMessage(deleted.Error, deleted.StatusCode);
                    continue;
                }

                var moved = await _apiClient.UpdatePipelineStepAsync(PipelineId, step.Id, step with { JobKey = key }).ConfigureAwait(false);
                if (moved.Success && moved.Value is not null)
                {
                    _steps[_steps.IndexOf(step)] = moved.Value;
                    if (_dirtySteps.TryGetValue(step.Id, out var dirty))
                    {
                        _dirtySteps[step.Id] = dirty with { JobKey = key };
                    }
                }

                Error ??= moved.Success ? null : DeployCenterApiErrors.ToMessage(moved.Error, moved.StatusCode);
            }

            SetSavedGraph(result.Value.Jobs);
            SelectJobByKey(SelectedJobKey);
            return true;
        }
        finally
        {
            Saving = false;
            NotifyChanged();
        }
    }

    /// <summary>Drops the graph buffer's changes.</summary>
    public void DiscardGraph()
    {
        SetSavedGraph(_savedJobs);
        SelectJobByKey(_jobs.Any(j => j.Key == SelectedJobKey) ? SelectedJobKey : _jobs.FirstOrDefault()?.Key);
    }

    /// <summary>Selects a step of the selected job.</summary>
    public void SelectStep(Guid stepId)
    {
        SelectStepCore(stepId);
        NotifyChanged();
    }

    /// <summary>Adds a step at the end of the selected job and selects it.</summary>
    [SxAgentAction("Add a step at the end of the selected job", Name = "add-step", Domain = Domain, Risk = BrinoRexToolRiskLevel.Operate)]
    public async Task AddStepAsync()
    {
        if (SelectedJobKey is not { } jobKey)
        {
            return;
        }

        Saving = true;
        Error = null;
        NotifyChanged();
        try
        {
            int order = _steps.Count == 0 ? 1 : _steps.Max(s => s.Order) + 1;
            var step = new DeployCenterPipelineStep(Guid.Empty, PipelineId, order, $"Step {StepsOfSelectedJob.Count + 1}", "mock", "{}", "[]", null, null, null, jobKey);
            var result = await _apiClient.CreatePipelineStepAsync(PipelineId, step).ConfigureAwait(false);
            if (!result.Success || result.Value is null)
            {
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return;
            }

            _steps.Add(result.Value);
            SelectStepCore(result.Value.Id);
        }
        finally
        {
            Saving = false;
            NotifyChanged();
        }
    }

    /// <summary>Fills the selected step from the latest version of the chosen template.</summary>
    [SxAgentAction("Apply the latest version of the selected step template to the selected step (unsaved until the step is saved)", Name = "apply-step-template", Domain = Domain, Risk = BrinoRexToolRiskLevel.Operate)]
    public async Task ApplyStepTemplateAsync()
    {
        var template = Templates.FirstOrDefault(t => t.Key == SelectedTemplateKey);
        if (template is null || SelectedStep is null)
        {
            return;
        }

        Saving = true;
        Error = null;
        NotifyChanged();
        try
        {
            var result = await _apiClient.GetLatestStepTemplateVersionAsync(template.Id).ConfigureAwait(false);
            if (!result.Success || result.Value is not { } version)
            {
                Error = result.StatusCode == HttpStatusCode.NotFound
                    ? $"The step template '{template.Name}' has no version yet."
                    : DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return;
            }

            UpdateSelectedStep(s => s with
            {
                Name = version.DefaultStepName,
                HandlerType = version.HandlerType,
                HandlerConfigJson = version.HandlerConfigJson,
                AssertionsJson = version.AssertionsJson,
                TimeoutMinutes = version.TimeoutMinutes,
                TemplateId = version.TemplateId,
                TemplateVersionId = version.Id,
            });
            AppliedTemplateVersion = version.Version;
        }
        finally
        {
            Saving = false;
            NotifyChanged();
        }
    }

    /// <summary>Saves every step with unsaved edits; a failed one stays edited.</summary>
    [SxAgentAction("Save all edited steps", Name = "save-steps", Domain = Domain, Risk = BrinoRexToolRiskLevel.Operate)]
    public async Task SaveStepAsync()
    {
        if (!CanSaveStep)
        {
            return;
        }

        Saving = true;
        Error = null;
        NotifyChanged();
        try
        {
            foreach (var step in _dirtySteps.Values.ToList())
            {
                var result = await _apiClient.UpdatePipelineStepAsync(PipelineId, step.Id, step).ConfigureAwait(false);
                if (!result.Success || result.Value is null)
                {
                    Error ??= DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                    continue;
                }

                _steps[_steps.FindIndex(s => s.Id == step.Id)] = result.Value;
                _dirtySteps.Remove(step.Id);
            }
        }
        finally
        {
            Saving = false;
            NotifyChanged();
        }
    }

    /// <summary>Drops every step's unsaved edits.</summary>
    public void DiscardStepChanges()
    {
        _dirtySteps.Clear();
        AppliedTemplateVersion = null;
        NotifyChanged();
    }

    /// <summary>Asks to delete a step.</summary>
    public void RequestDeleteStep(DeployCenterPipelineStep step)
    {
        _deleteStepTarget = step;
        NotifyChanged();
    }

    /// <summary>Closes the delete-step dialog.</summary>
    public void CancelDeleteStep()
    {
        _deleteStepTarget = null;
        NotifyChanged();
    }

    /// <summary>Deletes the step the dialog asks about.</summary>
    [SxAgentAction("Delete the step the delete dialog asks about", Name = "delete-step", Domain = Domain, Risk = BrinoRexToolRiskLevel.Destructive)]
    public async Task ConfirmDeleteStepAsync()
    {
        if (_deleteStepTarget is not { } step)
        {
            return;
        }

        _deleteStepTarget = null;
        Saving = true;
        Error = null;
        NotifyChanged();
        try
        {
            var result = await _apiClient.DeletePipelineStepAsync(PipelineId, step.Id).ConfigureAwait(false);
            if (!result.Success)
            {
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return;
            }

            _steps.RemoveAll(s => s.Id == step.Id);
            _dirtySteps.Remove(step.Id);
            if (SelectedStepId == step.Id)
            {
                SelectStepCore(null);
            }
        }
        finally
        {
            Saving = false;
            NotifyChanged();
        }
    }

    /// <summary>Holds a navigation away until the user answers the unsaved-changes dialog.</summary>
    public void RequestLeaveGuard()
    {
        PendingLeave = true;
        IsLeaveDialogOpen = true;
        NotifyChanged();
    }

    /// <summary>Drops the step and graph edits so that the held navigation can go on.</summary>
    public void ConfirmDiscardPending()
    {
        PendingLeave = false;
        IsLeaveDialogOpen = false;
        _dirtySteps.Clear();
        DiscardGraph();
    }

    /// <summary>Stays on the page with the edits kept.</summary>
    public void CancelPending()
    {
        PendingLeave = false;
        IsLeaveDialogOpen = false;
        NotifyChanged();
    }

    /// <summary>Opens the YAML dialog in export mode and makes the YAML.</summary>
    [SxAgentAction("Export the pipeline's saved jobs and steps as YAML", Name = "export-pipeline-yaml", Domain = Domain, ReadOnly = true)]
    public async Task OpenExportYamlDialogAsync()
    {
        YamlDialogImportMode = false;
        ExportedYaml = null;
        IsYamlDialogOpen = true;
        Saving = true;
        Error = null;
        NotifyChanged();
        try
        {
            var result = await _apiClient.ExportPipelineYamlAsync(PipelineId).ConfigureAwait(false);
            if (result.Success)
            {
                ExportedYaml = result.Value ?? "";
            }
            else
            {
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
            }
        }
        finally
        {
            Saving = false;
            NotifyChanged();
        }
    }

    /// <summary>Opens the YAML dialog in import mode.</summary>
    public void OpenImportYamlDialog()
    {
        YamlDialogImportMode = true;
        YamlImportText = "";
        YamlImportErrors = new Dictionary<string, string[]>();
        IsYamlDialogOpen = true;
        NotifyChanged();
    }

    /// <summary>Closes the YAML dialog.</summary>
    public void CloseYamlDialog()
    {
        IsYamlDialogOpen = false;
        NotifyChanged();
    }

    /// <summary>Replaces the pipeline's jobs and steps from YAML; errors are listed by key and nothing changes.</summary>
    [SxAgentAction("Replace the pipeline's jobs and steps from YAML (unsaved edits are dropped)", Name = "import-pipeline-yaml", Domain = Domain, Risk = BrinoRexToolRiskLevel.Destructive)]
    public async Task ImportYamlAsync(string yaml)
    {
        Saving = true;
        YamlImportErrors = new Dictionary<string, string[]>();
        NotifyChanged();
        try
        {
            var result = await _apiClient.ImportPipelineYamlAsync(PipelineId, yaml).ConfigureAwait(false);
            if (!result.Success || result.Value is null)
            {
                YamlImportErrors = new Dictionary<string, string[]> { ["yaml"] = [DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode)] };
                return;
            }

            if (!result.Value.Ok)
            {
                YamlImportErrors = result.Value.Errors;
                return;
            }

            IsYamlDialogOpen = false;
        }
        finally
        {
            Saving = false;
            NotifyChanged();
        }

        await LoadAsync().ConfigureAwait(false);
    }

    /// <summary>"duplicate" when another job has the key, "invalid" when it breaks the key pattern, else null.</summary>
    private string? KeyError(string key, string? ownKey)
        => !JobKeyPattern.IsMatch(key) ? "invalid" : _jobs.Any(j => j.Key == key && j.Key != ownKey) ? "duplicate" : null;

    private void SetSavedGraph(IReadOnlyList<DeployCenterGraphJob> jobs)
    {
        _savedJobs = [.. jobs];
        _jobs = [.. jobs];
        _renames.Clear();

        GraphDirty = false;
        EdgeNotice = null;
        GraphFieldErrors = new Dictionary<string, string>();
    }

    /// <summary>The buffer's key of the job the server knows by <paramref name="jobKey"/>.</summary>
    private string? CurrentKey(string? jobKey) => jobKey is not null && _renames.TryGetValue(jobKey, out string? key) ? key : jobKey;

    private void ReplaceJob(DeployCenterGraphJob job)
    {
        int index = _jobs.FindIndex(j => j.Key == job.Key);
        if (index >= 0)
        {
            _jobs[index] = job;
            GraphDirty = true;
            NotifyChanged();
        }
    }

    private void UpdateSelectedJob(Func<DeployCenterGraphJob, DeployCenterGraphJob> change)
    {
        if (SelectedJob is { } job)
        {
            ReplaceJob(change(job));
        }
    }

    private void UpdateRequirement(int index, Func<DeployCenterGraphRequirement, DeployCenterGraphRequirement> change)
        => UpdateSelectedJob(j => j with { Requirements = j.Requirements.Select((r, i) => i == index ? change(r) : r).ToList() });

    private void UpdateArtifactInput(int index, Func<DeployCenterGraphArtifactInput, DeployCenterGraphArtifactInput> change)
        => UpdateSelectedJob(j => j with { ArtifactInputs = j.ArtifactInputs.Select((a, i) => i == index ? change(a) : a).ToList() });

    /// <summary>Renames a job in the buffer and in every reference to it.</summary>
    private void RenameJob(string oldKey, string newKey)
    {
        _jobs = _jobs.Select(j => j with
        {
            Key = j.Key == oldKey ? newKey : j.Key,
            DependsOn = j.DependsOn.Select(d => d == oldKey ? newKey : d).ToList(),
            ArtifactInputs = j.ArtifactInputs.Select(a => a.FromJob == oldKey ? a with { FromJob = newKey } : a).ToList(),
        }).ToList();
        foreach (string serverKey in _renames.Where(r => r.Value == oldKey).Select(r => r.Key).ToList())
        {
            _renames[serverKey] = newKey;
        }

        _renames.TryAdd(oldKey, newKey);

        SelectedJobKey = newKey;
        GraphDirty = true;
    }

    private void SelectStepCore(Guid? stepId)
    {
        SelectedStepId = stepId;
        AppliedTemplateVersion = null;
        SelectedTemplateKey = SelectedStep?.TemplateId is { } templateId ? Templates.FirstOrDefault(t => t.Id == templateId)?.Key : null;
    }

    private void UpdateSelectedStep(Func<DeployCenterPipelineStep, DeployCenterPipelineStep> change)
    {
        if (SelectedStep is { } step)
        {
            _dirtySteps[step.Id] = change(step);
            NotifyChanged();
        }
    }

    /// <summary>Every job the given job depends on, directly or not.</summary>
    private HashSet<string> Upstream(string key)
    {
        var seen = new HashSet<string>();
        var pending = new Stack<string>([key]);
        while (pending.TryPop(out string? current))
        {
            foreach (string dependency in _jobs.FirstOrDefault(j => j.Key == current)?.DependsOn ?? [])
            {
                if (seen.Add(dependency))
                {
                    pending.Push(dependency);
                }
            }
        }

        return seen;
    }

    /// <summary>The keys of one dependency cycle of the buffer, in order; empty when there is none.</summary>
    private IReadOnlyCollection<string> FindCycle()
    {
        foreach (var job in _jobs)
        {
            if (Upstream(job.Key).Contains(job.Key))
            {
                return _jobs.Where(j => j.Key == job.Key || (Upstream(j.Key).Contains(job.Key) && Upstream(job.Key).Contains(j.Key))).Select(j => j.Key).ToList();
            }
        }

        return [];
    }

    private static bool IsJson(string text)
    {
        try
        {
            using var _ = JsonDocument.Parse(text);
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
