/*
 * Drives the rendered runners admin page against a test server and checks the runner list, the
 * runner details drawer, pipeline access lists, deletion, registration tokens and Parallels VM
 * provisioning. Each test starts from Open, which renders the page and waits until six runners are
 * listed, so every test expects the server to start with those six runners. Every later wait goes
 * through Ready, which retries until no request is pending and the given assertion holds. The
 * helpers find elements by CSS selectors and aria labels. Some tests change server state directly
 * through Server.CreateClient to act out changes made elsewhere while the page is open.
 */
using System.Net.Http.Json;
using System.Text;
using BrinoRex.DeployCenter.Admin.Pages;
using BrinoRex.DeployCenter.Admin.Services;
using Microsoft.AspNetCore.Components;

namespace BrinoRex.DeployCenter.Admin.Tests;

public sealed class RunnersPageTests : ModuleTestContext
{
    /// <summary>
    /// Drawer is the details panel opened for one runner; most drawer checks read its whole text
    /// content as one string.
    /// </summary>
    private const string Drawer = ".sx-drawer-panel";
    private const string Dialog = ".sx-dialog";
    /// <summary>
    /// Scopes to an error message inside a card; the provisioning tests read server refusals from
    /// it.
    /// </summary>
    private const string Error = ".sx-card .sx-message-error";

    /// <summary>
    /// Every test begins here. Changing the number of seeded runners therefore breaks all of them,
    /// not just the listing test.
    /// </summary>
    private IRenderedComponent<DeployCenterRunnersPage> Open()
    {
        var page = Render<DeployCenterRunnersPage>();
        Ready(page, () => Assert.Equal(6, RunnerNames(page).Length));
        return page;
    }

    /// <summary>Waits until no request is in flight and the assertion holds; a busy runner's status badge spins for good.</summary>
    private static void Ready(IRenderedComponent<DeployCenterRunnersPage> page, Action assertion)
        => page.WaitForAssertion(() =>
        {
            // Closest returns null for a ring outside any .sx-dcr-status element, so only such
            // rings count as a pending load.
            Assert.DoesNotContain(page.FindAll(".sx-progress-ring"), ring => ring.Closest(".sx-dcr-status") is null);
            assertion();
        });

    /// <summary>
    /// Token rows reuse the .sx-dcr-name class, so the .sx-datagrid scope keeps runner names apart
    /// from token names, as TokenNames does the other way round.
    /// </summary>
    private static string[] RunnerNames(IRenderedComponent<DeployCenterRunnersPage> page)
        => page.FindAll(".sx-datagrid .sx-dcr-name").Select(e => e.TextContent).ToArray();

    private static string[] TokenNames(IRenderedComponent<DeployCenterRunnersPage> page)
        => page.FindAll(".sx-dcr-token-row .sx-dcr-name").Select(e => e.TextContent).ToArray();

    private static string Text(IRenderedComponent<DeployCenterRunnersPage> page, string selector) => page.Find(selector).TextContent;

    /// <summary>Clicks the button showing the text inside the scope.</summary>
    private static Task Press(IRenderedComponent<DeployCenterRunnersPage> page, string scope, string text)
        => page.FindAll($"{scope} button").First(b => b.TextContent.Trim() == text).ClickAsync(new());

    /// <summary>
    /// WaitForElement first waits for the element to render, which matters for inputs that appear
    /// only after an earlier change. Checkboxes take true or false, and selects take the option
    /// value as a string.
    /// </summary>
    private static Task Change(IRenderedComponent<DeployCenterRunnersPage> page, string selector, object value)
        => page.WaitForElement(selector).ChangeAsync(new ChangeEventArgs { Value = value });

    /// <summary>
    /// Finds the open button by the runner name in its aria label. It waits until the drawer text
    /// holds that name, so later reads see the drawer for this runner.
    /// </summary>
    private static async Task OpenRunner(IRenderedComponent<DeployCenterRunnersPage> page, string name)
    {
        await page.Find($"button[aria-label=\"Open runner {name}\"]").ClickAsync(new());
        Ready(page, () => Assert.Contains(name, Text(page, Drawer)));
    }

