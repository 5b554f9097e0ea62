/*
 * Drives the triggers page and its model against the in-process server, with a public base address
 * set in configuration so hook URLs can be built. Rendered-page tests open the page, fill the
 * dialog by aria labels and read groups and rows. They cover filtering, creating, editing,
 * toggling, rotating tokens, provider sync, deletion and server field errors. Model-only tests
 * check the form's pipeline and cron rules without rendering. The cron preview is tested directly,
 * with tables of expressions that it must resolve or refuse.
 */
using BrinoRex.DeployCenter.Admin.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.DeployCenter.Admin.Tests;

public sealed class TriggersPageTests : ModuleTestContext
{
    /// <summary>
    /// Id of the webhook trigger already present on the server, used to build the per-trigger
    /// action labels.
    /// </summary>
    private const string SeededWebhook = "7a3e9c41-2b58-4d6f-8e17-000000000001";
    /// <summary>
    /// A full hook URL is the base address joined with a single slash, then the hooks path and a
    /// 40-character lowercase hex token.
    /// </summary>
    private const string HookUrlPattern = "^https://deploy.example.test/api/deploycenter/hooks/[0-9a-f]{40}$";

    public TriggersPageTests()
    {
        // The shell provides its configuration; hook paths are joined onto the engine's public address.
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["DeployCenter:PublicBaseUrl"] = "https://deploy.example.test/" })
            .Build());
    }

    private IRenderedComponent<DeployCenterTriggersPage> Open()
    {
        var page = Render<DeployCenterTriggersPage>();
        // Waits until at least one trigger row has rendered, so every test starts from a loaded
        // list.
        Settle(page, () => Assert.NotEmpty(page.FindAll(".dctr-row")));
        return page;
    }

    /// <summary>
    /// Reads each group heading, formatted "Project / Pipeline".
    /// </summary>
    private static string[] Groups(IRenderedComponent<DeployCenterTriggersPage> page)
        => page.FindAll(".dctr-group > .sx-typography").Select(g => g.TextContent.Trim()).ToArray();

    /// <summary>
    /// Single throws when the text matches no row or several rows, so each lookup also asserts that
    /// it is unique.
    /// </summary>
    private static string Row(IRenderedComponent<DeployCenterTriggersPage> page, string text)
        => page.FindAll(".dctr-row").Single(r => r.TextContent.Contains(text)).TextContent;

    private static Task SelectAsync(IRenderedComponent<DeployCenterTriggersPage> page, string ariaLabel, string option)
    {
        var select = page.Find($"select[aria-label=\"{ariaLabel}\"]");
        // Chooses the option by its visible text and sends that option's value attribute. First
        // throws if no option has that text.
        string? value = select.QuerySelectorAll("option").First(o => o.TextContent == option).GetAttribute("value");
        return select.ChangeAsync(new ChangeEventArgs { Value = value });
    }

    private static async Task BeginCreateAsync(IRenderedComponent<DeployCenterTriggersPage> page, string project, string pipeline)
    {
        await ClickAsync(page, "Open the create trigger dialog");
        await SelectAsync(page, "Project", project);
        await SelectAsync(page, "Pipeline", pipeline);
    }

    [Fact]
    public async Task Triggers_are_grouped_by_project_and_pipeline_and_the_filters_narrow_them()
    {
        // The projectId query string presets the project filter, so only that project's group
        // shows at first.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/admin/deploycenter/triggers?projectId=6f1d3c52-8a9e-4c1b-9d3e-1a2b3c4d5e01");
        var page = Open();
        Assert.Equal(["Storefront / Release to production"], Groups(page));

        await SelectAsync(page, "Project filter", "All projects");
        // With all projects shown, the groups are listed alphabetically by project.
        Assert.Equal(["Billing Worker / Worker rollout", "Storefront / Release to production"], Groups(page));

        await SelectAsync(page, "Kind filter", "Schedule");
        Assert.Equal(["Billing Worker / Worker rollout"], Groups(page));
        // The seeded schedule shows its raw cron text and its disabled state.
        Assert.Contains("0 3 * * 1-5", Row(page, "Weekday rollout"));
        Assert.Contains("Disabled", Row(page, "Weekday rollout"));
    }

    [Fact]
    public async Task A_webhook_and_a_schedule_are_created_and_the_hook_url_is_shown_once()
    {
        var page = Open();

        await BeginCreateAsync(page, "Field App", "Beta build");
        // The Enabled switch is offered only when editing, not when creating.
        Assert.Empty(page.FindAll("input[aria-label=\"Enabled\"]"));
        await TypeAsync(page, "HMAC secret", "a-long-enough-hmac-secret");
        await TypeAsync(page, "Description", "Tag pushed");
        await ClickAsync(page, "Save the trigger");
        Settle(page, () => Assert.Matches(HookUrlPattern, page.Find(".dctr-hook-url").TextContent));
        string url = page.Find(".dctr-hook-url").TextContent;
        await ClickAsync(page, "Dismiss the hook URL");
        // After dismissal the full URL is gone from the markup. The row keeps an ellipsis followed
        // by the URL's last four characters.
        Assert.DoesNotContain(url, page.Markup);
        Assert.Contains("…" + url[^4..], Row(page, "Tag pushed"));
        Assert.Contains("HMAC secret set", Row(page, "Tag pushed"));

        await BeginCreateAsync(page, "Storefront", "Deploy to staging");
        await SelectAsync(page, "Kind", "Schedule");
        await TypeAsync(page, "Cron expression", "30 2 * * *");
        // The next-run preview appears while the cron is typed, before any save.
        Assert.StartsWith("Next run: ", page.Find(".dctr-preview").TextContent);
        await ClickAsync(page, "Save the trigger");
        Settle(page, () => Assert.Equal(4, Groups(page).Length));
        Assert.Equal(["Billing Worker / Worker rollout", "Field App / Beta build", "Storefront / Deploy to staging", "Storefront / Release to production"], Groups(page));
        // Saving a schedule shows no hook URL.
        Assert.Empty(page.FindAll(".dctr-hook-url"));
        Assert.Contains("Next run ", Row(page, "30 2 * * *"));
    }

    [Fact]
    public async Task A_trigger_is_edited_keeping_its_secret()
    {
        var page = Open();

        await ClickAsync(page, $"Edit trigger {SeededWebhook}");
        // Editing never shows the stored secret. The field starts blank, and saving it blank keeps
        // the secret, as the next assertions show.
        Assert.Equal("", page.Find("input[aria-label=\"HMAC secret\"]").GetAttribute("value"));
        await TypeAsync(page, "Description", "Push to the release branch");
        await page.Find("input[aria-label=\"Enabled\"]").ChangeAsync(new ChangeEventArgs { Value = false });
        await ClickAsync(page, "Save the trigger");

        Settle(page, () => Assert.Contains("HMAC secret set", Row(page, "Push to the release branch")));
        Assert.Contains("Disabled", Row(page, "Push to the release branch"));
        Assert.Empty(page.FindAll(".sx-dialog"));

        // An edit that was cancelled is not saved by a later update of the same trigger.
        var model = ActivatorUtilities.CreateInstance<DeployCenterTriggersPageModel>(Services);
        await model.LoadAsync();
        // BeginEdit returns true for an id that is in the loaded list.
        Assert.True(model.BeginEdit(Guid.Parse(SeededWebhook)));
        model.FormDescription = "Abandoned";
        model.CloseForm();
        // This update sends only the enabled flag, so the abandoned description must not go with
        // it.
        Assert.True(await model.UpdateTriggerAsync(Guid.Parse(SeededWebhook), enabled: true));
        Assert.Equal("Push to the release branch", Assert.Single(model.Triggers, t => t.Id == Guid.Parse(SeededWebhook)).Description);
    }

    [Fact]
    public async Task A_trigger_is_disabled_and_enabled_and_a_disabled_webhook_cannot_be_synced()
    {
        var page = Open();
        string sync = $"button[data-agent-label=\"Synchronize the provider webhook of trigger {SeededWebhook}\"]";

        await ClickAsync(page, $"Enable or disable trigger {SeededWebhook}");
        Settle(page, () => Assert.Contains("Disabled", Row(page, "Push to main")));
        // The provider sync button is disabled while the webhook is disabled, and enabled again
        // after the toggle.
        Assert.True(page.Find(sync).HasAttribute("disabled"));

        await ClickAsync(page, $"Enable or disable trigger {SeededWebhook}");
        Settle(page, () => Assert.Contains("Enabled", Row(page, "Push to main")));
        Assert.False(page.Find(sync).HasAttribute("disabled"));
    }

    [Fact]
    public async Task Rotating_a_token_shows_the_new_hook_url_once_and_then_its_tail()
    {
        var page = Open();
        Assert.Contains("…", Row(page, "Push to main"));

        await ClickAsync(page, $"Rotate the token of trigger {SeededWebhook}");
        Settle(page, () => Assert.Matches(HookUrlPattern, page.Find(".dctr-hook-url").TextContent));
        string url = page.Find(".dctr-hook-url").TextContent;
        // The rotated URL no longer contains the previous token.
        Assert.DoesNotContain("5d1c0e7b9a2f4c86b3e1d0a9f8c7b6a5e4d3c2b1", url);

        await ClickAsync(page, "Dismiss the hook URL");
        Assert.Empty(page.FindAll(".dctr-hook-url"));
        Assert.Contains("…" + url[^4..], Row(page, "Push to main"));
    }

    [Fact]
    public async Task A_webhook_syncs_with_its_provider_and_one_without_a_provider_keeps_the_error()
    {
        var page = Open();

        await ClickAsync(page, $"Synchronize the provider webhook of trigger {SeededWebhook}");
        // The seeded webhook's environment has a provider, so the sync leaves no message bar and
        // no row error.
        Settle(page, () => Assert.Empty(page.FindAll(".sx-message-bar")));
        Assert.Empty(page.FindAll(".dctr-error"));

        await BeginCreateAsync(page, "Field App", "Beta build");
        await TypeAsync(page, "Description", "Beta hook");
        await ClickAsync(page, "Save the trigger");
        Settle(page, () => Assert.NotEmpty(page.FindAll(".dctr-hook-url")));
        await ClickAsync(page, "Dismiss the hook URL");
        string id = page.FindAll(".dctr-row").Single(r => r.TextContent.Contains("Beta hook")).GetAttribute("data-trigger-id")!;

        await ClickAsync(page, $"Synchronize the provider webhook of trigger {id}");
        const string message = "No source-control provider is configured for the environment 'Beta'.";
        // The 409 reason is shown in the message bar after a status prefix, and the same message
        // stays on the trigger's row.
        Settle(page, () => Assert.Equal($"Request failed (409 Conflict): {message}", page.Find(".sx-message-bar").TextContent));
        Assert.Contains(message, Row(page, "Beta hook"));
    }

    [Fact]
    public async Task A_trigger_is_deleted_after_confirming_and_one_gone_on_the_server_reloads_with_the_error()
    {
        var page = Open();

        await ClickAsync(page, $"Delete trigger {SeededWebhook}");
        await ClickAsync(page, "Cancel deleting the trigger");
        // Cancelling the delete leaves both groups in place.
        Assert.Equal(2, Groups(page).Length);
        await ClickAsync(page, $"Delete trigger {SeededWebhook}");
        await ClickAsync(page, "Confirm deleting the trigger");
        Settle(page, () => Assert.Equal(["Billing Worker / Worker rollout"], Groups(page)));

        const string schedule = "7a3e9c41-2b58-4d6f-8e17-000000000002";
        (await Server.CreateClient().DeleteAsync($"api/deploycenter/triggers/{schedule}")).EnsureSuccessStatusCode();
        await ClickAsync(page, $"Delete trigger {schedule}");
        await ClickAsync(page, "Confirm deleting the trigger");
        Settle(page, () => Assert.Equal("Request failed (404 NotFound).", page.Find(".sx-message-bar").TextContent));
        // After the 404 the page reloads and no triggers are left.
        Assert.Empty(Groups(page));
    }

    [Fact]
    public async Task Server_field_errors_land_on_the_secret_and_cron_fields()
    {
        var page = Open();

        await BeginCreateAsync(page, "Field App", "Beta build");
        await TypeAsync(page, "HMAC secret", "short");
        await ClickAsync(page, "Save the trigger");
        // The server's secret-length rule is shown as an alert on the secret field, not in the
        // message bar.
        Settle(page, () => Assert.Equal("The secret must be at least 16 characters long.", page.Find("[role=alert]").TextContent));

        // Cron steps past the field's range pass the preview but not the engine.
        await SelectAsync(page, "Kind", "Schedule");
        // A step of 60 is larger than the minute range and leaves only minute 0, which the preview
        // still accepts.
        await TypeAsync(page, "Cron expression", "0-59/60 * * * *");
        Assert.NotEmpty(page.FindAll(".dctr-preview"));
        await ClickAsync(page, "Save the trigger");
        Settle(page, () => Assert.StartsWith("Invalid cron expression: ", page.Find("[role=alert]").TextContent));
        // Only the cron field has an error, and the dialog stays open for a correction.
        Assert.Single(page.FindAll("[role=alert]"));
        Assert.NotEmpty(page.FindAll(".sx-dialog"));
        Assert.Empty(page.FindAll(".sx-message-bar"));
    }

    [Fact]
    public async Task The_form_requires_a_pipeline_and_a_schedule_requires_its_cron()
    {
        var model = ActivatorUtilities.CreateInstance<DeployCenterTriggersPageModel>(Services);
        model.BeginCreate();

        // Create returns null and sets a field error when the pipeline is missing.
        Assert.Null(await model.CreateTriggerAsync());
        Assert.Equal("Pipeline is required.", model.FormPipelineError);

        // The kind is matched regardless of case and stored as "Schedule". A schedule without cron
        // is refused.
        Assert.Null(await model.CreateTriggerAsync(Guid.Parse("1c8f3b21-5d66-4a1f-9b32-000000000001"), kind: "schedule"));
        Assert.Null(model.FormPipelineError);
        Assert.Equal("Schedule", model.FormKind);
        Assert.Equal("Cron expression is required for schedule triggers.", model.FormCronError);
        Assert.False(model.CanSaveForm);

        // Minute 61 is out of range, so the cron error changes to the format message and there is
        // no preview.
        model.FormCron = "61 * * * *";
        Assert.Equal("A valid five-field cron expression (minute hour day month weekday) is required.", model.FormCronError);
        Assert.Null(model.CronPreview);
        // Switching to a webhook clears the cron error, which makes the form savable again.
        model.FormKind = "Webhook";
        Assert.Null(model.FormCronError);
        Assert.True(model.CanSaveForm);
    }

    [Theory]
    [InlineData("*/15 * * * *", "2026-03-10T10:59:30Z", "2026-03-10T11:00:00Z")]
    [InlineData("10-20/4 * * * *", "2026-03-10T11:11:00Z", "2026-03-10T11:14:00Z")]
    [InlineData("5/15 * * * *", "2026-03-10T11:06:00Z", "2026-03-10T12:05:00Z")]
    [InlineData("0 9,17 * * *", "2026-03-10T10:59:30Z", "2026-03-10T17:00:00Z")]
    [InlineData("0 0 1 * mon", "2026-03-10T10:59:30Z", "2026-03-16T00:00:00Z")]
    [InlineData("0 0 * * 7", "2026-03-10T10:59:30Z", "2026-03-15T00:00:00Z")]
    [InlineData("0 12 29 FEB *", "2026-03-10T10:59:30Z", "2028-02-29T12:00:00Z")]
    [InlineData("  30   4 * * *  ", "2026-03-10T04:30:00Z", "2026-03-11T04:30:00Z")]
    public void The_cron_preview_finds_the_next_matching_minute(string cron, string after, string expected)
    {
        // The result is strictly after the given time: "30 4 * * *" at exactly 04:30 gives 04:30
        // the next day. "10-20/4" yields minutes 10, 14 and 18, so after 11:11 comes 11:14. "5/15"
        // matches only minute 5, so after 11:06 it waits until 12:05. "0 0 1 * mon" is met by the
        // next Monday before the next 1st, weekday 7 matches Sunday, and 29 FEB waits for the next
        // leap year.
        Assert.True(DeployCenterCronPreview.TryGetNextOccurrence(cron, DateTimeOffset.Parse(after), out var next));
        Assert.Equal(DateTimeOffset.Parse(expected), next);
    }

    [Theory]
    [InlineData("")]
    [InlineData("* * * *")]
    [InlineData("* * * * * *")]
    [InlineData("60 * * * *")]
    [InlineData("* 24 * * *")]
    [InlineData("0 0 0 * *")]
    [InlineData("0 0 * 13 *")]
    [InlineData("*/0 * * * *")]
    [InlineData("5-1 * * * *")]
    [InlineData("1,,2 * * * *")]
    [InlineData("0\t0 * * * *")]
    [InlineData("0 0 31 2 *")]
    public void The_cron_preview_refuses_what_cannot_run(string cron)
        => Assert.False(DeployCenterCronPreview.TryGetNextOccurrence(cron, DateTimeOffset.Parse("2026-03-10T10:59:30Z"), out _));
}
