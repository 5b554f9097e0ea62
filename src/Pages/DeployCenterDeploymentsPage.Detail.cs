/*
 * Builds the detail pane of the deployments page directly with render-tree builders. DetailView
 * hands the detail component the page model, three callbacks and three fragment factories
 * (ApprovalPanel, DetailTabs, StepSection) as delegates. Act turns an action raised there into a
 * confirmation flag or the retry-from-step prompt, which the dialogs part of the class renders.
 * The tabs show a job graph laid out by dependency depth, an SVG lanes chart whose geometry comes
 * from BuildLanes, and the artifact list. The graph and the lanes select a job through
 * model.OpenJob, and the selected job's panel appears under the graph. Step sections keep their
 * open or closed state in _stepExpandOverrides, which is keyed by step id and survives re-renders.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>An action of the detail view that asks for confirmation first.</summary>
public enum DeployCenterDeploymentAction
{
    Cancel,
    Retry,
    /// <summary>
    /// This is the only action that needs the loaded step list, because it opens a step picker
    /// instead of a plain yes/no prompt.
    /// </summary>
    RetryFromStep,
    RetryFailedJobs,
}

/// <summary>
/// Deployments page: the detail pane (<see cref="DeployCenterDeploymentsDetail"/>) with the pieces
/// it takes from the page: the approval panel, the multi-job views (graph, lanes, artifacts, job
/// panel) and the step timeline.
/// </summary>
public partial class DeployCenterDeploymentsPage
{
    /// <summary>
    /// The sequence numbers 0–7 are fixed per parameter, so the renderer can diff this component
    /// across renders. The three Func parameters pass page methods as delegates, which lets the
    /// detail component build those sections with the page's state and localizer.
    /// </summary>
    private RenderFragment DetailView(DeployCenterDeploymentsPageModel model) => detail =>
    {
        detail.OpenComponent<DeployCenterDeploymentsDetail>(0);
        detail.AddComponentParameter(1, "Model", model);
        detail.AddComponentParameter(2, "OnReturnToList", EventCallback.Factory.Create(this, ReturnToListAsync));
        detail.AddComponentParameter(3, "OnAct", EventCallback.Factory.Create<DeployCenterDeploymentAction>(this, Act));
        // The bool picks the direction: true archives the selected execution and false unarchives
        // it. Either way the model call is the callback's task.
        detail.AddComponentParameter(4, "OnArchive", EventCallback.Factory.Create<bool>(this,
            archive => archive ? model.ArchiveSelectedAsync() : model.UnarchiveSelectedAsync()));
        detail.AddComponentParameter(5, "ApprovalPanel", new Func<DeployCenterDeploymentsPageModel, DeployCenterExecutionDetails, RenderFragment>(ApprovalPanel));
        detail.AddComponentParameter(6, "DetailTabs", new Func<DeployCenterDeploymentsPageModel, DeployCenterExecutionDetails, RenderFragment>(DetailTabs));
        detail.AddComponentParameter(7, "StepSection", new Func<DeployCenterExecutionStep, RenderFragment>(StepSection));
        detail.CloseComponent();
    };

    /// <summary>Raises the confirmation of an action; the dialog runs it.</summary>
    private void Act(DeployCenterDeploymentAction action)
    {
        // Only flags are set here; the model call runs later, from the dialog's confirm button.
        // RetryFromStep does nothing while _model.Details is null, because the picker needs the
        // details' steps to fill its options. Any other value falls through without effect.
        switch (action)
        {
            case DeployCenterDeploymentAction.Cancel:
                _confirmCancel = true;
                break;
            case DeployCenterDeploymentAction.Retry:
                _confirmRetry = true;
                break;
            case DeployCenterDeploymentAction.RetryFromStep when _model.Details is { } details:
                OpenRetryFromStepDialog(details);
                break;
            case DeployCenterDeploymentAction.RetryFailedJobs:
                _confirmRetryFailedJobs = true;
                break;
        }
    }

    /// <summary>The job parked at the manual approval gate, if the run has one.</summary>
    private static DeployCenterJobExecution? WaitingApprovalJob(DeployCenterExecutionDetails details)
        => details.Jobs?.FirstOrDefault(job => DeployCenterDeploymentsPageModel.IsWaitingApprovalStatus(job.Status));

    /// <summary>
    /// Falls back to the job key when the name is null, empty or whitespace. For example, Name "  "
    /// with JobKey "build" shows "build".
    /// </summary>
    private static string JobName(DeployCenterJobExecution job)
        => string.IsNullOrWhiteSpace(job.Name) ? job.JobKey : job.Name;

    /// <summary>
    /// Maps the model's tab name to the DOM id of its panel. Any other value, null included, goes
    /// to the graph id. The reverse mapping lives in the ActiveTabIdChanged handler in DetailTabs,
    /// and the two must stay in step.
    /// </summary>
    private static string TabDomId(string tab) => tab switch
    {
        DeployCenterDeploymentsPageModel.LanesTab => LanesTabDomId,
        DeployCenterDeploymentsPageModel.ArtifactsTab => ArtifactsTabDomId,
        _ => GraphTabDomId,
    };

    /// <summary>Graph, lanes and artifacts of a multi-job execution.</summary>
    private RenderFragment DetailTabs(DeployCenterDeploymentsPageModel model, DeployCenterExecutionDetails details) => views =>
    {
        // A null job list is treated as empty, so the graph shows its empty text and the lanes
        // chart has no rows or bars.
        var jobs = details.Jobs ?? [];
        views.OpenElement(0, "div");
        views.AddAttribute(1, "class", "sx-dcd-views");
        views.OpenComponent<SxTabs>(2);
        // SxTabs works with DOM ids while the model stores tab names, so the value is translated
        // here and translated back in the change handler.
        views.AddComponentParameter(3, "ActiveTabId", TabDomId(model.ActiveDetailTab));
        // An unrecognised id falls back to the graph tab, which mirrors TabDomId's default branch.
        views.AddComponentParameter(4, "ActiveTabIdChanged", EventCallback.Factory.Create<string>(this, domId => model.SetActiveDetailTabAsync(
            domId == LanesTabDomId ? DeployCenterDeploymentsPageModel.LanesTab
            : domId == ArtifactsTabDomId ? DeployCenterDeploymentsPageModel.ArtifactsTab
            : DeployCenterDeploymentsPageModel.GraphTab)));
        views.AddComponentParameter(5, "ChildContent", (RenderFragment)(tabs =>
        {
            tabs.AddContent(0, TabPanel(GraphTabDomId, "DeployCenterAdmin.Deployments.Detail.Tab.Graph", graph =>
            {
                graph.OpenElement(0, "div");
                graph.AddAttribute(1, "class", "sx-dcd-graph-wrap");
                graph.AddContent(2, JobGraph(model, jobs));
                graph.CloseElement();
                // The job panel sits under the graph only on the graph tab, and only while the
                // model has a selected job.
                if (model.SelectedJob is { } job)
                {
                    graph.AddContent(3, JobPanel(job));
                }
            }));
            tabs.AddContent(1, TabPanel(LanesTabDomId, "DeployCenterAdmin.Deployments.Detail.Tab.Lanes", lanes => lanes.AddContent(0, Lanes(model, jobs))));
            tabs.AddContent(2, TabPanel(ArtifactsTabDomId, "DeployCenterAdmin.Deployments.Detail.Tab.Artifacts", artifacts => artifacts.AddContent(0, ArtifactList(model))));
        }));
        views.CloseComponent();
        views.CloseElement();
    };

    /// <summary>
    /// Wraps content in an SxTabPanel. The panel's id must be one of the three DOM ids that
    /// TabDomId and the change handler translate.
    /// </summary>
    private RenderFragment TabPanel(string domId, string labelKey, RenderFragment content) => panel =>
    {
        panel.OpenComponent<SxTabPanel>(0);
        panel.AddComponentParameter(1, "Id", domId);
        panel.AddComponentParameter(2, "Label", L[labelKey]);
        panel.AddComponentParameter(3, "ChildContent", content);
        panel.CloseComponent();
    };

    /// <summary>
    /// The jobs in columns by dependency depth (a job stands right of what it needs); a job opens
    /// its panel.
    /// </summary>
    private RenderFragment JobGraph(DeployCenterDeploymentsPageModel model, IReadOnlyList<DeployCenterJobExecution> jobs) => graph =>
    {
        // With no jobs, only the empty text renders, and the builder returns before any depth
        // work.
        if (jobs.Count == 0)
        {
            graph.AddContent(0, L["DeployCenterAdmin.Deployments.Detail.Job.GraphEmpty"]);
            return;
        }

        // Ordinal comparison, so job keys that differ only in case are separate entries.
        var depth = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var job in DeployCenterDeploymentsPageModel.TopologicalJobs(jobs))
        {
            // Depth is 0 for a job without needs, otherwise one more than its deepest need; a need
            // not yet in the dictionary counts as 0. The result therefore depends on
            // TopologicalJobs listing needs before their dependents. Example: build has no needs →
            // 0; test needs build → 1; deploy needs build and test → max(0+1, 1+1) = 2.
            depth[job.JobKey] = job.DependsOn.Select(key => depth.TryGetValue(key, out var d) ? d + 1 : 0).DefaultIfEmpty(0).Max();
        }

        graph.OpenElement(1, "div");
        graph.AddAttribute(2, "class", "sx-dcd-graph");
        // TopologicalJobs is enumerated a second time here. GroupBy keeps first-appearance order,
        // so columns come in the order their first job appears in that sequence, and jobs keep
        // that order within a column.
        foreach (var column in DeployCenterDeploymentsPageModel.TopologicalJobs(jobs).GroupBy(job => depth[job.JobKey]))
        {
            graph.OpenElement(3, "div");
            // Keys on the column depth and on each job key let the renderer match elements across
            // renders by identity instead of by position.
            graph.SetKey(column.Key);
            graph.AddAttribute(4, "class", "sx-dcd-graph-column");
            foreach (var job in column)
            {
                graph.OpenElement(5, "button");
                graph.SetKey(job.JobKey);
                graph.AddAttribute(6, "type", "button");
                // The lower-cased status becomes a CSS modifier; for example, "Running" gives
                // sx-dcd-jobstatus--running.
                graph.AddAttribute(7, "class", $"sx-dcd-graph-job sx-dcd-jobstatus--{job.Status.ToLowerInvariant()}");
                // Marks the button of the job whose key equals the model's selected key.
                graph.AddAttribute(8, "aria-pressed", job.JobKey == model.SelectedJobKey ? "true" : "false");
                graph.AddAttribute(9, "data-agent-label", $"Open job {job.JobKey}");
                // Each iteration captures its own job, so each button passes its own key to the
                // model.
                graph.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => model.OpenJob(job.JobKey)));
                graph.OpenElement(11, "span");
                graph.AddAttribute(12, "class", "sx-dcd-step-name");
                graph.AddContent(13, JobName(job));
                graph.CloseElement();
                graph.AddContent(14, StatusBadge(job.Status));
                // The needs line appears only for jobs with dependencies, listing their keys
                // joined by ", " as an argument of the localized text.
                if (job.DependsOn.Count > 0)
                {
                    graph.OpenElement(15, "span");
                    graph.AddAttribute(16, "class", "sx-dcd-graph-needs");
                    graph.AddContent(17, L["DeployCenterAdmin.Deployments.Detail.Job.Needs", string.Join(", ", job.DependsOn)]);
                    graph.CloseElement();
                }
                graph.CloseElement();
            }
            graph.CloseElement();
        }
        graph.CloseElement();
    };

    /// <summary>The selected job: status, runner, attempt, times, its error and its steps.</summary>
    private RenderFragment JobPanel(DeployCenterJobExecution job) => panel =>
    {
        panel.OpenElement(0, "section");
        panel.AddAttribute(1, "class", "sx-dcd-jobpanel");
        panel.AddAttribute(2, "aria-label", JobName(job));
        panel.OpenElement(3, "div");
        panel.AddAttribute(4, "class", "sx-dcd-jobpanel-head");
        panel.OpenComponent<SxTypography>(5);
        panel.AddComponentParameter(6, "Variant", TypographyVariant.Subtitle1);
        panel.AddComponentParameter(7, "ChildContent", (RenderFragment)(name => name.AddContent(0, JobName(job))));
        panel.CloseComponent();
        panel.AddContent(8, StatusBadge(job.Status));
        panel.OpenElement(9, "span");
        panel.AddAttribute(10, "class", "sx-dcd-step-times");
        // A blank runner name shows as "—". Runner, attempt and formatted duration are passed as
        // format arguments to the localized summary text.
        panel.AddContent(11, L["DeployCenterAdmin.Deployments.Detail.Job.Summary",
            string.IsNullOrWhiteSpace(job.RunnerName) ? "—" : job.RunnerName, job.Attempt, FormatDuration(job.StartedAt, job.FinishedAt)]);
        panel.CloseElement();
        panel.CloseElement();
        // The error bar appears only when Error has non-whitespace text.
        if (!string.IsNullOrWhiteSpace(job.Error))
        {
            panel.OpenComponent<SxMessageBar>(12);
            panel.AddComponentParameter(13, "Intent", MessageIntent.Error);
            panel.AddComponentParameter(14, "ChildContent", (RenderFragment)(error => error.AddContent(0, job.Error)));
            panel.CloseComponent();
        }
        panel.OpenElement(15, "div");
        panel.AddAttribute(16, "class", "sx-dcd-jobpanel-steps");
        // Reuses StepSection, so a step's expanded state comes from the same _stepExpandOverrides
        // entry wherever that step renders.
        foreach (var step in job.Steps)
        {
            panel.AddContent(17, StepSection(step));
        }
        panel.CloseElement();
        panel.CloseElement();
    };

    /// <summary>
    /// One lane per runner with a bar per started job, on a time axis from the first start to the
    /// last finish (or now, marked, while a job runs); a bar opens its job.
    /// </summary>
    private RenderFragment Lanes(DeployCenterDeploymentsPageModel model, IReadOnlyList<DeployCenterJobExecution> jobs) => lanes =>
    {
        // BuildLanes computes all positions and sizes; this builder only turns them into SVG
        // elements, in drawing order: grid, rows, bars, then the now line on top.
        var lane = BuildLanes(jobs);
        lanes.OpenElement(0, "div");
        lanes.AddAttribute(1, "class", "sx-dcd-lanes-wrap");
        lanes.OpenElement(2, "svg");
        lanes.AddAttribute(3, "width", lane.Width);
        lanes.AddAttribute(4, "height", lane.Height);
        lanes.AddAttribute(5, "viewBox", $"0 0 {lane.Width} {lane.Height}");
        lanes.AddAttribute(6, "role", "img");
        lanes.AddAttribute(7, "aria-label", L["DeployCenterAdmin.Deployments.Detail.Lanes.Label"]);
        // Each tick draws a vertical grid line from the bottom of the axis band down to the bottom
        // padding. Its label sits 8 px above the band's lower edge.
        foreach (var tick in lane.Ticks)
        {
            lanes.OpenElement(8, "line");
            lanes.AddAttribute(9, "class", "sx-dcd-lane-grid");
            lanes.AddAttribute(10, "x1", Px(tick.X));
            lanes.AddAttribute(11, "x2", Px(tick.X));
            lanes.AddAttribute(12, "y1", LaneAxisHeight);
            lanes.AddAttribute(13, "y2", lane.Height - LanePadBottom);
            lanes.CloseElement();
            lanes.OpenElement(14, "text");
            lanes.AddAttribute(15, "class", "sx-dcd-lane-tick");
            lanes.AddAttribute(16, "x", Px(tick.X));
            lanes.AddAttribute(17, "y", LaneAxisHeight - 8);
            lanes.AddAttribute(18, "text-anchor", tick.Anchor);
            lanes.AddContent(19, tick.Label);
            lanes.CloseElement();
        }
        // Row i starts at LaneAxisHeight + i × LaneRowHeight, matching the runner index BuildLanes
        // used for the bars' y. The separator lies on the row's bottom edge, and the name is
        // placed just below mid-row (the +4 lowers its baseline).
        for (int i = 0; i < lane.Runners.Count; i++)
        {
            int top = LaneAxisHeight + i * LaneRowHeight;
            lanes.OpenElement(20, "line");
            lanes.AddAttribute(21, "class", "sx-dcd-lane-row");
            lanes.AddAttribute(22, "x1", 0);
            lanes.AddAttribute(23, "x2", lane.Width - LanePadRight);
            lanes.AddAttribute(24, "y1", top + LaneRowHeight);
            lanes.AddAttribute(25, "y2", top + LaneRowHeight);
            lanes.CloseElement();
            lanes.OpenElement(26, "text");
            lanes.AddAttribute(27, "class", "sx-dcd-lane-runner");
            lanes.AddAttribute(28, "x", 0);
            lanes.AddAttribute(29, "y", top + LaneRowHeight / 2 + 4);
            lanes.AddContent(30, lane.Runners[i]);
            lanes.CloseElement();
        }
        // Each bar is a focusable group with a button role. Clicking it passes the job's key to
        // model.OpenJob, just like the graph buttons.
        foreach (var bar in lane.Bars)
        {
            var job = bar.Job;
            lanes.OpenElement(31, "g");
            lanes.AddAttribute(32, "class", "sx-dcd-lane-job");
            lanes.AddAttribute(33, "tabindex", 0);
            lanes.AddAttribute(34, "role", "button");
            lanes.AddAttribute(35, "aria-label", JobName(job));
            lanes.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => model.OpenJob(job.JobKey)));
            lanes.OpenElement(37, "rect");
            lanes.AddAttribute(38, "class", $"sx-dcd-lane-bar sx-dcd-lane-bar--{job.Status.ToLowerInvariant()}");
            lanes.AddAttribute(39, "x", Px(bar.X));
            lanes.AddAttribute(40, "y", Px(bar.Y));
            lanes.AddAttribute(41, "width", Px(bar.Width));
            lanes.AddAttribute(42, "height", Px(bar.Height));
            lanes.OpenElement(43, "title");
            // The SVG title gives the bar a hover text of name, status and duration.
            lanes.AddContent(44, $"{JobName(job)} · {job.Status} · {FormatDuration(job.StartedAt, job.FinishedAt)}");
            lanes.CloseElement();
            lanes.CloseElement();
            lanes.CloseElement();
        }
        // NowX is set only while some started job has not finished, so finished runs get no now
        // line.
        if (lane.NowX is { } nowX)
        {
            lanes.OpenElement(45, "line");
            lanes.AddAttribute(46, "class", "sx-dcd-lane-now");
            lanes.AddAttribute(47, "x1", Px(nowX));
            lanes.AddAttribute(48, "x2", Px(nowX));
            lanes.AddAttribute(49, "y1", LaneAxisHeight);
            lanes.AddAttribute(50, "y2", lane.Height - LanePadBottom);
            lanes.CloseElement();
        }
        lanes.CloseElement();
        lanes.CloseElement();
    };

    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator in SVG attributes under any UI
    /// culture. The format "0.#" keeps at most one decimal, so 123.456 gives "123.5" and 40.0 gives
    /// "40".
    /// </summary>
    private static string Px(double value) => value.ToString("0.#", CultureInfo.InvariantCulture);

    /// <summary>Lays the started jobs out on the lanes chart geometry.</summary>
    private static LaneModel BuildLanes(IReadOnlyList<DeployCenterJobExecution> jobs)
    {
        // Read once so that the end of the time axis, the bars of running jobs and the now marker
        // all use the same instant.
        var now = DateTimeOffset.UtcNow;
        // Jobs that have not started get no bar and add no runner row.
        var started = DeployCenterDeploymentsPageModel.TopologicalJobs(jobs).Where(job => job.StartedAt is not null).ToList();
        // Blank runner names share one "—" lane. Distinct keeps first-appearance order, and the
        // bar y below finds its row with the same name mapping via IndexOf.
        var runners = started.Select(job => string.IsNullOrWhiteSpace(job.RunnerName) ? "—" : job.RunnerName).Distinct().ToList();
        int width = LaneHeaderWidth + LaneTimelineWidth + LanePadRight;
        // Width is fixed; height grows by one row per distinct runner.
        int height = LaneAxisHeight + runners.Count * LaneRowHeight + LanePadBottom;
        // With nothing started, the model has no bars, no ticks and no now marker, and the height
        // is just the axis band plus padding.
        if (started.Count == 0)
        {
            return new LaneModel(runners, [], [], width, height, null);
        }

        var start = started.Min(job => job.StartedAt!.Value);
        bool running = started.Any(job => job.FinishedAt is null);
        // While any job runs, the axis ends at now and finish times are ignored; otherwise it ends
        // at the latest finish.
        var end = running ? now : started.Max(job => job.FinishedAt!.Value);
        // The span is clamped to at least 1 s, so the divisor in X is never zero, for example when
        // every job started and finished in the same second.
        double seconds = Math.Max(1, (end - start).TotalSeconds);
        // Maps a time linearly onto the timeline. With a 100 s span, a time 25 s after start lands
        // a quarter of LaneTimelineWidth to the right of LaneHeaderWidth.
        double X(DateTimeOffset at) => LaneHeaderWidth + (at - start).TotalSeconds / seconds * LaneTimelineWidth;

        // A running job's bar reaches to now. Width is at least 2 px, so very short jobs stay
        // visible. The bar sits LaneBarInset inside its runner's row, and its height is the row
        // height minus both insets.
        var bars = started.Select(job => new LaneBar(
            job,
            X(job.StartedAt!.Value),
            LaneAxisHeight + runners.IndexOf(string.IsNullOrWhiteSpace(job.RunnerName) ? "—" : job.RunnerName) * LaneRowHeight + LaneBarInset,
            Math.Max(2, X(job.FinishedAt ?? now) - X(job.StartedAt!.Value)),
            LaneRowHeight - 2 * LaneBarInset)).ToList();
        // Five ticks at 0, ¼, ½, ¾ and all of the timeline, labelled with the time elapsed since
        // start. With a 200 s span the labels cover 0, 50, 100, 150 and 200 s. The first label is
        // anchored at its start and the last at its end, so both extend inward.
        var ticks = Enumerable.Range(0, 5).Select(i => new LaneTick(
            LaneHeaderWidth + i * LaneTimelineWidth / 4.0,
            FormatDuration(start, start.AddSeconds(seconds * i / 4)),
            i == 0 ? "start" : i == 4 ? "end" : "middle")).ToList();
        // While running, end equals now, so the marker falls at the timeline's right edge, unless
        // the span was clamped up to 1 s.
        return new LaneModel(runners, bars, ticks, width, height, running ? X(now) : null);
    }

    /// <summary>The artifacts grouped by the job that left them; final jobs' groups are marked.</summary>
    private RenderFragment ArtifactList(DeployCenterDeploymentsPageModel model) => artifacts =>
    {
        artifacts.OpenElement(0, "div");
        artifacts.AddAttribute(1, "class", "sx-dcd-artifacts");
        // The loop below runs in every case, so groups already held by the model render under the
        // progress ring while loading.
        if (model.ArtifactsLoading)
        {
            artifacts.OpenComponent<SxProgressRing>(2);
            artifacts.AddComponentParameter(3, "Size", "ControlSize.Small");
            artifacts.CloseComponent();
        }
        else if (model.ArtifactGroups.Count == 0)
        {
            artifacts.AddContent(4, L["DeployCenterAdmin.Deployments.Detail.Artifacts.Empty"]);
        }

        // Groups are keyed by job key, so each group's element is matched by job across renders.
        foreach (var group in model.ArtifactGroups)
        {
            artifacts.OpenElement(5, "div");
            artifacts.SetKey(group.JobKey);
            artifacts.AddAttribute(6, "class", "sx-dcd-artifact-group");
            artifacts.OpenElement(7, "div");
            artifacts.AddAttribute(8, "class", "sx-dcd-artifact-group-head");
            artifacts.OpenElement(9, "span");
            artifacts.AddAttribute(10, "class", "sx-dcd-artifact-jobkey");
            artifacts.AddContent(11, group.JobKey);
            artifacts.CloseElement();
            // The success badge appears only on groups the model marks as final.
            if (group.IsFinal)
            {
                artifacts.OpenComponent<SxBadge>(12);
                artifacts.AddComponentParameter(13, "Appearance", BadgeAppearance.Success);
                artifacts.AddComponentParameter(14, "Content", L["DeployCenterAdmin.Deployments.Detail.Artifacts.Final"]);
                artifacts.CloseComponent();
            }
            artifacts.CloseElement();
            foreach (var artifact in group.Items)
            {
                artifacts.OpenElement(15, "div");
                artifacts.AddAttribute(16, "class", "sx-dcd-artifact-row");
                artifacts.OpenElement(17, "span");
                artifacts.AddAttribute(18, "class", "sx-dcd-artifact-name");
                artifacts.AddContent(19, artifact.Name);
                artifacts.CloseElement();
                artifacts.OpenElement(20, "span");
                artifacts.AddAttribute(21, "class", "sx-dcd-artifact-meta");
                // Size and modified time on one line, separated by a middle dot.
                artifacts.AddContent(22, $"{FormatSize(artifact.SizeBytes)} · {FullTime(artifact.ModifiedAt)}");
                artifacts.CloseElement();
                artifacts.CloseElement();
            }
            artifacts.CloseElement();
        }
        artifacts.CloseElement();
    };

    /// <summary>
    /// Uses binary thresholds with at most one decimal. For example, 5,242,880 gives "5 MB", 1536
    /// gives "1.5 KB", and 900 gives "900 B".
    /// </summary>
    private static string FormatSize(long bytes)
        => bytes >= 1 << 20 ? string.Create(CultureInfo.InvariantCulture, $"{bytes / (double)(1 << 20):0.#} MB")
            : bytes >= 1 << 10 ? string.Create(CultureInfo.InvariantCulture, $"{bytes / 1024.0:0.#} KB")
            : $"{bytes} B";

    /// <summary>
    /// A step: its head toggles the log, which is open by default while the step runs or after it
    /// failed, until the user toggles it.
    /// </summary>
    private RenderFragment StepSection(DeployCenterExecutionStep step) => section =>
    {
        // A stored user choice wins; without one, the log is open while the step is Running or
        // Failed. Once the user toggles a step, its later status changes no longer change the
        // default.
        bool expanded = _stepExpandOverrides.TryGetValue(step.Id, out var open)
            ? open
            : step.Status is "Running" or "Failed";
        section.OpenElement(0, "div");
        section.SetKey(step.Id);
        section.AddAttribute(1, "class", "sx-dcd-step");
        section.OpenElement(2, "button");
        section.AddAttribute(3, "type", "button");
        section.AddAttribute(4, "class", "sx-dcd-step-head");
        section.AddAttribute(5, "aria-expanded", expanded ? "true" : "false");
        section.AddAttribute(6, "data-agent-label", $"Toggle the log of step {step.StepName}");
        // Stores the inverse of what is currently shown. The first click on a failed step, which
        // is open by default, therefore records false and closes it.
        section.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _stepExpandOverrides[step.Id] = !expanded));
        section.AddContent(8, StatusBadge(step.Status));
        section.OpenElement(9, "span");
        section.AddAttribute(10, "class", "sx-dcd-step-name");
        // Prefixes the step's order, as in "3. Deploy".
        section.AddContent(11, $"{step.Order}. {step.StepName}");
        section.CloseElement();
        section.OpenElement(12, "span");
        section.AddAttribute(13, "class", "sx-dcd-step-times");
        section.AddContent(14, $"{FullTime(step.StartedAt)} · {FormatDuration(step.StartedAt, step.FinishedAt)}");
        section.CloseElement();
        section.CloseElement();
        if (expanded)
        {
            section.OpenElement(15, "div");
            section.AddAttribute(16, "class", "sx-dcd-log");
            // A null or empty log gets the localized placeholder instead of an empty block.
            if (string.IsNullOrEmpty(step.Log))
            {
                section.OpenElement(17, "div");
                section.AddAttribute(18, "class", "sx-dcd-log-empty");
                section.AddContent(19, L["DeployCenterAdmin.Deployments.Detail.LogEmpty"]);
                section.CloseElement();
            }
            else
            {
                // A pre element keeps the log's line breaks and spacing as written.
                section.OpenElement(20, "pre");
                section.AddAttribute(21, "class", "sx-dcd-log-pre");
                section.AddContent(22, step.Log);
                section.CloseElement();
            }
            section.CloseElement();
        }
        section.CloseElement();
    };
}