    /// <summary>
    /// The header button opens the dialog, the name goes into the first field input, fill sets any
    /// extra fields, and the footer button submits. Both buttons carry the same label, which is why
    /// each is pressed within its own scope.
    /// </summary>
    private static async Task CreateTokenAsync(IRenderedComponent<DeployCenterRunnersPage> page, string name, Func<Task>? fill = null)
    {
        await Press(page, ".sx-card-header", "Create token");
        await Change(page, $"{Dialog} .sx-field input", name);
        if (fill is not null)
        {
            await fill();
        }

        await Press(page, ".sx-dialog-footer", "Create token");
    }

    /// <summary>
    /// Thirty days past the current UTC time, to the minute, in the yyyy-MM-ddTHH:mm form a
    /// datetime-local input accepts (no seconds, no zone).
    /// </summary>
    private static string InOneMonth() => DateTime.UtcNow.AddDays(30).ToString("yyyy-MM-ddTHH:mm");

    [Fact]
    public async Task Seeded_runners_are_listed_with_their_status_and_found_by_search()
    {
        var page = Open();
        // The expected order runs by name, and the status and pipeline lists below line up with it
        // position by position. For example, build-win-01 is the runner restricted to 2 pipelines
        // and mac-mini-02 is the offline one needing a scope; an empty string means no note is
        // shown.
        Assert.Equal(["build-linux-01", "build-linux-02", "build-win-01", "engine-embedded", "mac-mini-02", "vm-host-01"], RunnerNames(page));
        Assert.Equal(["Busy", "Disabled", "Idle", "Idle", "Offline", "Idle"], page.FindAll(".sx-datagrid .sx-dcr-status .sx-badge").Select(b => b.TextContent));
        Assert.Equal(["", "", "Restricted to 2", "", "Scope required", ""], page.FindAll(".sx-dcr-cell-pipelines").Select(c => c.TextContent.Trim()));

        // Search ignores case and matches more than the name: "windows" finds build-win-01, whose
        // name lacks the word, and "LINUX-0" finds both Linux runners.
        await page.Find("input[type=search]").InputAsync(new ChangeEventArgs { Value = "windows" });
        Ready(page, () => Assert.Equal(["build-win-01"], RunnerNames(page)));
        await page.Find("input[type=search]").InputAsync(new ChangeEventArgs { Value = "LINUX-0" });
        Ready(page, () => Assert.Equal(["build-linux-01", "build-linux-02"], RunnerNames(page)));

        // With no match, the grid gives way to an empty state that still offers the create-token
        // action.
        await page.Find("input[type=search]").InputAsync(new ChangeEventArgs { Value = "no such runner" });
        Ready(page, () => Assert.Contains("No runner matches the search.", page.Markup));
        await Press(page, ".sx-empty-state", "Create token");
        Assert.Contains("Create token", Text(page, Dialog));
    }

    [Fact]
    public async Task A_runners_details_show_its_status_capabilities_performance_and_active_jobs()
    {
        var page = Open();
        await OpenRunner(page, "build-linux-01");
        // The details load after the drawer opens. pid=48213 is waited on as a sign that this load
        // finished, before the drawer text is read once.
        Ready(page, () => Assert.Contains("pid=48213", Text(page, Drawer)));

        var drawer = Text(page, Drawer);
        // Each value is checked only as a substring of the whole drawer text, so where it sits in
        // the drawer is not tested.
        foreach (var shown in new[] { "Busy", "v3.8.2", "docker", "27.1", "71.8%", "64.2%", "310 GB", "Build app bundle" })
        {
            Assert.Contains(shown, drawer);
        }

        // The running job links to the deployments page filtered by its execution id.
        Assert.Equal("/admin/deploycenter/deployments?executionId=2d904c32-6e77-4b20-8c43-000000000003", page.Find($"{Drawer} a").GetAttribute("href"));

        await Press(page, Drawer, "Close details");
        Ready(page, () => Assert.Empty(page.FindAll(Drawer)));
        // mac-mini-02 is offline and has no pipeline scope, so its drawer shows no jobs, shows the
        // scope notice and has no job link.
        await OpenRunner(page, "mac-mini-02");
        Ready(page, () => Assert.Contains("No jobs are running.", Text(page, Drawer)));
        Assert.Contains("This runner takes no jobs until it has a pipeline scope.", Text(page, Drawer));
        Assert.Empty(page.FindAll($"{Drawer} a"));
    }

