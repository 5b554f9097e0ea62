/*
 * Component tests of DeployCenterDeploymentsPage, driven through its address. Each test moves
 * NavigationManager to the deployments page with an executionId or triggerPipelineId query, then
 * renders it or lets the page already rendered follow the new address. Rows and details are found
 * by CSS class and controls by aria-label. The seeded server holds five executions with fixed ids,
 * one of them archived. Tests act through the page, then read the server over HTTP to check what
 * it stored. The last test drives the page model directly, without the page.
 */
using System.Net.Http.Json;
using BrinoRex.DeployCenter.Admin.Pages;
using BrinoRex.DeployCenter.Admin.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.DeployCenter.Admin.Tests;

public sealed class DeploymentsPageTests : ModuleTestContext
{
    /// <summary>
    /// The query strings that the tests add are appended to this address.
    /// </summary>
    private const string Page = "/admin/deploycenter/deployments";
    /// <summary>
    /// The seeded executions, named after the state the tests rely on: Succeeded runs three linear
    /// steps, FailedGraph is a failed job graph, Running is in progress, Waiting awaits approval,
    /// and Archived is the only archived one. Only their last digit differs.
    /// </summary>
    private static readonly Guid Succeeded = Guid.Parse("2d904c32-6e77-4b20-8c43-000000000001");
    private static readonly Guid FailedGraph = Guid.Parse("2d904c32-6e77-4b20-8c43-000000000002");
    private static readonly Guid Running = Guid.Parse("2d904c32-6e77-4b20-8c43-000000000003");
    private static readonly Guid Waiting = Guid.Parse("2d904c32-6e77-4b20-8c43-000000000004");
    private static readonly Guid Archived = Guid.Parse("2d904c32-6e77-4b20-8c43-000000000005");

    /// <summary>
    /// Moving this manager also moves a page that is already rendered, which is how later tests
    /// switch executions without rendering again.
    /// </summary>
    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>Renders the page at the given address once the list has loaded.</summary>
    private IRenderedComponent<DeployCenterDeploymentsPage> Open(string query = "")
    {
        // The page is navigated before it is rendered, so it sees the query on its first load.
        Navigation.NavigateTo(Page + query);
        var page = Render<DeployCenterDeploymentsPage>();
        // The seed always holds non-archived rows, so a row appearing marks a loaded list.
        Settle(page, () => Assert.NotEmpty(page.FindAll(".sx-dcd-row")));
        return page;
    }

    /// <summary>Opens an execution as its list link does, once its details show.</summary>
    private IRenderedComponent<DeployCenterDeploymentsPage> OpenExecution(Guid id)
    {
        var page = Open($"?executionId={id}");
        // The header shows the execution's short id, so the wait holds only once this execution's
        // details have replaced whatever was shown before.
        Settle(page, () => Assert.Contains(DeployCenterDeploymentsPageModel.ShortId(id), page.Find(".sx-dcd-detail-head").TextContent));
        return page;
    }

    /// <summary>
    /// Text content joins the cells with no separator, which is why assertions match run-together
    /// text such as "WaitingApprovalRelease to production".
    /// </summary>
    private static string[] Rows(IRenderedComponent<DeployCenterDeploymentsPage> page)
        => page.FindAll(".sx-dcd-row").Select(r => r.TextContent).ToArray();

    private static string Detail(IRenderedComponent<DeployCenterDeploymentsPage> page) => page.Find(".sx-dcd-detail").TextContent;

    private static Task ChooseAsync(IRenderedComponent<DeployCenterDeploymentsPage> page, string ariaLabel, string option)
    {
        var select = page.Find($"select[aria-label=\"{ariaLabel}\"]");
        // Picks the option by its visible text and sends its value attribute, as a user's choice
        // would; First throws if no option has that text.
        string? value = select.QuerySelectorAll("option").First(o => o.TextContent == option).GetAttribute("value");
        return select.ChangeAsync(new ChangeEventArgs { Value = value });
    }

    /// <summary>
    /// Reads the server's copy directly, bypassing the page, so a test can check what an action
    /// stored.
    /// </summary>
    private async Task<DeployCenterExecutionDetails> ServerDetailsAsync(Guid id)
        => (await Server.CreateClient().GetFromJsonAsync<DeployCenterExecutionDetails>($"api/deploycenter/executions/{id}"))!;

