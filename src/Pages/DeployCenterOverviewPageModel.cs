using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.Blazor.Presentation;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// Deploy Center section page object: the engine's dashboard summary and the latest deployments.
/// </summary>
[SxAgentObject("Deploy Center Overview", Name = "deployCenterOverview", Description = "Deploy Center dashboard summary and recent deployments.")]
[SxAgentRoute("/admin/deploycenter", DisplayName = "Deploy Center")]
public sealed class DeployCenterOverviewPageModel : SxPageModel
{
    /// <summary>Capability domain id.</summary>
    private const string Domain = "deploycenter-admin";

    /// <summary>How many recent deployments the overview shows.</summary>
    private const int RecentLimit = 10;

    private readonly DeployCenterAdminApiClient _apiClient;

    /// <summary>Creates the page object.</summary>
    public DeployCenterOverviewPageModel(DeployCenterAdminApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    /// <summary>The last summary probe; it carries its own failure when the engine gives no summary.</summary>
    [SxAgentState("Dashboard summary probe: availability, engine status and counts of projects, recent deployments and service monitors, or the error when unavailable")]
    public DeployCenterDashboardSummaryProbe? Summary { get; private set; }

    /// <summary>The latest deployments, newest first.</summary>
    [SxAgentState("Latest deployments, newest first (pipeline, status, trigger, note, time)")]
    public IReadOnlyList<DeployCenterRecentDeploymentRow> RecentDeployments { get; private set; } = [];

    /// <summary>Whether a request is in flight.</summary>
    [SxAgentState("Whether a request is currently running")]
    public bool Loading { get; private set; }

    /// <summary>Error message of the last failed request, null when it succeeded.</summary>
    [SxAgentState("Error message of the last failed request, null when it succeeded")]
    public string? Error { get; private set; }

    /// <inheritdoc />
    protected override ValueTask OnInitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken)
    {
        _ = LoadAsync();
        return ValueTask.CompletedTask;
    }

    /// <summary>Reloads the summary and the recent deployments.</summary>
    [SxAgentAction("Reload the dashboard summary and the recent deployments", Name = "load-overview", Domain = Domain, ReadOnly = true)]
    public async Task LoadAsync()
    {
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            Summary = await _apiClient.ReadDashboardSummaryAsync().ConfigureAwait(false);
            var executions = await _apiClient.ListRecentExecutionsAsync(limit: RecentLimit, includeArchived: false).ConfigureAwait(false);
            if (!executions.Success || executions.Value is null)
            {
                // The previous rows stay beside the error.
                Error = DeployCenterApiErrors.ToMessage(executions.Error, executions.StatusCode);
                return;
            }

            Dictionary<Guid, string> names = await ReadPipelineNamesAsync().ConfigureAwait(false);
            RecentDeployments = executions.Value
                .Select(e => new DeployCenterRecentDeploymentRow(e.Id, names.GetValueOrDefault(e.PipelineId) ?? "—", e.Status, e.TriggeredBy, e.TriggerKind ?? "", e.Note ?? "", e.CreatedAt))
                .ToList();
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Pipeline names by id across all projects; a failed list just adds no names.</summary>
    private async Task<Dictionary<Guid, string>> ReadPipelineNamesAsync()
    {
        var names = new Dictionary<Guid, string>();
        var projects = await _apiClient.ListProjectsAsync(includeArchived: true).ConfigureAwait(false);
        foreach (var project in projects.Value ?? [])
        {
            var pipelines = await _apiClient.ListPipelinesAsync(project.Id).ConfigureAwait(false);
            foreach (var pipeline in pipelines.Value ?? [])
            {
                names[pipeline.Id] = pipeline.Name;
            }
        }

        return names;
    }
}