    [Fact]
    public async Task A_runner_is_disabled_after_confirming_and_enabled_again()
    {
        var page = Open();
        await OpenRunner(page, "build-win-01");

        // Disabling goes through a confirmation dialog that names the runner. Enabling below has
        // no confirmation and returns the badge to Idle.
        await Press(page, Drawer, "Disable");
        Assert.Contains("Runner build-win-01 finishes its running jobs", Text(page, ".sx-confirm-dialog"));
        await page.Find(".sx-confirm-dialog .sx-confirm").ClickAsync(new());
        Ready(page, () => Assert.Equal("Disabled", Text(page, $"{Drawer} .sx-dcr-status .sx-badge")));

        await Press(page, Drawer, "Enable");
        Ready(page, () => Assert.Equal("Idle", Text(page, $"{Drawer} .sx-dcr-status .sx-badge")));
    }

    [Fact]
    public async Task A_runner_is_restricted_to_two_pipelines_then_cleared_and_a_vanished_pipeline_is_refused()
    {
        var page = Open();
        await OpenRunner(page, "build-linux-02");
        // After saving two checked pipelines, two grid rows read "Restricted to 2": build-win-01
        // from the start and now build-linux-02.
        await Change(page, $"{Drawer} input[aria-label=\"Deploy to staging\"]", true);
        await Change(page, $"{Drawer} input[aria-label=\"Beta build\"]", true);
        await Press(page, Drawer, "Save access list");
        Ready(page, () => Assert.Equal("Restricted to 2", Text(page, $"{Drawer} .sx-dcr-acl-chip").Trim()));
        Assert.Contains("2 allowed pipeline(s)", Text(page, Drawer));
        Assert.Equal(2, page.FindAll(".sx-dcr-cell-pipelines").Count(c => c.TextContent.Contains("Restricted to 2")));

        // Clearing needs confirmation and leaves no pipeline checkbox in the drawer checked.
        await Press(page, Drawer, "Clear access list");
        await page.Find(".sx-confirm-dialog .sx-confirm").ClickAsync(new());
        Ready(page, () => Assert.Contains("The access list was cleared", Text(page, Drawer)));
        Assert.DoesNotContain(page.FindAll($"{Drawer} fieldset input"), box => box.HasAttribute("checked"));

        // A pipeline is checked, then a pipeline is deleted through the API behind the page's
        // back. The save is therefore refused, with an alert in the drawer saying the list names a
        // pipeline that does not exist.
        await Change(page, $"{Drawer} input[aria-label=\"Worker rollout\"]", true);
        var deleted = await Server.CreateClient().DeleteAsync("api/deploycenter/projects/6f1d3c52-8a9e-4c1b-9d3e-1a2b3c4d5e03/pipelines/1c8f3b21-5d66-4a1f-9b32-000000000004");
        deleted.EnsureSuccessStatusCode();
        await Press(page, Drawer, "Save access list");
        Ready(page, () => Assert.Contains("The access list names a pipeline that does not exist.", Text(page, $"{Drawer} [role=alert]")));
    }

