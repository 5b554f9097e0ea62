/*
 * Checks the overview and templates pages against the in-memory server's seed data, and against an
 * address where requests fail, to see the error states. The summary helper joins the first four
 * summary values with bars, so one string compares the status and three counts at once.
 */
using System.Net.Http.Json;
using BrinoRex.Admin.Services;
using BrinoRex.DeployCenter.Admin.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.DeployCenter.Admin.Tests;

public sealed class OverviewAndTemplatesPageTests : ModuleTestContext
{
    private static string Summary(IRenderedComponent<DeployCenterOverviewPage> page)
        => string.Join("|", page.FindAll(".dco-summary dd").Select(d => d.TextContent).Take(4));

    [Fact]
    public async Task Overview_shows_the_counted_summary_and_the_latest_unarchived_deployments()
    {
        var page = Render<DeployCenterOverviewPage>();
        Settle(page, () => Assert.Equal("Healthy|3|4|1", Summary(page)));
        // Skip(1) drops the header row, leaving one row per listed deployment, newest first.
        var rows = page.FindAll(".sx-datagrid-row").Skip(1).Select(r => r.TextContent).ToArray();
        Assert.Equal(4, rows.Length);
        Assert.StartsWith("Release to productionWaitingApprovalManualRelease 1.5.0", rows[0]);
        Assert.StartsWith("Deploy to stagingSucceededManual", rows[3]);

        // A project created straight through the API shows only after the page reloads: the second
        // value rises from 3 to 4 and the rest stay the same.
        var created = await Server.CreateClient().PostAsJsonAsync("api/deploycenter/projects", new { name = "New", key = "new", projectType = "Web" });
        created.EnsureSuccessStatusCode();
        await ClickAsync(page, "Reload the overview");
        Settle(page, () => Assert.Equal("Healthy|4|4|1", Summary(page)));
    }

    [Fact]
    public void Overview_without_a_server_shows_the_unavailable_summary_and_the_error()
    {
        // Registered after the base context's client, so this one is resolved instead; requests to
        // this address fail.
        Services.AddScoped(_ => new AdminAuthorizedHttpClient(new SocketsHttpHandler(), new Uri("http://127.0.0.1:9/")));
        var page = Render<DeployCenterOverviewPage>();

        // Two bars appear, the summary warning and the load error, and no summary list is drawn.
        Settle(page, () => Assert.Equal(2, page.FindAll(".sx-message-bar").Count));
        Assert.Contains("The summary is unavailable.", page.Find(".sx-message-warning").TextContent);
        Assert.Empty(page.FindAll(".dco-summary"));
    }

    [Fact]
    public void Templates_show_their_latest_version_and_a_template_without_one_is_no_error()
    {
        var page = Render<DeployCenterTemplatesPage>();
        Settle(page, () => Assert.Equal(3, page.FindAll(".dct-template").Count));

        var templates = page.FindAll(".dct-template").Select(t => t.TextContent).ToArray();
        // The first template has no published version and shows a note instead of an error bar;
        // the third shows version 2 with its script.
        Assert.Contains("No version published yet.", templates[0]);
        Assert.Contains("2 (", templates[2]);
        Assert.Contains("./build.sh --release", templates[2]);
        Assert.Empty(page.FindAll(".sx-message-bar"));
    }
}