    [Fact]
    public async Task The_list_shows_the_seeded_executions_and_filters_by_pipeline_status_and_archived()
    {
        var page = Open();
        // The archived execution is hidden by default, leaving four of the five rows, with the
        // waiting one first.
        Assert.Equal(4, Rows(page).Length);
        Assert.StartsWith("WaitingApprovalRelease to production", Rows(page)[0]);

        // The filters combine: the pipeline filter narrows four rows to two, and the status filter
        // then narrows them to one. A pipeline with no matching execution shows the empty message.
        await ChooseAsync(page, "Filter by pipeline", "Release to production");
        Assert.Equal(2, Rows(page).Length);
        await ChooseAsync(page, "Filter by status", "Failed");
        Assert.StartsWith("FailedRelease to productionHotfix build", Assert.Single(Rows(page)));
        await ChooseAsync(page, "Filter by pipeline", "Beta build");
        Assert.Contains("No deployments match the filters.", page.Find(".sx-dcd-empty").TextContent);

        await ChooseAsync(page, "Filter by pipeline", "All pipelines");
        await ChooseAsync(page, "Filter by status", "All statuses");
        // With both filters reset, showing archived executions adds the fifth row, which comes
        // last.
        await page.Find("input[aria-label=\"Show archived\"]").ChangeAsync(new ChangeEventArgs { Value = true });
        Assert.Equal(5, Rows(page).Length);
        Assert.Contains("Archived", Rows(page)[4]);
    }

    [Fact]
    public async Task A_deployment_triggered_with_a_note_is_listed_and_opened_and_a_disabled_pipeline_is_refused()
    {
        var page = Open();
        // The pipeline list follows the chosen project, so each test waits for it to refill before
        // it chooses a pipeline.
        await ClickAsync(page, "Open the trigger deployment dialog");
        Settle(page, () => Assert.Contains("Storefront", page.Find("select[aria-label=\"Project\"]").TextContent));
        await ChooseAsync(page, "Project", "Billing Worker");
        Settle(page, () => Assert.Contains("Worker rollout", page.Find("select[aria-label=\"Pipeline\"]").TextContent));
        await ChooseAsync(page, "Pipeline", "Worker rollout");
        await ClickAsync(page, "Trigger the deployment");
        // A disabled pipeline is refused inside the dialog, and the dialog stays open.
        Settle(page, () => Assert.Equal("The pipeline 'Worker rollout' is disabled.", page.Find(".sx-dialog .sx-message-bar").TextContent.Trim()));

        await ChooseAsync(page, "Project", "Storefront");
        Settle(page, () => Assert.Contains("Deploy to staging", page.Find("select[aria-label=\"Pipeline\"]").TextContent));
        await ChooseAsync(page, "Pipeline", "Deploy to staging");
        // The padded note is listed trimmed. The new Pending execution heads the list, the dialog
        // closes, its details open with no steps, and its id enters the address.
        await TypeAsync(page, "Note (optional)", "  Release 1.6.0 ");
        await ClickAsync(page, "Trigger the deployment");

        Settle(page, () => Assert.StartsWith("PendingDeploy to stagingRelease 1.6.0just now", Rows(page)[0]));
        Assert.Empty(page.FindAll(".sx-dialog"));
        Assert.Equal(5, Rows(page).Length);
        Assert.Contains("Release 1.6.0", Detail(page));
        Assert.Contains("This execution has no steps yet.", Detail(page));
        Assert.Contains($"?executionId=", Navigation.Uri);
    }

    [Fact]
    public async Task The_project_detail_trigger_link_opens_the_form_on_its_pipeline()
    {
        // This query preselects the pipeline and the project it belongs to. A trigger without a
        // note is listed as "Manual".
        var page = Open("?triggerPipelineId=1c8f3b21-5d66-4a1f-9b32-000000000002");
        Settle(page, () => Assert.Equal("Release to production",
            page.Find("select[aria-label=\"Pipeline\"] option[selected]").TextContent));
        Assert.Equal("Storefront", page.Find("select[aria-label=\"Project\"] option[selected]").TextContent);

        await ClickAsync(page, "Trigger the deployment");
        Settle(page, () => Assert.StartsWith("PendingRelease to productionManual", Rows(page)[0]));
    }