    [Fact]
    public async Task An_offline_runner_is_deleted_a_busy_or_embedded_one_cannot_be_and_one_deleted_elsewhere_is_reported()
    {
        var page = Open();
        // The busy runner and the embedded runner both show their danger-variant button disabled.
        foreach (var kept in new[] { "build-linux-01", "engine-embedded" })
        {
            await OpenRunner(page, kept);
            Assert.True(page.Find($"{Drawer} .sx-variant-danger").HasAttribute("disabled"));
        }

        // Deleting the offline runner needs confirmation. Afterwards five runners remain and the
        // drawer closes.
        await OpenRunner(page, "mac-mini-02");
        await Press(page, Drawer, "Delete runner");
        Assert.Contains("Runner mac-mini-02 is removed from the fleet.", Text(page, ".sx-confirm-dialog"));
        await page.Find(".sx-confirm-dialog .sx-confirm").ClickAsync(new());
        Ready(page, () => Assert.Equal(5, RunnerNames(page).Length));
        Assert.DoesNotContain("mac-mini-02", RunnerNames(page));
        Assert.Empty(page.FindAll(Drawer));

        // A runner is deleted through the API while build-linux-02 is open. The refresh then
        // reports that the open runner is no longer registered and closes the drawer, and a second
        // refresh from the empty state clears that notice.
        await OpenRunner(page, "build-linux-02");
        (await Server.CreateClient().DeleteAsync("api/deploycenter/runners/5a3e9c70-2b14-4d6e-9f01-000000000005")).EnsureSuccessStatusCode();
        await Press(page, ".sx-page-header", "Refresh");
        Ready(page, () => Assert.Contains("The runner you had open is no longer registered.", page.Markup));
        Assert.Empty(page.FindAll(Drawer));
        await Press(page, ".sx-empty-state", "Refresh");
        Ready(page, () => Assert.DoesNotContain("The runner you had open is no longer registered.", page.Markup));
    }

