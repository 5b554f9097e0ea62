using System.Net;
using BrinoRex.AI.Abstractions;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.Blazor;
using BrinoRex.Blazor.Presentation;
using BrinoRex.Core.Identity;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// Page model of the DeployCenter deployment execution management view (<c>/admin/deploycenter/deployments</c>)
/// — a PresentationModel, the Blazor view merely displays its properties. Business rules
/// live here; the backend owns prerequisite validation, execution state and log assembly.
///
/// All data goes through the DeployCenter HTTP API client; the page model holds no engine
/// reference and no connection string.
///
/// Every route / property / action below is exposed as an agent capability (view as an
/// action catalog).
/// </summary>
[SxAgentObject("Deploy Center Deployments", Name = "deployCenterDeployments", Description = "Deployment execution history, live step logs, and lifecycle operations for DeployCenter.")]
[SxAgentRoute("/admin/deploycenter/deployments", DisplayName = "Deploy Center Deployments")]
public sealed class DeployCenterDeploymentsPageModel : SxPageModel
{
    readonly DeployCenterAdminApiClient apiClient;
    readonly ICurrentUser currentUser;
    const string Domain = "deploycenter-admin";

    /// <summary>Status values offered by the status filter of the list.</summary>
    public static readonly IReadOnlyList<string> KnownStatuses = new[]
    {
        "Pending",
        "Running",
        "Succeeded",
        "Failed",
        "Cancelled",
        "WaitingApproval",
    };

    /// <summary>
    /// Value of <see cref="ActiveDetailTab"/> for the dependency graph view (the default for
    /// newly selected executions).
    /// </summary>
    public const string GraphTab = "graph";

    /// <summary>
    /// Value of <see cref="ActiveDetailTab"/> for the job lanes view (one lane per job,
    /// jobs in parallel rendered side by side).
    /// </summary>
    public const string LanesTab = "lanes";

    /// <summary>
    /// Value of <see cref="ActiveDetailTab"/> for the artifacts view (download links
    /// grouped by the job that produced them).
    /// </summary>
    public const string ArtifactsTab = "artifacts";

    List<DeployCenterExecution> _executions;
    readonly HashSet<Guid> _selectedIds;
    CancellationTokenSource? _pollCts;
    Task? _pollTask;

    public DeployCenterDeploymentsPageModel(
        DeployCenterAdminApiClient apiClient,
        ICurrentUser currentUser)
    {
        this.apiClient = apiClient;
        this.currentUser = currentUser;
        _executions = new List<DeployCenterExecution>();
        _selectedIds = new HashSet<Guid>();
        PipelineCatalog = new Dictionary<Guid, string>();
        Projects = Array.Empty<DeployCenterProject>();
        ActiveDetailTab = GraphTab;
        TriggerPipelines = Array.Empty<DeployCenterPipeline>();
        TriggerNote = "";
        ApprovalComment = "";
        PollInterval = TimeSpan.FromSeconds(2);
    }

    /// <summary>
    /// All loaded deployment executions (most recent first, archived rows included) — the
    /// read model of the list.
    /// </summary>
    [SxAgentState("All loaded deployment executions (most recent first, archived rows included)")]
    public IReadOnlyList<DeployCenterExecution> Executions => _executions;

    /// <summary>
    /// Executions visible under the active pipeline / status / archived filters (client-side;
    /// each filter re-reads the already loaded list, no API round trip).
    /// </summary>
    [SxAgentState("Executions visible under the current pipeline / status / show-archived client-side filters")]
    public IReadOnlyList<DeployCenterExecution> VisibleExecutions =>
        [.. _executions.Where(e =>
            (ShowArchived || !e.IsArchived)
            && (PipelineFilter is not { } pipelineId || e.PipelineId == pipelineId)
            && (StatusFilter is not { } status || e.Status.Equals(status, StringComparison.OrdinalIgnoreCase)))];

    /// <summary>
    /// Pipeline id the list is filtered to; null shows all pipelines.
    /// </summary>
    [SxAgentState("Pipeline id the list is filtered to; null shows all pipelines")]
    public Guid? PipelineFilter { get; private set; }

    /// <summary>
    /// Status the list is filtered to; null shows all.
    /// </summary>
    [SxAgentState("Status the list is filtered to (Pending/Running/Succeeded/Failed/Cancelled/WaitingApproval); null shows all")]
    public string? StatusFilter { get; private set; }

    /// <summary>
    /// Whether archived executions are listed (client-side filter); off by default.
    /// </summary>
    [SxAgentState("Whether archived executions are shown in the list (default off)")]
    public bool ShowArchived { get; private set; }

    /// <summary>
    /// Execution ids currently checked for batch archiving.
    /// </summary>
    [SxAgentState("Execution ids currently checked for batch archiving")]
    public IReadOnlyCollection<Guid> SelectedIds => _selectedIds;

    /// <summary>
    /// Pipeline name catalog cache: pipeline id → name (loaded project by project). The
    /// API only exposes pipeline ids in execution lists, so the page model resolves names
    /// here; unknown ids fall back to a short id.
    /// </summary>
    [SxAgentState("Known pipeline names by pipeline id (catalog cache used to resolve list rows)")]
    public IReadOnlyDictionary<Guid, string> PipelineCatalog { get; private set; }

    /// <summary>
    /// DeployCenter projects known to the catalog cache; the trigger dialog cascades
    /// project → pipeline through this list.
    /// </summary>
    [SxAgentState("Known DeployCenter projects (trigger dialog cascade source)")]
    public IReadOnlyList<DeployCenterProject> Projects { get; private set; }

    /// <summary>
    /// Result of the last batch archive (requested vs archived counts); null until a batch
    /// archive ran.
    /// </summary>
    [SxAgentState("Result of the most recent batch archive (requested vs archived counts); null until one runs")]
    public DeployCenterBatchArchiveResult? LastBatchArchive { get; private set; }

    /// <summary>
    /// Id of the execution whose details are open; null when the list has no selection.
    /// </summary>
    [SxAgentState("Id of the execution whose details are open; null when the list has no selection")]
    public Guid? SelectedExecutionId { get; private set; }

    /// <summary>
    /// Details of the selected execution (summary, ordered steps, optional retry chain);
    /// null when the list has no selection or the load failed.
    /// </summary>
    [SxAgentState("Details of the selected execution: summary, ordered steps with logs, and the retry chain")]
    public DeployCenterExecutionDetails? Details { get; private set; }

    /// <summary>
    /// Whether the selected execution id was not found on the engine (the detail pane shows
    /// a tidy hint instead of a generic error).
    /// </summary>
    [SxAgentState("Whether the selected execution id was not found on the engine (details 404)")]
    public bool DetailsNotFound { get; private set; }