    [Fact]
    public async Task An_execution_shows_its_steps_with_logs_or_its_job_graph_and_an_unknown_one_is_not_found()
    {
        var page = OpenExecution(Succeeded);
        // The steps of a linear execution are numbered, and their logs stay hidden until toggled
        // one by one.
        Assert.Equal(["1. Checkout", "2. Build", "3. Deploy"], page.FindAll(".sx-dcd-step-name").Select(s => s.TextContent));
        Assert.Empty(page.FindAll(".sx-dcd-log"));
        await ClickAsync(page, "Toggle the log of step Build");
        Assert.Contains("Built 214 modules", page.Find(".sx-dcd-log-pre").TextContent);

        Navigation.NavigateTo($"{Page}?executionId={FailedGraph}");
        // The same rendered page follows the new address and shows the graph's jobs by name, with
        // a panel per job that holds its failure and its log.
        Settle(page, () => Assert.Equal(["Build", "Tests", "Lint", "Deploy"], page.FindAll(".sx-dcd-graph-job .sx-dcd-step-name").Select(s => s.TextContent)));
        Assert.Contains("4 / 4 jobs finished", Detail(page));
        await ClickAsync(page, "Open job test");
        Assert.Contains("Step 'Unit tests' exited with code 1.", page.Find(".sx-dcd-jobpanel").TextContent);
        Assert.Contains("FAIL checkout.spec.ts", page.Find(".sx-dcd-jobpanel .sx-dcd-log-pre").TextContent);

        // A random id matches no execution. Its return link clears the query, as the EndsWith
        // check shows.
        Navigation.NavigateTo($"{Page}?executionId={Guid.NewGuid()}");
        Settle(page, () => Assert.Contains("This execution does not exist.", Detail(page)));
        await ClickAsync(page, "Return to the deployment list");
        Settle(page, () => Assert.Contains("Select an execution to see its details.", Detail(page)));
        Assert.EndsWith(Page, Navigation.Uri);
    }

    /// <summary>
    /// Approving and rejecting run the same flow. The decision and comment become the last line of
    /// the gate step's log, and the job after the gate becomes Pending or Skipped.
    /// </summary>
    [Theory]
    [InlineData("Approve", "approving", "Running", "Approved by Admin: ship it", "Pending")]
    [InlineData("Reject", "rejecting", "Failed", "Rejected by Admin: ship it", "Skipped")]
    public async Task A_waiting_execution_is_approved_or_rejected_with_the_comment(string decision, string confirming, string status, string logLine, string nextJob)
    {
        var page = OpenExecution(Waiting);
        Assert.Contains("Gate job: Production approval", page.Find(".sx-dcd-approval").TextContent);
        await TypeAsync(page, "Comment for the decision (optional)", "ship it");
        await ClickAsync(page, $"{decision} this deployment execution");
        Assert.Contains("Comment: ship it", page.Find(".sx-dialog").TextContent);
        await ClickAsync(page, $"Confirm {confirming} the execution");

        Settle(page, () => Assert.Contains(status, page.Find(".sx-dcd-detail-head").TextContent));
        Assert.Empty(page.FindAll(".sx-dcd-approval"));
        var details = await ServerDetailsAsync(Waiting);
        // [^1] takes the last line of the log.
        Assert.Equal(logLine, details.Steps[0].Log!.Split('\n')[^1]);
        Assert.Equal(nextJob, details.Jobs![1].Status);
    }

    [Fact]
    public async Task A_running_execution_is_cancelled()
    {
        // Cancelling keeps the finished step's Succeeded badge and marks the other two Cancelled.
        // The running execution is the second row, and its cancel button is then disabled.
        var page = OpenExecution(Running);
        await ClickAsync(page, "Cancel this deployment execution");
        await ClickAsync(page, "Confirm cancelling the execution");

        Settle(page, () => Assert.Contains("Cancelled", page.Find(".sx-dcd-detail-head").TextContent));
        Assert.StartsWith("Cancelled", Rows(page)[1]);
        Assert.Equal(["Succeeded", "Cancelled", "Cancelled"], page.FindAll(".sx-dcd-step .sx-badge").Select(b => b.TextContent));
        Assert.NotNull(page.Find("button[data-agent-label=\"Cancel this deployment execution\"]").GetAttribute("disabled"));
    }