    [Fact]
    public async Task An_execution_token_with_an_expiry_is_shown_once_copied_downloaded_and_then_listed()
    {
        var page = Open();
        // The token gets an expiry and two pipeline scopes. The stored list is read straight from
        // the API, and Order sorts the ids so the comparison does not depend on the order the
        // server returns.
        await CreateTokenAsync(page, "build-linux-03", async () =>
        {
            await Change(page, "input[type=datetime-local]", InOneMonth());
            await Change(page, "input[aria-label=\"Pipeline scope: Deploy to staging\"]", true);
            await Change(page, "input[aria-label=\"Pipeline scope: Beta build\"]", true);
        });
        // The plain value starts with dcrt_ and is shown only inside this dialog.
        Ready(page, () => Assert.StartsWith("dcrt_", Text(page, ".sx-dcr-token-plain")));
        var stored = await Server.CreateClient().GetFromJsonAsync<List<DeployCenterRunnerToken>>("api/deploycenter/runner-tokens");
        Assert.Equal(["1c8f3b21-5d66-4a1f-9b32-000000000001", "1c8f3b21-5d66-4a1f-9b32-000000000003"],
            stored!.Single(t => t.Name == "build-linux-03").AllowedPipelineIds!.Select(id => id.ToString()).Order());
        var value = Text(page, ".sx-dcr-token-plain");

        await Press(page, Dialog, "Copy");
        // Copy passes the exact value to navigator.clipboard.writeText through JS interop and
        // relabels the button "Copied".
        Assert.Equal(value, JSInterop.VerifyInvoke("navigator.clipboard.writeText").Arguments[0]);
        Assert.NotNull(page.FindAll($"{Dialog} button").FirstOrDefault(b => b.TextContent.Trim() == "Copied"));
        // Download runs an eval script that carries the value as UTF-8 Base64 and a file name
        // built from the token name, here brinorex-runner-build-linux-03.token.
        await Press(page, Dialog, "Download .token file");
        var script = (string)JSInterop.VerifyInvoke("eval").Arguments[0]!;
        Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes(value)), script);
        Assert.Contains("'brinorex-runner-build-linux-03.token'", script);

        // After Close, the new token is listed and its value appears nowhere in the markup. The
        // last row, which is the new token, mentions its expiry.
        await Press(page, ".sx-dialog-footer", "Close");
        Ready(page, () => Assert.Contains("build-linux-03", TokenNames(page)));
        Assert.DoesNotContain(value, page.Markup);
        Assert.Contains("Expires", page.FindAll(".sx-dcr-token-row").Last().TextContent);

        // A second token with an expiry but no pipeline scopes still reaches the dialog with a
        // Copy button, so scopes are optional for this role.
        await CreateTokenAsync(page, "build-linux-04", () => Change(page, "input[type=datetime-local]", InOneMonth()));
        Ready(page, () => Assert.NotNull(page.FindAll($"{Dialog} button").FirstOrDefault(b => b.TextContent.Trim() == "Copy")));
    }

    [Fact]
    public async Task A_provisioner_token_is_created_with_contracts_and_environments_and_a_token_is_revoked()
    {
        var page = Open();
        await CreateTokenAsync(page, "vm-host-02", async () =>
        {
            // Role value 1 makes a provisioner token. Two contracts plus one environment gives "3
            // of 8 labels", and the pipeline scope fields disappear.
            await Change(page, "select[aria-label=\"Role\"]", "1");
            await Change(page, "input[aria-label=\"Contracts\"]", "parallels-vm, macos-build");
            await Change(page, "input[aria-label=\"Storefront / Staging\"]", true);
            Assert.Contains("3 of 8 labels", Text(page, $"{Dialog} .sx-dcr-provision-capacity"));
            Assert.Empty(page.FindAll($"{Dialog} [aria-label^=\"Pipeline scope\"]"));
        });
        Ready(page, () => Assert.StartsWith("dcrt_", Text(page, ".sx-dcr-token-plain")));
        await Press(page, ".sx-dialog-footer", "Close");
        Ready(page, () => Assert.Contains("vm-host-02", TokenNames(page)));
        Assert.Contains("Provisioner", page.FindAll(".sx-dcr-token-row").Last().TextContent);

        // The first button in old-ci's row revokes it after confirmation. Revoked tokens stay
        // hidden until the header switch is turned on, which shows the row marked Revoked; turning
        // it off hides the row again.
        await page.FindAll(".sx-dcr-token-row").First(r => r.TextContent.Contains("old-ci")).QuerySelector("button")!.ClickAsync(new());
        Assert.Contains("Token old-ci can no longer register runners.", Text(page, ".sx-confirm-dialog"));
        await page.Find(".sx-confirm-dialog .sx-confirm").ClickAsync(new());
        Ready(page, () => Assert.DoesNotContain("old-ci", TokenNames(page)));
        await Change(page, ".sx-card-header input[role=switch]", true);
        Ready(page, () => Assert.Contains("Revoked", page.FindAll(".sx-dcr-token-row").Single(r => r.TextContent.Contains("old-ci")).TextContent));
        await Change(page, ".sx-card-header input[role=switch]", false);
        Ready(page, () => Assert.DoesNotContain("old-ci", TokenNames(page)));
    }

    [Fact]
    public async Task The_token_form_checks_name_expiry_and_provisioner_labels_and_shows_the_servers_refusal()
    {
        var page = Open();
        // The listed token old-ci is marked expired and linux-fleet is not.
        Assert.Contains("Expired", page.FindAll(".sx-dcr-token-row").First(r => r.TextContent.Contains("old-ci")).TextContent);
        Assert.DoesNotContain("Expired", page.FindAll(".sx-dcr-token-row").First(r => r.TextContent.Contains("linux-fleet")).TextContent);

        await Press(page, ".sx-card-header", "Create token");
        // Submitting the empty form reports the missing name and the missing expiry together in
        // one alert.
        await Press(page, ".sx-dialog-footer", "Create token");
        Assert.Equal("Name is required. Enter when the token expires, or choose that it never expires.", Text(page, $"{Dialog} [role=alert]").Trim());

        await Change(page, $"{Dialog} .sx-field input", "ci-old");
        // A past date is refused with "The expiry must be in the future."
        await Change(page, "input[type=datetime-local]", "2020-01-01T00:00");
        await Press(page, ".sx-dialog-footer", "Create token");
        Assert.Equal("The expiry must be in the future.", Text(page, $"{Dialog} [role=alert]").Trim());

        await Change(page, $"{Dialog} .sx-field input", "linux-fleet");
        // Expiry option 0 removes the date input (the message above pairs it with a token that
        // never expires). The name linux-fleet then clashes with an existing active token, and the
        // server's refusal shows in the dialog.
        await Change(page, $"{Dialog} select[aria-label=\"Expiry\"]", "0");
        Assert.Empty(page.FindAll("input[type=datetime-local]"));
        await Press(page, ".sx-dialog-footer", "Create token");
        Ready(page, () => Assert.Contains("An active token named 'linux-fleet' already exists.", Text(page, $"{Dialog} [role=alert]")));

        // A provisioner token with no contracts or environments is refused. Five contracts plus
        // four environments make nine labels, one past the limit of eight.
        await Change(page, "select[aria-label=\"Role\"]", "1");
        await Press(page, ".sx-dialog-footer", "Create token");
        Assert.Contains("A provisioner token needs at least one contract and one environment.", Text(page, $"{Dialog} [role=alert]"));
        await Change(page, "input[aria-label=\"Contracts\"]", "a, b, c, d, e");
        foreach (var environment in new[] { "Storefront / Staging", "Storefront / Production", "Field App / Beta", "Billing Worker / Production" })
        {
            await Change(page, $"input[aria-label=\"{environment}\"]", true);
        }

        await Press(page, ".sx-dialog-footer", "Create token");
        Assert.Contains("A provisioner token takes at most 8 contracts and environments together.", Text(page, $"{Dialog} [role=alert]"));
        // Three token rows remain, so none of the refused submissions added a token.
        Assert.Equal(3, TokenNames(page).Length);
    }

    [Fact]
    public async Task Provisioning_plans_the_chosen_targets_runs_them_after_confirming_and_shows_the_result()
    {
        var page = Open();
        // With mac-vm-runner-1 checked, the built plan holds the VM start command and the target's
        // labels.
        await Change(page, "input[aria-label=\"Targets to provision: mac-vm-runner-1\"]", true);
        await ClickAsync(page, "Build the Parallels VM runner provisioning plan");
        Ready(page, () => Assert.Contains("prlctl start mac-build-vm-1", Text(page, ".sx-dcr-provision-plan")));
        Assert.Contains("osx-arm64", Text(page, ".sx-dcr-provision-plan"));
        Assert.Contains("xcode-16.4", Text(page, ".sx-dcr-provision-plan"));

        // The toolbar run button opens a dialog, and closing it from the footer leaves no dialog
        // on the page.
        await ClickAsync(page, "Run Parallels VM runner provisioning");
        await Press(page, ".sx-dialog-footer", "Close");
        Assert.Empty(page.FindAll(Dialog));
        // A target's own button runs that target alone: the other one's VM is not allowed and would fail the run.
        await Change(page, "input[aria-label=\"Targets to provision: mac-vm-runner-2\"]", true);
        // Pressing the first row's button clears the mac-vm-runner-2 checkbox before asking for
        // confirmation, as the assertion below checks.
        await Press(page, ".sx-dcr-provision-row:first-child", "Create runner");
        Assert.Contains("Provision the chosen VM runners now?", Text(page, Dialog));
        Assert.False(page.Find("input[aria-label=\"Targets to provision: mac-vm-runner-2\"]").HasAttribute("checked"));
        await ClickAsync(page, "Confirm Parallels VM runner provisioning");
        // After confirming, the toolbar shows the run status and the result names the VM the
        // runner registered from. The success bar lists each new token by an ellipsis and its last
        // four hex characters, and the token appears with the "(provisioned)" suffix.
        Ready(page, () => Assert.Contains("Run: Succeeded", Text(page, ".sx-dcr-toolbar .sx-dcr-toolbar-end")));

        Assert.Contains("Registered from VM 'mac-build-vm-1'.", Text(page, "[aria-label=\"Provisioning result\"]"));
        Assert.Matches("New registration tokens: …[0-9a-f]{4}$", Text(page, ".sx-message-success").Trim());
        Assert.Contains("mac-vm-runner-1 (provisioned)", TokenNames(page));
    }

    [Fact]
    public async Task Provisioning_keeps_the_target_field_rules_and_shows_the_servers_refusals()
    {
        var page = Open();
        const string plan = "Build the Parallels VM runner provisioning plan";
        // mac-vm-runner-2 is refused step by step: first because its VM is not allowed by the
        // saved topology, then, after the VM is allowed and the topology saved, because it has no
        // pipeline scope.
        await Change(page, "input[aria-label=\"Targets to provision: mac-vm-runner-2\"]", true);
        await ClickAsync(page, plan);
        Ready(page, () => Assert.Contains("The VM 'mac-build-vm-2' of runner 'mac-vm-runner-2' is not allowed by the saved topology.", Text(page, Error)));

        await Change(page, "input[aria-label=\"Allowed VMs: mac-build-vm-2\"]", true);
        await ClickAsync(page, "Save remote runner provisioning topology");
        Ready(page, () => Assert.Empty(page.FindAll(Error)));
        await ClickAsync(page, plan);
        Ready(page, () => Assert.Contains("Runner 'mac-vm-runner-2' needs a pipeline scope.", Text(page, Error)));

        await Change(page, "input[aria-label=\"Pipeline scope: mac-vm-runner-2: Beta build\"]", true);
        // The plan does not simply echo the typed values: the guest user appears trimmed as ci,
        // and CPUs 0, CPU limit 12 and memory 512 MiB show in the plan as --cpus 6, --max-cpu 6
        // and --memsize 16384.
        await TypeAsync(page, "Guest user: mac-vm-runner-2", "  ci  ");
        await TypeAsync(page, "VM CPUs: mac-vm-runner-2", "0");
        await TypeAsync(page, "Build CPU limit: mac-vm-runner-2", "12");
        await TypeAsync(page, "VM memory (MiB): mac-vm-runner-2", "512");
        await ClickAsync(page, plan);
        Ready(page, () => Assert.Contains("--user ci ./install", Text(page, ".sx-dcr-provision-plan")));
        Assert.Contains("--cpus 6 --memsize 16384", Text(page, ".sx-dcr-provision-plan"));
        Assert.Contains("--max-cpu 6 --pipelines 1c8f3b21-5d66-4a1f-9b32-000000000003", Text(page, ".sx-dcr-provision-plan"));

        // A blank guest user becomes "default" in the plan, and a non-numeric CPU limit appears as
        // --max-cpu 0.
        await TypeAsync(page, "Guest user: mac-vm-runner-2", "   ");
        await TypeAsync(page, "Build CPU limit: mac-vm-runner-2", "many");
        await ClickAsync(page, plan);
        Ready(page, () => Assert.Contains("--user default ./install", Text(page, ".sx-dcr-provision-plan")));
        Assert.Contains("--max-cpu 0 ", Text(page, ".sx-dcr-provision-plan"));

        // A blank remote provisioner name disables the button that saves the topology.
        await TypeAsync(page, "Remote provisioner name", " ");
        Assert.True(page.Find("button[data-agent-label=\"Save remote runner provisioning topology\"]").HasAttribute("disabled"));
    }
}