    /// <summary>
    /// Whether the selected non-terminal execution is being polled every
    /// <see cref="PollInterval"/>; always <c>false</c> shortly after a terminal status.
    /// </summary>
    [SxAgentState("Whether the selected non-terminal execution is being polled every poll interval")]
    public bool IsPolling { get; private set; }

    /// <summary>
    /// Whether the execution details are loading.
    /// </summary>
    [SxAgentState("Whether the execution details are loading")]
    public bool DetailsLoading { get; private set; }

    /// <summary>
    /// Job key of the job selected in the dependency graph; null when the detail view shows
    /// no job panel. Meaningful for multi-job executions only.
    /// </summary>
    [SxAgentState("Key of the job selected in the dependency graph; null when no job panel is open")]
    public string? SelectedJobKey { get; private set; }

    /// <summary>
    /// Active tab of the multi-job detail view: <see cref="GraphTab"/>,
    /// <see cref="LanesTab"/> or <see cref="ArtifactsTab"/>. Single-default-job executions
    /// ignore the tab strip and keep the v1 step timeline.
    /// </summary>
    [SxAgentState("Active detail view tab of a multi-job execution: graph, lanes, or artifacts")]
    public string ActiveDetailTab { get; private set; }

    /// <summary>
    /// Artifacts of the selected execution (each entry names its producing job key); null
    /// until the artifacts tab first loads them.
    /// </summary>
    [SxAgentState("Artifacts of the selected execution (each entry names its producing job key); null until the artifacts tab first loads them")]
    public IReadOnlyList<DeployCenterArtifact>? Artifacts { get; private set; }

    /// <summary>
    /// Whether the artifact list is loading.
    /// </summary>
    [SxAgentState("Whether the artifact list is loading")]
    public bool ArtifactsLoading { get; private set; }

    /// <summary>
    /// Whether the selected execution runs a job graph (named jobs, parallelism or
    /// dependencies); single-default-job executions keep the v1 step timeline, no graph.
    /// </summary>
    [SxAgentState("Whether the selected execution runs a multi-job graph (a legacy single-default-job execution keeps the v1 step timeline)")]
    public bool IsMultiJobExecution => IsMultiJobDetails(Details);

    /// <summary>
    /// The job selected in the dependency graph; null when no job is selected or the key
    /// is not part of the loaded details.
    /// </summary>
    public DeployCenterJobExecution? SelectedJob
    {
        get
        {
            // Ordinal match, the same as the grouping and graph code, so a key that differs only
            // by case selects nothing.
            if (SelectedJobKey is not { } key || Details?.Jobs is not { } jobs)
            {
                return null;
            }

            return jobs.FirstOrDefault(job => string.Equals(job.JobKey, key, StringComparison.Ordinal));
        }
    }

    /// <summary>
    /// How many jobs reached a terminal status (Succeeded/Failed/Cancelled/Skipped) — the
    /// graph overview shows "k / n finished".
    /// </summary>
    public int CompletedJobCount => Details?.Jobs?.Count(job => IsTerminalJobStatus(job.Status)) ?? 0;

    /// <summary>
    /// Total jobs of the selected execution.
    /// </summary>
    public int TotalJobCount => Details?.Jobs?.Count ?? 0;

    /// <summary>
    /// Whether failed jobs of the selected multi-job execution can be retried via
    /// <see cref="RetryFailedJobsAsync"/> (terminal executions only — a waiting-approval or
    /// running execution keeps the approve/reject or wait path).
    /// </summary>
    [SxAgentState("Whether failed jobs of the selected multi-job execution can be retried")]
    public bool CanRetryFailedJobs =>
        IsMultiJobExecution
        && Details?.Execution is { } execution
        && (execution.Status.Equals("Failed", StringComparison.OrdinalIgnoreCase)
            || (execution.Status.Equals("Cancelled", StringComparison.OrdinalIgnoreCase)
                && Details.Jobs is { } jobs
                && jobs.Any(job => job.Status.Equals("Failed", StringComparison.OrdinalIgnoreCase))));

    /// <summary>
    /// Job keys that retry-failed-jobs would re-run: every non-succeeded job of the graph,
    /// in topological order (failed plus cancelled plus skipped descendants). Empty for
    /// legacy executions or when nothing failed.
    /// </summary>
    [SxAgentState("Job keys that would run again on retry-failed-jobs (every non-succeeded job of the graph, in topological order)")]
    public IReadOnlyList<string> RetryFailedJobKeys =>
        Details?.Jobs is not { } jobs || !IsMultiJobExecution
            ? []
            : [.. TopologicalJobs(jobs)
                .Where(job => !job.Status.Equals("Succeeded", StringComparison.OrdinalIgnoreCase))
                .Select(job => job.JobKey)];

    /// <summary>
    /// Artifact groups of the execution: one group per job that left a non-empty artifact
    /// list (ascending in graph order; artifacts of job keys outside the graph come last);
    /// empty until <see cref="Artifacts"/> is loaded.
    /// </summary>
    public IReadOnlyList<DeployCenterArtifactGroup> ArtifactGroups
    {
        get
        {
            // With no details, artifacts are not grouped at all, even when some are loaded.
            if (Artifacts is not { Count: > 0 } artifacts || Details?.Jobs is not { } jobs)
            {
                return [];
            }

            // Groups by the exact, case-sensitive job key, matching the ordinal comparison used
            // for job keys elsewhere.
            var byJobKey = artifacts
                .GroupBy(artifact => artifact.JobKey, StringComparer.Ordinal)
                .ToDictionary(group => group.Key, group => (IReadOnlyList<DeployCenterArtifact>)group.ToList(),
                    StringComparer.Ordinal);
            var finalJobKeys = FinalJobKeys(jobs);
            var groups = new List<DeployCenterArtifactGroup>();
            foreach (var job in TopologicalJobs(jobs))
            {
                // Remove-with-out takes each job's group once, so a duplicate job key in the graph
                // cannot produce a second group. Whatever is left afterwards belongs to keys
                // outside the graph.
                if (byJobKey.Remove(job.JobKey, out var jobArtifacts))
                {
                    groups.Add(new DeployCenterArtifactGroup(job.JobKey, finalJobKeys.Contains(job.JobKey),
                        jobArtifacts));
                }
            }

            // Leftover groups are sorted by key for a stable order and are never marked final,
            // since FinalJobKeys only knows graph jobs.
            foreach (var (jobKey, unknownJobArtifacts) in byJobKey.OrderBy(pair => pair.Key, StringComparer.Ordinal))
            {
                groups.Add(new DeployCenterArtifactGroup(jobKey, false, unknownJobArtifacts));
            }

            return groups;
        }
    }