    [Fact]
    public async Task A_failed_execution_is_retried_as_a_new_attempt_in_its_chain()
    {
        // A retry starts a new execution. The chain lists the original and the retry, the address
        // leaves the old id, every job restarts as Pending, and the first detail field reads
        // "Retry".
        var page = OpenExecution(FailedGraph);
        await ClickAsync(page, "Retry this deployment execution");
        await ClickAsync(page, "Confirm retrying the execution");

        Settle(page, () => Assert.Equal(2, page.FindAll(".sx-dcd-chain-item").Count));
        Assert.Contains("Pending", page.Find(".sx-dcd-detail-head").TextContent);
        Assert.Equal("Retry", page.Find(".sx-dcd-fields > div:first-child > div:last-child").TextContent.Trim());
        Assert.DoesNotContain(FailedGraph.ToString(), Navigation.Uri);
        Assert.Equal(["Pending", "Pending", "Pending", "Pending"], page.FindAll(".sx-dcd-graph-job .sx-badge").Select(b => b.TextContent));
    }

    [Fact]
    public async Task Retry_from_a_step_skips_the_earlier_steps()
    {
        var page = OpenExecution(Succeeded);
        // Starting from step 2 marks step 1 Skipped and leaves steps 2 and 3 Pending.
        await ClickAsync(page, "Retry this deployment execution from a chosen step");
        await ChooseAsync(page, "Step to start from", "2. Build");
        await ClickAsync(page, "Confirm retrying from the chosen step");

        Settle(page, () => Assert.Equal(["Skipped", "Pending", "Pending"],
            page.FindAll(".sx-dcd-step .sx-badge").Select(b => b.TextContent)));
        // The last 36 characters of the address are the new executionId, since a Guid in its
        // default form is 36 characters long. The server stores the start step and the parent
        // execution.
        var started = (await ServerDetailsAsync(Guid.Parse(Navigation.Uri[^36..]))).Execution;
        Assert.Equal((2, Succeeded), (started.StartFromStepOrder!.Value, started.ParentExecutionId!.Value));
    }

    [Fact]
    public async Task Retrying_failed_jobs_reruns_the_unsucceeded_ones_and_reuses_the_rest()
    {
        var page = OpenExecution(FailedGraph);
        // Only the jobs that did not succeed, test and deploy, are listed to run again.
        await ClickAsync(page, "Retry only the failed jobs of this execution");
        Assert.Equal(["test", "deploy"], page.FindAll(".sx-dcd-retry-jobkey").Select(k => k.TextContent));
        await ClickAsync(page, "Confirm retrying the failed jobs");

        Settle(page, () => Assert.Equal(["Succeeded", "Pending", "Succeeded", "Pending"],
            page.FindAll(".sx-dcd-graph-job .sx-badge").Select(b => b.TextContent)));
        var jobs = (await ServerDetailsAsync(Guid.Parse(Navigation.Uri[^36..]))).Jobs!;
        // In graph order (build, test, lint, deploy), the reused jobs keep attempt 1 and the rerun
        // jobs get attempt 2.
        Assert.Equal([1, 2, 1, 2], jobs.Select(j => j.Attempt));
    }

    [Fact]
    public async Task Executions_are_archived_unarchived_and_batch_archived_with_the_counts()
    {
        var page = OpenExecution(Succeeded);
        // Archiving drops the execution from the default list, from four rows to three, while its
        // details stay open and marked Archived; unarchiving brings back the fourth row.
        await ClickAsync(page, "Archive this deployment execution");
        Settle(page, () => Assert.Equal(3, Rows(page).Length));
        Assert.Contains("Archived", page.Find(".sx-dcd-detail-head").TextContent);
        await ClickAsync(page, "Unarchive this deployment execution");
        Settle(page, () => Assert.Equal(4, Rows(page).Length));

        for (int i = 0; i < 2; i++)
        {
            // Checks the first two rows; the confirmation then names the count.
            await page.FindAll(".sx-dcd-row input[type=checkbox]")[i].ChangeAsync(new ChangeEventArgs { Value = true });
        }
        await ClickAsync(page, "Archive the checked executions");
        Assert.Contains("Archive the 2 checked executions?", page.Find(".sx-dialog").TextContent);
        await ClickAsync(page, "Confirm archiving the checked executions");

        Settle(page, () => Assert.Equal(2, Rows(page).Length));
        Assert.Contains("Archived 2 of 2 executions.", page.Find(".sx-message-success").TextContent);
    }

