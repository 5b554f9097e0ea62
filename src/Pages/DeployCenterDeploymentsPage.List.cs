using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.Core.Localization;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// Deployments page: the model's creation, the query parameters that open an execution or the
/// trigger form, the list filters and the execution list with its shared cell helpers.
/// </summary>
public partial class DeployCenterDeploymentsPage
{
    /// <summary>Texts for the static cell helpers, which the detail view shares.</summary>
    private static readonly BrinoRexLocalizer Texts = new();

    /// <summary>Execution to show, from <c>?executionId=</c> (list rows and runner job links).</summary>
    [SupplyParameterFromQuery(Name = "executionId")]
    private Guid? ExecutionIdQuery { get; set; }

    /// <summary>Pipeline to trigger, from <c>?triggerPipelineId=</c> (the project detail page).</summary>
    [SupplyParameterFromQuery(Name = "triggerPipelineId")]
    private Guid? TriggerPipelineIdQuery { get; set; }

    /// <summary>
    /// Builds the page model without registering it in DI; constructor parameters are resolved from
    /// the given provider.
    /// </summary>
    private DeployCenterDeploymentsPageModel CreateModel(IServiceProvider services)
        => ActivatorUtilities.CreateInstance<DeployCenterDeploymentsPageModel>(services);

    /// <summary>
    /// Later query changes reach the model here; on the first parameter set the host has not built
    /// the model yet, so <see cref="OnAfterRenderAsync"/> applies the query once it has.
    /// </summary>
    protected override Task OnParametersSetAsync()
        => _model is null ? Task.CompletedTask : ApplyQueryAsync();

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && _model is not null)
        {
            await ApplyQueryAsync();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Opens the execution the query names (or closes the details when it names none) and opens the
    /// trigger form for <c>triggerPipelineId</c> once.
    /// </summary>
    private async Task ApplyQueryAsync()
    {
        if (ExecutionIdQuery is { } executionId)
        {
            if (executionId != _model.SelectedExecutionId)
            {
                await _model.OpenExecutionAsync(executionId);
            }
        }
        else if (_model.SelectedExecutionId is not null)
        {
            _model.CloseDetails();
        }

        if (!_triggerParamHandled && TriggerPipelineIdQuery is { } pipelineId)
        {
            _triggerParamHandled = true;
            await OpenTriggerDialogAsync(pipelineId);
        }
    }

    /// <summary>Opens the trigger form, reset, with a pipeline preselected when one is given.</summary>
    private async Task OpenTriggerDialogAsync(Guid? preselectPipelineId)
    {
        _showTrigger = true;
        await _model.PrepareTriggerAsync(preselectPipelineId);
    }

    /// <summary>Back to the list: the query loses its execution id, which closes the details.</summary>
    private Task ReturnToListAsync()
    {
        Navigation.NavigateTo(BasePath);
        return Task.CompletedTask;
    }

    /// <summary>
    /// After an action opened another execution (trigger, retries), puts its id in the address so
    /// the query and the selection agree.
    /// </summary>
    private void SyncAddress(DeployCenterDeploymentsPageModel model)
    {
        if (model.SelectedExecutionId is { } id && id != ExecutionIdQuery)
        {
            Navigation.NavigateTo(RowHref(id));
        }
    }

    /// <summary>Guid.Empty ("all pipelines") first, then every known pipeline by name.</summary>
    private static IEnumerable<Guid> PipelineFilterOptions(DeployCenterDeploymentsPageModel model)
        => [Guid.Empty, .. model.PipelineCatalog.Keys.Union(model.Executions.Select(e => e.PipelineId)).OrderBy(model.PipelineName)];

    private string PipelineFilterLabel(DeployCenterDeploymentsPageModel model, Guid pipelineId)
        => pipelineId == Guid.Empty ? L["DeployCenterAdmin.Deployments.Filter.AllPipelines"] : model.PipelineName(pipelineId);

    /// <summary>The "all statuses" sentinel first, then the statuses the model knows.</summary>
    private static IEnumerable<string> StatusFilterOptions => [AllStatusesSentinel, .. DeployCenterDeploymentsPageModel.KnownStatuses];

    private string StatusFilterLabel(string status)
        => status == AllStatusesSentinel ? L["DeployCenterAdmin.Deployments.Filter.AllStatuses"] : status;

    /// <summary>
    /// The rows under the current filters: a checkbox for batch archiving and a link that opens the
    /// execution through the query; the open one is marked current.
    /// </summary>
    private RenderFragment ExecutionList(DeployCenterDeploymentsPageModel model) => list =>
    {
        var rows = model.VisibleExecutions;
        if (rows.Count == 0)
        {
            if (!model.Loading)
            {
                list.OpenElement(0, "div");
                list.AddAttribute(1, "class", "sx-dcd-empty");
                list.OpenComponent<SxIcon>(2);
                list.AddComponentParameter(3, "Name", model.Executions.Count == 0 ? "rocket" : "filter");
                list.CloseComponent();
                list.OpenComponent<SxTypography>(4);
                list.AddComponentParameter(5, "Variant", TypographyVariant.Body);
                list.AddComponentParameter(6, "ChildContent", (RenderFragment)(text => text.AddContent(0,
                    model.Executions.Count == 0 ? L["DeployCenterAdmin.Deployments.Empty"] : L["DeployCenterAdmin.Deployments.Empty.Filtered"])));
                list.CloseComponent();
                list.CloseElement();
            }

            return;
        }

        foreach (var execution in rows)
        {
            var id = execution.Id;
            list.OpenElement(10, "div");
            list.SetKey(id);
            list.AddAttribute(11, "class", id == model.SelectedExecutionId ? "sx-dcd-row sx-dcd-row--current" : "sx-dcd-row");
            list.OpenElement(12, "input");
            list.AddAttribute(13, "type", "checkbox");
            list.AddAttribute(14, "checked", model.SelectedIds.Contains(id));
            list.AddAttribute(15, "aria-label", L["DeployCenterAdmin.Deployments.Row.Select", DeployCenterDeploymentsPageModel.ShortId(id)]);
            list.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => model.SetRowSelected(id, e.Value is true)));
            list.CloseElement();
            list.OpenElement(17, "a");
            list.AddAttribute(18, "class", "sx-dcd-rowmain");
            list.AddAttribute(19, "href", RowHref(id));
            list.AddAttribute(20, "aria-current", id == model.SelectedExecutionId ? "page" : null);
            list.AddContent(21, StatusBadge(execution.Status));
            list.OpenElement(22, "span");
            list.AddAttribute(23, "class", "sx-dcd-row-pipeline");
            list.AddContent(24, model.PipelineName(execution.PipelineId));
            list.CloseElement();
            list.OpenElement(25, "span");
            list.AddAttribute(26, "class", "sx-dcd-row-by");
            list.AddContent(27, string.IsNullOrWhiteSpace(execution.Note) ? DescribeTrigger(execution.TriggerKind, execution.TriggeredBy) : execution.Note);
            list.CloseElement();
            if (execution.IsArchived)
            {
                list.OpenComponent<SxBadge>(28);
                list.AddComponentParameter(29, "Appearance", BadgeAppearance.Secondary);
                list.AddComponentParameter(30, "Content", L["DeployCenterAdmin.Deployments.Row.Archived"]);
                list.CloseComponent();
            }
            list.OpenElement(31, "span");
            list.AddAttribute(32, "class", "sx-dcd-row-time");
            list.AddAttribute(33, "title", FullTime(execution.CreatedAt));
            list.AddContent(34, RelativeTime(execution.CreatedAt));
            list.CloseElement();
            list.CloseElement();
            list.CloseElement();
        }
    };

    /// <summary>Link that opens an execution on this page.</summary>
    internal static string RowHref(Guid id) => $"{BasePath}?executionId={id}";

    /// <summary>An execution, job or step status as a badge coloured by its outcome.</summary>
    internal static RenderFragment StatusBadge(string status) => badge =>
    {
        badge.OpenElement(0, "span");
        badge.AddAttribute(1, "class", "sx-dcd-status");
        badge.OpenComponent<SxBadge>(2);
        badge.AddComponentParameter(3, "Appearance", status.ToLowerInvariant() switch
        {
            "succeeded" => BadgeAppearance.Success,
            "failed" => BadgeAppearance.Danger,
            "running" or "assigned" => BadgeAppearance.Informative,
            "waitingapproval" => BadgeAppearance.Warning,
            _ => BadgeAppearance.Neutral,
        });
        badge.AddComponentParameter(4, "Content", status);
        badge.CloseComponent();
        badge.CloseElement();
    };

    /// <summary>Local date and time to the second; a dash for a time not reached yet.</summary>
    internal static string FullTime(DateTimeOffset? at)
        => at?.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) ?? "—";

    /// <summary>How long ago, in the largest whole unit up to days.</summary>
    internal static string RelativeTime(DateTimeOffset at)
    {
        var age = DateTimeOffset.UtcNow - at;
        return age.TotalMinutes < 1 ? Texts["DeployCenterAdmin.Deployments.Time.JustNow"]
            : age.TotalHours < 1 ? Texts["DeployCenterAdmin.Deployments.Time.MinutesAgo", (int)age.TotalMinutes]
            : age.TotalDays < 1 ? Texts["DeployCenterAdmin.Deployments.Time.HoursAgo", (int)age.TotalHours]
            : Texts["DeployCenterAdmin.Deployments.Time.DaysAgo", (int)age.TotalDays];
    }

    /// <summary>Run time from start to end (to now while running); a dash before the start.</summary>
    internal static string FormatDuration(DateTimeOffset? start, DateTimeOffset? end)
    {
        if (start is not { } from)
        {
            return "—";
        }

        var span = (end ?? DateTimeOffset.UtcNow) - from;
        return span.TotalHours >= 1 ? $"{(int)span.TotalHours}h {span.Minutes}m {span.Seconds}s"
            : span.TotalMinutes >= 1 ? $"{span.Minutes}m {span.Seconds}s"
            : $"{Math.Max(0, span.Seconds)}s";
    }
}