    /// <summary>
    /// Project selected in the trigger dialog; drives the cascaded pipeline selection.
    /// </summary>
    [SxAgentState("Project selected in the trigger dialog")]
    public Guid? TriggerProjectId { get; private set; }

    /// <summary>
    /// Pipeline selected in the trigger dialog.
    /// </summary>
    [SxAgentState("Pipeline selected in the trigger dialog")]
    public Guid? TriggerPipelineId { get; private set; }

    /// <summary>
    /// Pipelines belonging to the selected project (cascade-loaded).
    /// </summary>
    [SxAgentState("Pipelines of the project selected in the trigger dialog (cascade-loaded)")]
    public IReadOnlyList<DeployCenterPipeline> TriggerPipelines { get; private set; }

    /// <summary>
    /// Optional note typed in the trigger dialog.
    /// </summary>
    [SxAgentState("Note typed in the trigger dialog")]
    public string TriggerNote { get; set; }

    /// <summary>
    /// Display name of the signed-in admin user; sent as <c>triggeredBy</c>.
    /// </summary>
    [SxAgentState("User name recorded as triggeredBy for new deployments (current admin user, not editable)")]
    public string TriggeredBy => FirstNonEmpty(
        currentUser.DisplayName,
        currentUser.UserId,
        "admin");

    /// <summary>
    /// Whether a trigger request is running.
    /// </summary>
    [SxAgentState("Whether a trigger request is running")]
    public bool TriggerBusy { get; private set; }

    /// <summary>
    /// Error shown inside the trigger dialog; null when the current interaction succeeded.
    /// </summary>
    [SxAgentState("Error shown inside the trigger dialog; null when the current trigger interaction has no error")]
    public string? TriggerError { get; private set; }

    /// <summary>
    /// Optional reviewer comment typed in the approval zone, sent with approve/reject and
    /// cleared after a successful decision.
    /// </summary>
    [SxAgentState("Optional reviewer comment typed in the approval zone (sent with approve/reject, then cleared)")]
    public string ApprovalComment { get; set; }

    /// <summary>
    /// Whether an approve/reject request is running.
    /// </summary>
    [SxAgentState("Whether an approve/reject request is running")]
    public bool ApprovalBusy { get; private set; }

    /// <summary>
    /// Whether the execution list is loading.
    /// </summary>
    [SxAgentState("Whether the execution list is loading")]
    public bool Loading { get; private set; }

    /// <summary>
    /// Error message of the last failed request, null when it succeeded.
    /// </summary>
    [SxAgentState("Error message of the last failed request, null when it succeeded")]
    public string? Error { get; private set; }

    /// <summary>
    /// Interval between detail polls while an execution is non-terminal. Public so tests
    /// can shorten it.
    /// </summary>
    [SxAgentIgnore("Test/config knob: polling interval, not business state")]
    public TimeSpan PollInterval { get; set; }