    [Fact]
    public async Task The_artifacts_of_a_job_graph_are_grouped_by_job_in_graph_order()
    {
        var page = OpenExecution(FailedGraph);
        // Of the three tabs, the test clicks the last one to list the artifacts.
        Settle(page, () => Assert.Equal(3, page.FindAll("button[role=tab]").Count));
        await page.Find("button[role=tab]:last-child").ClickAsync(new());

        // The groups follow graph order: build, test, lint. Deploy has no group. Each group's text
        // runs its job key, file name and formatted size together.
        Settle(page, () => Assert.Equal(3, page.FindAll(".sx-dcd-artifact-group").Count));
        var groups = page.FindAll(".sx-dcd-artifact-group").Select(g => g.TextContent).ToArray();
        Assert.StartsWith("buildstorefront-1.4.1.tgz17.6 MB", groups[0]);
        Assert.StartsWith("testtest-results.xml47.1 KB", groups[1]);
        Assert.StartsWith("lintFinallint-report.txt512 B", groups[2]);
    }

    [Fact]
    public async Task Each_status_offers_only_the_actions_it_allows()
    {
        // Lists the enabled buttons of the operations bar in order, adding "+approval" when the
        // approval panel is shown.
        string Offered(IRenderedComponent<DeployCenterDeploymentsPage> page)
            => string.Join(",", page.FindAll(".sx-dcd-ops button:not([disabled])").Select(b => b.TextContent.Trim()))
                + (page.FindAll(".sx-dcd-approval").Count > 0 ? "+approval" : "");

        // A fresh execution triggered over HTTP, with no note, supplies a Pending case beside the
        // seeded ones.
        var created = await Server.CreateClient().PostAsJsonAsync("api/deploycenter/executions",
            new DeployCenterTriggerRequest(Guid.Parse("1c8f3b21-5d66-4a1f-9b32-000000000003"), "bob", null));
        var pending = (await created.Content.ReadFromJsonAsync<DeployCenterExecution>())!.Id;
        var page = OpenExecution(Succeeded);
        Assert.Equal("Retry,Retry from step,Archive", Offered(page));
        // The actions each state offers. An archived execution offers Unarchive in place of
        // Archive, and only a failed job graph offers to retry failed jobs.
        var expected = new (Guid Id, string Offered)[]
        {
            (pending, "Cancel,Archive"),
            (FailedGraph, "Retry,Retry failed jobs,Archive"),
            (Running, "Cancel,Archive"),
            (Waiting, "Archive+approval"),
            (Archived, "Retry,Retry from step,Unarchive"),
        };
        foreach (var (id, offered) in expected)
        {
            Navigation.NavigateTo($"{Page}?executionId={id}");
            Settle(page, () => Assert.Equal(offered, Offered(page)));
        }

        // The loop ends on the archived execution. After it is unarchived, the fresh Pending one
        // is cancelled, and a cancelled execution then offers Retry and Archive but not Retry from
        // step.
        await ClickAsync(page, "Unarchive this deployment execution");
        Navigation.NavigateTo($"{Page}?executionId={pending}");
        await ClickAsync(page, "Cancel this deployment execution");
        await ClickAsync(page, "Confirm cancelling the execution");
        Settle(page, () => Assert.Equal("Retry,Archive", Offered(page)));
    }

    [Fact]
    public async Task The_model_refuses_retry_from_a_step_for_a_job_graph_and_counts_batch_archives()
    {
        // The model is built from the test services with no host, so the test loads the list and
        // opens an execution before acting on it.
        var model = ActivatorUtilities.CreateInstance<DeployCenterDeploymentsPageModel>(Services);
        await model.LoadAsync();
        await model.OpenExecutionAsync(FailedGraph);

        // Step retry is refused for a job graph, with an error. The server still lists five
        // executions, so no retry was created.
        await model.RetrySelectedFromStepAsync(1);
        Assert.StartsWith("This execution runs a job graph", model.Error);
        Assert.Equal(5, (await Server.CreateClient().GetFromJsonAsync<List<DeployCenterExecution>>("api/deploycenter/executions?includeArchived=true"))!.Count);

        // A mix of a duplicate, an already archived and an unknown id gives (2, 1). Sending the
        // same two ids again gives zero counts.
        await model.BatchArchiveAsync([Succeeded, Succeeded, Archived, Guid.NewGuid()]);
        Assert.Equal(new DeployCenterBatchArchiveResult(2, 1), model.LastBatchArchive);
        await model.BatchArchiveAsync([Succeeded, Archived]);
        Assert.Equal(new DeployCenterBatchArchiveResult(0, 0), model.LastBatchArchive);
        // No host owns this model, so the test disposes it itself.
        await model.DisposeAsync();
    }
}