    /// <summary>
    /// Whether a status is terminal (no further transitions): Succeeded / Failed / Cancelled.
    /// <c>WaitingApproval</c> is not terminal — the execution still resumes on approve —
    /// and polling continues until it leaves that state.
    /// </summary>
    public static bool IsTerminalStatus(string? status) =>
        status is not null
        && (status.Equals("Succeeded", StringComparison.OrdinalIgnoreCase)
            || status.Equals("Failed", StringComparison.OrdinalIgnoreCase)
            || status.Equals("Cancelled", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Whether a status is the manual-approval-gate pause state
    /// (<c>WaitingApproval</c> — the execution resumes on approve / fails on reject).
    /// </summary>
    public static bool IsWaitingApprovalStatus(string? status) =>
        status is not null && status.Equals("WaitingApproval", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Whether an execution runs the multi-job model — it has named jobs, parallelism or
    /// dependencies. A single default job (key <c>"default"</c> — the v1 single-step /
    /// script-step shape) keeps its flat v1 step timeline and gets no graph view.
    /// </summary>
    public static bool IsMultiJobDetails(DeployCenterExecutionDetails? details) =>
        details?.Jobs is { Count: > 0 } jobs
        && (jobs.Count > 1 || !string.Equals(jobs[0].JobKey, "default", StringComparison.Ordinal));

    /// <summary>
    /// Whether a job status is terminal — the job takes no further transition
    /// (<c>Succeeded / Failed / Cancelled / Skipped</c>).
    /// </summary>
    public static bool IsTerminalJobStatus(string? status) =>
        status is not null
        && (status.Equals("Succeeded", StringComparison.OrdinalIgnoreCase)
            || status.Equals("Failed", StringComparison.OrdinalIgnoreCase)
            || status.Equals("Cancelled", StringComparison.OrdinalIgnoreCase)
            || status.Equals("Skipped", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Jobs in topological display order: dependency depth first, <c>Order</c>
    /// second, key third — the same deterministic order the lanes view and retry set
    /// walk. A malformed graph is handled defensively: a job on a cycle keeps depth 0 and
    /// references to unknown keys are ignored.
    /// </summary>
    public static IReadOnlyList<DeployCenterJobExecution> TopologicalJobs(
        IReadOnlyList<DeployCenterJobExecution> jobs)
    {
        // TryAdd keeps the first job of a duplicate key; later duplicates still get sorted but
        // share that job's depth.
        var byKey = new Dictionary<string, DeployCenterJobExecution>(StringComparer.Ordinal);
        foreach (var job in jobs)
        {
            byKey.TryAdd(job.JobKey, job);
        }

        var depth = new Dictionary<string, int>(StringComparer.Ordinal);

        // Depth is the longest dependency chain below a job. For example, with A having no
        // dependencies, B depending on A, and C depending on A and B, the depths are A=0, B=1 and
        // C=2. The visiting set breaks cycles: a key met again while its chain is still open
        // counts as 0, and so does an unknown key.
        int Depth(string key, HashSet<string> visiting)
        {
            if (depth.TryGetValue(key, out var cached))
            {
                return cached;
            }

            if (!byKey.TryGetValue(key, out var job) || !visiting.Add(key))
            {
                return 0;
            }

            // Max over a non-empty list is safe here because the zero-dependency case is handled
            // first.
            var value = job.DependsOn.Count == 0
                ? 0
                : job.DependsOn.Max(dependency => Depth(dependency, visiting) + 1);
            // Removed only after the value is cached, so a diamond (two paths to the same job)
            // reuses the cache instead of seeing a false cycle.
            visiting.Remove(key);
            depth[key] = value;
            return value;
        }

        foreach (var job in jobs)
        {
            // A fresh visiting set for each root. Depths cached on earlier walks are reused, so
            // each key is computed once apart from cycle cases.
            Depth(job.JobKey, []);
        }

        // Sorts the original list, not byKey, so duplicate keys stay in the output. The three keys
        // make the order deterministic for equal depths.
        return [.. jobs
            .OrderBy(job => depth.TryGetValue(job.JobKey, out var value) ? value : 0)
            .ThenBy(job => job.Order)
            .ThenBy(job => job.JobKey, StringComparer.Ordinal)];
    }

    /// <summary>
    /// Jobs no other job depends on — the graph's final jobs (their artifacts are the
    /// pipeline's delivery). When the graph has no edges every job counts, so a single
    /// default job is final too.
    /// </summary>
    public static IReadOnlySet<string> FinalJobKeys(IReadOnlyList<DeployCenterJobExecution> jobs)
    {
        // Dependency keys are collected as written, including unknown ones. Those never match a
        // job, so they do not change the result.
        var referenced = new HashSet<string>(StringComparer.Ordinal);
        foreach (var job in jobs)
        {
            foreach (var dependency in job.DependsOn)
            {
                referenced.Add(dependency);
            }
        }

        return jobs
            .Select(job => job.JobKey)
            .Where(key => !referenced.Contains(key))
            .ToHashSet(StringComparer.Ordinal);
    }

    /// <summary>
    /// Whether the selected execution can be cancelled (Pending / Running only — a
    /// manual approval gate is resolved via approve / reject, not cancel).
    /// </summary>
    [SxAgentState("Whether the selected execution can be cancelled (Pending/Running only; a waiting-approval execution is resolved via approve/reject instead)")]
    public bool CanCancel =>
        Details?.Execution is { } execution
        && (execution.Status.Equals("Pending", StringComparison.OrdinalIgnoreCase)
            || execution.Status.Equals("Running", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Whether the selected execution can be retried / resumed from a step (terminal only).
    /// </summary>
    [SxAgentState("Whether the selected execution can be retried / resumed from a step (terminal only)")]
    public bool CanRetry =>
        Details?.Execution is { } execution && IsTerminalStatus(execution.Status);

    /// <summary>
    /// Whether the selected execution is paused at a manual approval gate — the approval
    /// zone appears only for it.
    /// </summary>
    [SxAgentState("Whether the selected execution is parked at a manual approval gate (approve/reject available)")]
    public bool CanApprove =>
        Details?.Execution is { } execution && IsWaitingApprovalStatus(execution.Status);

    /// <summary>
    /// The selected execution: its list row, else the loaded details' execution (a run outside the
    /// loaded list); null without a selection.
    /// </summary>
    public DeployCenterExecution? SelectedExecution =>
        _executions.FirstOrDefault(e => e.Id == SelectedExecutionId) ?? Details?.Execution;

    /// <summary>
    /// Details of the selected execution (the same as <see cref="Details"/>).
    /// </summary>
    public DeployCenterExecutionDetails? SelectedDetails => Details;

    /// <summary>
    /// Whether the pipeline version the selected execution ran is gone; the API reports no
    /// versions, so never.
    /// </summary>
    public bool SelectedVersionNotFound => false;

    /// <summary>
    /// Whether the preserved pipeline version of the selected execution is gone; the API reports
    /// no versions, so never.
    /// </summary>
    public bool SelectedPreservedVersionNotFound => false;

    /// <summary>
    /// Resolves a pipeline display name for a pipeline id through the catalog cache; the
    /// short id fallback keeps unresolved rows readable.
    /// </summary>
    public string PipelineName(Guid pipelineId) =>
        PipelineCatalog.TryGetValue(pipelineId, out var name) ? name : ShortId(pipelineId);

    /// <summary>
    /// Short 8-character display form of an execution or pipeline id; a full guid would be
    /// unreadable in admin tables.
    /// </summary>
    public static string ShortId(Guid id) => id.ToString("N")[..8];

    protected override ValueTask OnInitializeAsync(
        SxPresentationModelContext context,
        CancellationToken cancellationToken)
    {
        // The execution list is the overview — load it on entry.
        _ = LoadAsync();

        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Reloads the execution history (most recent first, archived rows included) and fills
    /// the pipeline names into the catalog cache.
    /// Label: <c>load-deployments</c>, Domain: <c>deploycenter-admin</c>,
    /// ReadOnly = true.
    /// </summary>
    [SxAgentAction("Reload the deployment execution history and the pipeline name catalog",
        Name = "load-deployments", Domain = Domain, ReadOnly = true)]
    public async Task LoadAsync()
    {
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            // Fixed at the 50 most recent executions. Archived rows are fetched as well so the
            // ShowArchived toggle works without another request.
            var result = await apiClient.ListRecentExecutionsAsync(
                    limit: 50, includeArchived: true)
                .ConfigureAwait(false);
            if (result.Success && result.Value is not null)
            {
                _executions = [.. result.Value];
            }
            else
            {
                Error = result.Error;
            }

            // Runs even when the list failed, so pipeline names can still load. Its own failures
            // are silent and leave Error as it was.
            await EnsureCatalogAsync().ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            Error = exception.Message;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>
    /// Opens one execution's details: summary, ordered steps with logs and the retry
    /// chain. A pending / running execution is then polled until it reaches a terminal
    /// status. Label: <c>open-execution</c>, Domain: <c>deploycenter-admin</c>,
    /// ReadOnly = true.
    /// </summary>
    [SxAgentAction("Open one deployment execution's details (summary, steps, logs, retry chain); a pending/running execution is then polled until it finishes",
        Name = "open-execution", Domain = Domain, ReadOnly = true)]
    public async Task OpenExecutionAsync(Guid executionId)
    {
        // Polling stops before the selection changes, so the old loop cannot refresh into the new
        // execution's state.
        StopPolling();
        SelectedExecutionId = executionId;
        Details = null;
        DetailsNotFound = false;
        DetailsLoading = true;
        Error = null;
        ResetJobViewState();
        NotifyChanged();

        // CancellationToken.None because this load belongs to the open action, not to a poll loop.
        // The selection check inside drops the result if another execution opens meanwhile.
        await RefreshDetailsCoreAsync(executionId, CancellationToken.None).ConfigureAwait(false);

        DetailsLoading = false;
        // Starts polling only if the loaded execution is non-terminal. A failed or 404 load leaves
        // Details null, and no loop starts.
        EnsurePolling();
        NotifyChanged();
    }

    /// <summary>
    /// Closes the details pane and stops polling.
    /// </summary>
    public void CloseDetails()
    {
        StopPolling();
        SelectedExecutionId = null;
        Details = null;
        DetailsNotFound = false;
        ResetJobViewState();
        NotifyChanged();
    }

    /// <summary>
    /// Clears the multi-job detail UI state (selected job panel, artifact list) and goes
    /// back to the dependency graph tab; loading a new execution starts from the graph.
    /// </summary>
    void ResetJobViewState()
    {
        SelectedJobKey = null;
        ActiveDetailTab = GraphTab;
        Artifacts = null;
    }

    /// <summary>
    /// Triggers a new deployment for a pipeline; <c>triggeredBy</c> is the current admin
    /// user. On success the execution list is reloaded and the new execution opens
    /// immediately — the detail pane polls it automatically until it finishes. On failure
    /// an inline <see cref="TriggerError"/> is set with the API's error text.
    /// Label: <c>trigger-deployment</c>, Domain: <c>deploycenter-admin</c>,
    /// Risk = Medium.
    /// </summary>
    [SxAgentAction("Trigger a new deployment for a pipeline (triggeredBy is the current admin user)",
        Name = "trigger-deployment", Domain = Domain, Risk = BrinoRexToolRiskLevel.Medium)]
    public async Task<bool> TriggerDeploymentAsync(Guid pipelineId, string? note = null)
    {
        TriggerBusy = true;
        TriggerError = null;
        NotifyChanged();
        try
        {
            // A blank note is sent as null and other notes are trimmed; TriggerNote itself is not
            // read here.
            var request = new DeployCenterTriggerRequest(
                pipelineId,
                TriggeredBy,
                string.IsNullOrWhiteSpace(note) ? null : note.Trim());
            var result = await apiClient.TriggerDeploymentAsync(request)
                .ConfigureAwait(false);
            // Failures from the API set only TriggerError, not Error. Exceptions from the client
            // are not caught here, but finally still clears TriggerBusy.
            if (!result.Success || result.Value is null)
            {
                TriggerError = result.Error;
                return false;
            }

            // The list reloads before the new execution opens, so the new row is present for
            // WriteBackRow to update.
            await LoadAsync().ConfigureAwait(false);
            await OpenExecutionAsync(result.Value.Id).ConfigureAwait(false);
            return true;
        }
        finally
        {
            TriggerBusy = false;
            NotifyChanged();
        }
    }

    /// <summary>
    /// Cancels the selected execution. The details are re-fetched afterwards so the
    /// Cancelled status shows up immediately. Label: <c>cancel-deployment</c>,
    /// Domain: <c>deploycenter-admin</c>, Risk = Low.
    /// </summary>
    [SxAgentAction("Cancel the selected pending/running deployment execution",
        Name = "cancel-deployment", Domain = Domain, Risk = BrinoRexToolRiskLevel.Low)]
    public async Task CancelSelectedAsync()
    {
        if (SelectedExecutionId is not { } id)
        {
            return;
        }

        Error = null;
        var result = await apiClient.CancelExecutionAsync(id).ConfigureAwait(false);
        if (!result.Success)
        {
            Error = result.Error;
        }

        // Refreshes even when cancel failed, so the pane shows the real current status.
        // EnsurePolling then stops polling if the status is now terminal.
        await RefreshDetailsCoreAsync(id, CancellationToken.None).ConfigureAwait(false);
        EnsurePolling();
        NotifyChanged();
    }

    /// <summary>
    /// Approves the selected execution paused at a manual approval gate: the gate step
    /// succeeds and the execution resumes. Label: <c>approve-deployment</c>,
    /// Domain: <c>deploycenter-admin</c>, Risk = Medium.
    /// </summary>
    [SxAgentAction("Approve the selected deployment execution waiting at a manual approval gate (the gate step succeeds and the deployment resumes)",
        Name = "approve-deployment", Domain = Domain, Risk = BrinoRexToolRiskLevel.Medium)]
    public Task ApproveSelectedAsync(string? comment = null) =>
        ResolveApprovalAsync(approve: true, comment);

    /// <summary>
    /// Rejects the selected execution paused at a manual approval gate: the gate step and
    /// the execution fail. Label: <c>reject-deployment</c>, Domain:
    /// <c>deploycenter-admin</c>, Risk = Medium.
    /// </summary>
    [SxAgentAction("Reject the selected deployment execution waiting at a manual approval gate (the gate step and the execution fail)",
        Name = "reject-deployment", Domain = Domain, Risk = BrinoRexToolRiskLevel.Medium)]
    public Task RejectSelectedAsync(string? comment = null) =>
        ResolveApprovalAsync(approve: false, comment);

    async Task ResolveApprovalAsync(bool approve, string? comment)
    {
        if (SelectedExecutionId is not { } id)
        {
            return;
        }

        ApprovalBusy = true;
        Error = null;
        NotifyChanged();
        try
        {
            // The passed comment is what gets sent. ApprovalComment is only cleared on success and
            // is never read here.
            var normalizedComment = string.IsNullOrWhiteSpace(comment) ? null : comment.Trim();
            // TriggeredBy is used as the name of the deciding reviewer, with the same display
            // name, user id, "admin" fallback.
            var result = approve
                ? await apiClient.ApproveExecutionAsync(id, TriggeredBy, normalizedComment)
                    .ConfigureAwait(false)
                : await apiClient.RejectExecutionAsync(id, TriggeredBy, normalizedComment)
                    .ConfigureAwait(false);
            if (!result.Success)
            {
                Error = result.Error;
            }
            else
            {
                ApprovalComment = "";
            }

            await RefreshDetailsCoreAsync(id, CancellationToken.None).ConfigureAwait(false);
            EnsurePolling();
        }
        finally
        {
            ApprovalBusy = false;
            NotifyChanged();
        }
    }

    /// <summary>
    /// Retries the selected finished execution from the beginning (new execution). On
    /// success the new execution opens and gets selected. Label:
    /// <c>retry-deployment</c>, Domain: <c>deploycenter-admin</c>, Risk = Medium.
    /// </summary>
    [SxAgentAction("Retry the selected finished deployment execution from the beginning; the view switches to the new execution",
        Name = "retry-deployment", Domain = Domain, Risk = BrinoRexToolRiskLevel.Medium)]
    public async Task RetrySelectedAsync()
    {
        if (SelectedExecutionId is not { } executionId)
        {
            return;
        }

        Error = null;
        NotifyChanged();
        var result = await apiClient.RetryExecutionAsync(executionId).ConfigureAwait(false);
        if (result.Success && result.Value is { } newExecution)
        {
            await LoadAsync().ConfigureAwait(false);
            await OpenExecutionAsync(newExecution.Id).ConfigureAwait(false);
        }
        else
        {
            Error = result.Error;
            NotifyChanged();
        }
    }

    /// <summary>
    /// Retries the selected finished execution from a specific step (1-based order).
    /// Legacy executions only; a multi-job execution is refused with a hint to use
    /// retry-failed-jobs. On success the new execution opens and gets selected. Label:
    /// <c>retry-deployment-from-step</c>, Domain: <c>deploycenter-admin</c>, Risk = Medium.
    /// </summary>
    [SxAgentAction("Retry the selected finished deployment execution from a specific step (1-based order); legacy executions only — a multi-job execution is retried with retry-failed-jobs instead; the view switches to the new execution",
        Name = "retry-deployment-from-step", Domain = Domain, Risk = BrinoRexToolRiskLevel.Medium)]
    public async Task RetrySelectedFromStepAsync(int order)
    {
        if (SelectedExecutionId is not { } executionId)
        {
            return;
        }

        // Checked on the client before any request, based on the loaded details. With no details
        // loaded this is false, and the request goes through.
        if (IsMultiJobExecution)
        {
            // A job graph has no "steps before"; point to the right path instead.
            Error = "This execution runs a job graph; retry-from-step only applies to legacy executions. Use retry-failed-jobs instead.";
            NotifyChanged();
            return;
        }

        Error = null;
        NotifyChanged();
        var result = await apiClient.RetryExecutionFromStepAsync(executionId, order)
            .ConfigureAwait(false);
        if (result.Success && result.Value is { } newExecution)
        {
            await LoadAsync().ConfigureAwait(false);
            await OpenExecutionAsync(newExecution.Id).ConfigureAwait(false);
        }
        else
        {
            Error = result.Error;
            NotifyChanged();
        }
    }

    /// <summary>
    /// Retries only the failed jobs of the selected multi-job execution; succeeded job
    /// results are reused. On success the new execution opens and gets selected. Label:
    /// <c>retry-failed-jobs</c>, Domain: <c>deploycenter-admin</c>, Risk = Medium.
    /// </summary>
    [SxAgentAction("Retry only the failed jobs of the selected multi-job execution (succeeded job results are reused); the view switches to the new execution",
        Name = "retry-failed-jobs", Domain = Domain, Risk = BrinoRexToolRiskLevel.Medium)]
    public async Task RetryFailedJobsAsync()
    {
        if (SelectedExecutionId is not { } executionId)
        {
            return;
        }

        Error = null;
        NotifyChanged();
        var result = await apiClient.RetryFailedJobsAsync(executionId).ConfigureAwait(false);
        if (result.Success && result.Value is { } newExecution)
        {
            await LoadAsync().ConfigureAwait(false);
            await OpenExecutionAsync(newExecution.Id).ConfigureAwait(false);
        }
        else
        {
            Error = result.Error;
            NotifyChanged();
        }
    }

    /// <summary>
    /// Selects one job of the multi-job execution graph and opens its panel (summary and
    /// step timeline); the detail view switches to the dependency graph tab. No-ops for a
    /// blank key. Label: <c>open-job</c>, Domain: <c>deploycenter-admin</c>,
    /// ReadOnly = true.
    /// </summary>
    [SxAgentAction("Select one job of the multi-job execution graph and open its panel (summary and step timeline); the detail view switches to the dependency graph tab",
        Name = "open-job", Domain = Domain, ReadOnly = true)]
    public void OpenJob(string jobKey)
    {
        if (string.IsNullOrWhiteSpace(jobKey))
        {
            return;
        }

        SelectedJobKey = jobKey;
        ActiveDetailTab = GraphTab;
        NotifyChanged();
    }

    /// <summary>
    /// Loads the artifact list of the selected execution. Each entry carries its producing
    /// job key, so the view groups artifacts per job; a failed load keeps any previously
    /// loaded list. Label: <c>load-artifacts</c>, Domain: <c>deploycenter-admin</c>,
    /// ReadOnly = true.
    /// </summary>
    [SxAgentAction("Load the artifact list of the selected execution (entries name their producing job key)",
        Name = "load-artifacts", Domain = Domain, ReadOnly = true)]
    public async Task LoadArtifactsAsync()
    {
        if (SelectedExecutionId is not { } executionId)
        {
            return;
        }

        ArtifactsLoading = true;
        NotifyChanged();
        try
        {
            var result = await apiClient.ListArtifactsAsync(executionId).ConfigureAwait(false);
            // The artifact reply is dropped if another execution was selected while it loaded, so
            // one run's artifacts never appear under another. On failure, earlier Artifacts are
            // kept.
            if (SelectedExecutionId != executionId)
            {
                // The selection moved to another execution while the request ran.
                return;
            }

            if (result.Success && result.Value is { } artifacts)
            {
                Artifacts = artifacts;
            }
            else
            {
                Error = result.Error;
            }
        }
        finally
        {
            ArtifactsLoading = false;
            NotifyChanged();
        }
    }

    /// <summary>
    /// Switches the multi-job detail view tab (<see cref="GraphTab"/>,
    /// <see cref="LanesTab"/> or <see cref="ArtifactsTab"/>); lazily loads the artifact
    /// list the first time the artifacts tab opens for the selected execution. Unknown
    /// tab values are ignored.
    /// </summary>
    public async Task SetActiveDetailTabAsync(string tab)
    {
        // Constant patterns keep unknown or differently cased values from ever becoming
        // ActiveDetailTab.
        if (tab is not (GraphTab or LanesTab or ArtifactsTab))
        {
            return;
        }

        ActiveDetailTab = tab;
        NotifyChanged();
        // Loads only on the first visit to the tab per execution. ResetJobViewState sets Artifacts
        // back to null, so a new selection loads again. The busy check avoids a second parallel
        // request.
        if (tab == ArtifactsTab && Artifacts is null && !ArtifactsLoading)
        {
            await LoadArtifactsAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Archives the selected execution (archiving is the only "deletion" path; there is
    /// no hard delete). The execution then shows an "Archived" badge and drops out of the
    /// default list. Label: <c>archive-deployment</c>, Domain: <c>deploycenter-admin</c>,
    /// Risk = Low.
    /// </summary>
    [SxAgentAction("Archive the selected deployment execution (archiving is the only cleanup path; there is no hard delete)",
        Name = "archive-deployment", Domain = Domain, Risk = BrinoRexToolRiskLevel.Low)]
    public async Task ArchiveSelectedAsync()
    {
        if (SelectedExecutionId is not { } id)
        {
            return;
        }

        Error = null;
        var result = await apiClient.ArchiveExecutionAsync(id).ConfigureAwait(false);
        if (!result.Success)
        {
            Error = result.Error;
            NotifyChanged();
            return;
        }

        ApplyArchivedFlag(id, true);
    }

    /// <summary>
    /// Unarchives the selected execution. Label: <c>unarchive-deployment</c>, Domain:
    /// <c>deploycenter-admin</c>, Risk = Low.
    /// </summary>
    [SxAgentAction("Unarchive the selected deployment execution",
        Name = "unarchive-deployment", Domain = Domain, Risk = BrinoRexToolRiskLevel.Low)]
    public async Task UnarchiveSelectedAsync()
    {
        if (SelectedExecutionId is not { } id)
        {
            return;
        }

        Error = null;
        var result = await apiClient.UnarchiveExecutionAsync(id).ConfigureAwait(false);
        if (!result.Success)
        {
            Error = result.Error;
            NotifyChanged();
            return;
        }

        ApplyArchivedFlag(id, false);
    }

    /// <summary>
    /// Archives several executions at once (ids already known as archived are skipped);
    /// the result of the last batch (requested vs archived counts) stays available in
    /// <see cref="LastBatchArchive"/>. Label: <c>batch-archive-deployments</c>, Domain:
    /// <c>deploycenter-admin</c>, Risk = Low.
    /// </summary>
    [SxAgentAction("Archive several deployment executions at once (already-archived ids are skipped)",
        Name = "batch-archive-deployments", Domain = Domain, Risk = BrinoRexToolRiskLevel.Low)]
    public async Task BatchArchiveAsync(IReadOnlyList<Guid> ids)
    {
        Error = null;
        // Duplicates are dropped, and ids already archived in the loaded list are skipped. Ids not
        // found in the list are still sent, since only a known archived row is skipped. If nothing
        // is left, a 0/0 result is recorded with no API call.
        var unique = ids.Distinct().Where(id =>
                _executions.FirstOrDefault(e => e.Id == id) is not { IsArchived: true })
            .ToArray();
        if (unique.Length == 0)
        {
            LastBatchArchive = new DeployCenterBatchArchiveResult(0, 0);
            NotifyChanged();
            return;
        }

        var result = await apiClient.BatchArchiveExecutionsAsync(unique).ConfigureAwait(false);
        if (result.Success && result.Value is { } summary)
        {
            LastBatchArchive = summary;
            // After a successful batch the checked rows are cleared and the list is reloaded, so
            // archived flags come from the service rather than being patched locally.
            _selectedIds.Clear();
            await LoadAsync().ConfigureAwait(false);
            return;
        }

        Error = result.Error;
        NotifyChanged();
    }

    /// <summary>
    /// Sets (or clears) the pipeline filter of the list (local re-filter, no API call).
    /// </summary>
    public void SetPipelineFilter(Guid? pipelineId)
    {
        PipelineFilter = pipelineId;
        NotifyChanged();
    }

    /// <summary>
    /// Sets (or clears, empty string) the status filter of the list.
    /// </summary>
    public void SetStatusFilter(string? status)
    {
        // Whitespace clears the filter. Other values are kept as given and compared
        // case-insensitively in VisibleExecutions.
        StatusFilter = string.IsNullOrWhiteSpace(status) ? null : status;
        NotifyChanged();
    }

    /// <summary>
    /// Toggles whether archived executions appear in the list.
    /// </summary>
    public void SetShowArchived(bool show)
    {
        ShowArchived = show;
        NotifyChanged();
    }

    /// <summary>
    /// Checks or unchecks one row for batch archiving.
    /// </summary>
    public void SetRowSelected(Guid executionId, bool selected)
    {
        if (selected)
        {
            _selectedIds.Add(executionId);
        }
        else
        {
            _selectedIds.Remove(executionId);
        }

        NotifyChanged();
    }

    /// <summary>
    /// Clears the checked rows.
    /// </summary>
    public void ClearSelection()
    {
        _selectedIds.Clear();
        NotifyChanged();
    }

    /// <summary>
    /// Dismisses the batch-archive result banner.
    /// </summary>
    public void DismissBatchArchiveResult()
    {
        LastBatchArchive = null;
        NotifyChanged();
    }

    /// <summary>
    /// Resets the trigger dialog inputs; <paramref name="preselectPipelineId"/> (e.g. the
    /// view "trigger" button) preselects a pipeline and cascades its project into view.
    /// </summary>
    public async Task PrepareTriggerAsync(Guid? preselectPipelineId = null)
    {
        Error = null;
        TriggerError = null;
        TriggerNote = "";
        TriggerProjectId = null;
        TriggerPipelineId = null;
        TriggerPipelines = Array.Empty<DeployCenterPipeline>();
        NotifyChanged();

        // Loads the catalog only when no projects are known. EnsureCatalogAsync also returns early
        // once any pipeline name is cached.
        if (Projects.Count == 0)
        {
            await EnsureCatalogAsync().ConfigureAwait(false);
            NotifyChanged();
        }

        if (preselectPipelineId is not { } pipelineId)
        {
            return;
        }

        // The pipeline is fetched to find its project. It is selected only if the cascaded list
        // for that project actually contains it. If the lookup fails, the dialog stays reset with
        // no error.
        var result = await apiClient.GetPipelineAsync(pipelineId).ConfigureAwait(false);
        if (result.Success && result.Value is { } pipeline)
        {
            await SetTriggerProjectAsync(pipeline.ProjectId).ConfigureAwait(false);
            TriggerPipelineId = TriggerPipelines.Any(p => p.Id == pipelineId)
                ? pipelineId
                : null;
            NotifyChanged();
        }
    }

    /// <summary>
    /// Sets the trigger project and cascades its pipeline list; the pipeline selection is
    /// cleared so a stale pipeline from another project can never be submitted.
    /// </summary>
    public async Task SetTriggerProjectAsync(Guid? projectId)
    {
        TriggerProjectId = projectId;
        TriggerPipelineId = null;
        TriggerPipelines = Array.Empty<DeployCenterPipeline>();
        TriggerError = null;
        NotifyChanged();

        if (projectId is not { } selectedProjectId)
        {
            return;
        }

        // The project may change while this request runs; a reply for a project that is no longer
        // selected is discarded so its pipelines never show under another project.
        var result = await apiClient.ListPipelinesAsync(selectedProjectId).ConfigureAwait(false);
        if (TriggerProjectId != selectedProjectId)
        {
            return;
        }

        if (result.Success && result.Value is not null)
        {
            TriggerPipelines = result.Value;
        }
        else
        {
            TriggerError = result.Error;
        }

        NotifyChanged();
    }

    /// <summary>
    /// Sets the trigger pipeline selection.
    /// </summary>
    public void SetTriggerPipeline(Guid? pipelineId)
    {
        TriggerPipelineId = pipelineId;
        TriggerError = null;
        NotifyChanged();
    }

    /// <summary>
    /// Filled once: a non-empty catalog is never reloaded, so pipelines added later resolve to
    /// ShortId until a new page model. If the project list fails, nothing is set. A project whose
    /// pipelines fail to load just adds no names.
    /// </summary>
    async Task EnsureCatalogAsync()
    {
        if (PipelineCatalog.Count > 0)
        {
            return;
        }

        var projects = await apiClient.ListProjectsAsync().ConfigureAwait(false);
        if (!projects.Success || projects.Value is null)
        {
            return;
        }

        Projects = projects.Value;
        var catalog = new Dictionary<Guid, string>();
        foreach (var project in projects.Value)
        {
            var pipelines = await apiClient.ListPipelinesAsync(project.Id).ConfigureAwait(false);
            if (pipelines.Success && pipelines.Value is not null)
            {
                foreach (var pipeline in pipelines.Value)
                {
                    catalog[pipeline.Id] = pipeline.Name;
                }
            }
        }

        // Assigned as a whole after all projects are read, so readers never see a half-filled
        // dictionary.
        PipelineCatalog = catalog;
    }

    /// <summary>
    /// Every detail load ends here, whether from open, poll, cancel or approval. The result is
    /// dropped when the selection moved during the request, so a slow reply for an old execution
    /// never overwrites the pane of a new one.
    /// </summary>
    async Task RefreshDetailsCoreAsync(Guid executionId, CancellationToken cancellationToken)
    {
        // Captured before the await, so a change from non-terminal to terminal during this refresh
        // can be detected below.
        var wasTerminal = Details?.Execution is { } previous && IsTerminalStatus(previous.Status);

        var result = await apiClient.GetExecutionDetailsAsync(executionId, cancellationToken)
            .ConfigureAwait(false);
        if (SelectedExecutionId != executionId)
        {
            return;
        }

        if (result.Success && result.Value is { } details)
        {
            Details = details;
            DetailsNotFound = false;
            WriteBackRow(details.Execution);

            // When the execution reaches a terminal state while this session watches it,
            // refresh an already loaded artifact list so it shows the final set.
            if (!wasTerminal && IsTerminalStatus(details.Execution.Status)
                && Artifacts is not null && !ArtifactsLoading)
            {
                await LoadArtifactsAsync().ConfigureAwait(false);
            }
        }
        else if (result.StatusCode == HttpStatusCode.NotFound)
        {
            Details = null;
            DetailsNotFound = true;
        }
        else
        {
            Error = result.Error;
        }

        NotifyChanged();
    }

    /// <summary>
    /// Reflects a freshly loaded execution row back into the list cache so status shows up
    /// there too (the list does no polling of its own).
    /// </summary>
    void WriteBackRow(DeployCenterExecution execution)
    {
        // Only rows already in the loaded list are updated. An execution outside the recent 50 is
        // not added.
        var index = _executions.FindIndex(e => e.Id == execution.Id);
        if (index >= 0)
        {
            _executions[index] = execution;
        }
    }

    void ApplyArchivedFlag(Guid executionId, bool archived)
    {
        var index = _executions.FindIndex(e => e.Id == executionId);
        if (index >= 0)
        {
            // Records are copied with the new flag on both the list row and the open details, so
            // the badge and the default filter update without a reload.
            _executions[index] = _executions[index] with { IsArchived = archived };
        }

        if (Details is { } details && details.Execution.Id == executionId)
        {
            Details = details with { Execution = details.Execution with { IsArchived = archived } };
        }

        NotifyChanged();
    }

    /// <summary>
    /// Keeps the rule that at most one poll loop runs. A missing selection, missing details or a
    /// terminal status stops polling. A loop that is already running is left alone, so calling this
    /// again after each action never stacks loops.
    /// </summary>
    void EnsurePolling()
    {
        if (SelectedExecutionId is null
            || Details?.Execution is not { } execution
            || IsTerminalStatus(execution.Status))
        {
            StopPolling();
            return;
        }

        if (_pollCts is not null)
        {
            return;
        }

        var cts = new CancellationTokenSource();
        _pollCts = cts;
        IsPolling = true;
        _pollTask = PollLoopAsync(cts);
    }

    /// <summary>
    /// Cancels without awaiting. The loop ends on its own through OperationCanceledException, and
    /// its finally block sees that _pollCts no longer matches and skips the reset.
    /// </summary>
    void StopPolling()
    {
        var cts = _pollCts;
        if (cts is null)
        {
            return;
        }

        _pollCts = null;
        IsPolling = false;
        // The loop may have ended and disposed the source since it was read; nothing is left to
        // cancel then.
        try
        {
            cts.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// Runs until cancelled, the selection clears or the details turn terminal or fail to load. The
    /// finally block clears _pollCts and IsPolling only if they still belong to this loop, so a
    /// loop that ends late cannot undo a newer loop started by EnsurePolling.
    /// </summary>
    async Task PollLoopAsync(CancellationTokenSource cts)
    {
        var token = cts.Token;
        try
        {
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(PollInterval, token).ConfigureAwait(false);
                if (SelectedExecutionId is not { } id)
                {
                    break;
                }

                await RefreshDetailsCoreAsync(id, token).ConfigureAwait(false);
                if (Details?.Execution is not { } execution || IsTerminalStatus(execution.Status))
                {
                    break;
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // StopPolling has already set _pollCts to null or a newer loop has replaced it, so
            // only the owning loop resets the flag and raises a change.
            if (ReferenceEquals(_pollCts, cts))
            {
                _pollCts = null;
                IsPolling = false;
                NotifyChanged();
            }

            // The loop owns its token source and disposes it here; StopPolling only cancels it and
            // ignores a source that this block has already disposed.
            cts.Dispose();
        }
    }

    /// <summary>
    /// Stops the loop and waits for it so no refresh touches the model after disposal. Any
    /// exception from the loop is swallowed because disposal must finish.
    /// </summary>
    protected override async ValueTask DisposeAsyncCore()
    {
        StopPolling();
        if (_pollTask is not null)
        {
            try
            {
                // Cancellation surfaces as OperationCanceledException inside the loop and is
                // caught there, so awaiting normally completes.
                await _pollTask.ConfigureAwait(false);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Returns the first value that is not blank. The literal "admin" at the end of the TriggeredBy
    /// call means the empty fallback is never reached there.
    /// </summary>
    static string FirstNonEmpty(params string[] values) =>
        values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value)) ?? string.Empty;
}
