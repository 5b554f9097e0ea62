/*
 * Drives the monitors page through its labelled buttons and named inputs, and checks both the
 * rendered rows and the monitor list held by the in-memory server. Each test opens the page and
 * waits for the seeded monitor to render, then acts on the page. It calls Settle before asserting,
 * so no request is still in flight when it checks. Some tests delete the seeded monitor through
 * the server's HTTP API while the page still shows it, so the page's next request for it gets a
 * not-found answer.
 */
using AdminHost.Server;
using BrinoRex.DeployCenter.Admin.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.DeployCenter.Admin.Tests;

public sealed class MonitorsPageTests : ModuleTestContext
{
    /// <summary>
    /// Title of the monitor the server seeds; SeededId is the id the tests use to delete that
    /// monitor directly through the API.
    /// </summary>
    private const string Seeded = "Storefront health";
    private const string SeededId = "4fb26e54-8099-4d42-8e65-000000000001";

    /// <summary>
    /// Renders the page and waits until the first load finishes and at least one monitor row
    /// exists, so every test starts from the loaded seed list.
    /// </summary>
    private IRenderedComponent<DeployCenterMonitorsPage> Open()
    {
        var page = Render<DeployCenterMonitorsPage>();
        Settle(page, () => Assert.NotEmpty(page.FindAll(".dcm-monitor")));
        return page;
    }

    /// <summary>
    /// Returns the full text of the row whose title equals the name; Single throws if no row or
    /// several rows match, so a missed rename or a duplicate fails here.
    /// </summary>
    private static string Monitor(IRenderedComponent<DeployCenterMonitorsPage> page, string name)
        => page.FindAll(".dcm-monitor").Single(m => m.QuerySelector(".sx-typography")!.TextContent == name).TextContent;

    private static string[] Alerts(IRenderedComponent<DeployCenterMonitorsPage> page)
        => page.FindAll("[role=alert]").Select(a => a.TextContent).ToArray();

    /// <summary>
    /// Reads the server's live monitor list from its service container, bypassing the page, so
    /// assertions see what was actually stored; index 0 is the seeded monitor and later indexes
    /// follow creation order.
    /// </summary>
    private List<BrinoRex.DeployCenter.Admin.Services.DeployCenterMonitor> Stored()
        => Server.Services.GetRequiredService<DeployCenterServerState>().Monitors;

    /// <summary>
    /// Fills only the name before saving; the probes field keeps the preset the dialog opens with,
    /// which the creation test compares against ProbesExample.
    /// </summary>
    private static async Task CreateAsync(IRenderedComponent<DeployCenterMonitorsPage> page, string name)
    {
        await ClickAsync(page, "Open the create monitor dialog");
        await TypeAsync(page, "Monitor name", name);
        await ClickAsync(page, "Save the monitor");
    }

    [Fact]
    public async Task Monitors_are_listed_with_their_last_results_and_details_expand()
    {
        var page = Open();
        Assert.Contains("Up", Monitor(page, Seeded));
        Assert.Contains("1/1 probes passed", Monitor(page, Seeded));
        Assert.Contains("Latency 84 ms. Up for 10d 0h 0m.", Monitor(page, Seeded));
        // Details stay collapsed until the toggle is clicked, and the same button collapses them
        // again.
        Assert.Empty(page.FindAll(".dcm-details"));

        await ClickAsync(page, $"Show or hide the details of monitor {Seeded}");
        Assert.Contains("200 OK in 84 ms", page.Find(".dcm-details").TextContent);
        await ClickAsync(page, $"Show or hide the details of monitor {Seeded}");
        Assert.Empty(page.FindAll(".dcm-details"));
    }

    [Fact]
    public async Task Monitors_are_created_from_the_example_probes_and_stay_unknown()
    {
        var page = Open();

        await CreateAsync(page, "Shop API");
        await CreateAsync(page, "Worker process");

        // One seeded monitor plus two created ones makes three rows; the new monitors have never
        // been probed, so they show Unknown and no last check.
        Settle(page, () => Assert.Equal(3, page.FindAll(".dcm-monitor").Count));
        Assert.Contains("Unknown", Monitor(page, "Worker process"));
        Assert.Contains("Not checked yet.", Monitor(page, "Shop API"));
        // Index 2 is the second created monitor, saved with the untouched example probes.
        Assert.Equal(DeployCenterMonitorsPageModel.ProbesExample, Stored()[2].ProbesJson);
    }

    [Fact]
    public async Task A_monitor_is_edited_keeping_its_probe_results()
    {
        var page = Open();

        await ClickAsync(page, $"Edit monitor {Seeded}");
        Assert.Equal(Seeded, page.Find("input[aria-label=\"Monitor name\"]").GetAttribute("value"));
        await TypeAsync(page, "Monitor name", "Shop health");
        await ClickAsync(page, "Save the monitor");

        Settle(page, () => Assert.Contains("1/1 probes passed", Monitor(page, "Shop health")));
        Assert.Empty(page.FindAll(".sx-dialog"));
    }

    [Fact]
    public async Task A_monitor_is_disabled_and_enabled()
    {
        var page = Open();

        await ClickAsync(page, $"Enable or disable monitor {Seeded}");
        Settle(page, () => Assert.Contains("Disabled", Monitor(page, Seeded)));
        // Checks the stored flag too, so the toggle is proven to reach the server and not only the
        // page state.
        Assert.False(Stored()[0].IsEnabled);

        await ClickAsync(page, $"Enable or disable monitor {Seeded}");
        Settle(page, () => Assert.Contains("Enabled", Monitor(page, Seeded)));
    }

    [Fact]
    public async Task A_monitor_is_deleted_after_confirming_and_one_gone_on_the_server_reloads_with_the_error()
    {
        var page = Open();
        await CreateAsync(page, "Shop API");
        Settle(page, () => Assert.Equal(2, page.FindAll(".dcm-monitor").Count));

        await ClickAsync(page, "Delete monitor Shop API");
        await ClickAsync(page, "Confirm deleting the monitor");
        Settle(page, () => Assert.Single(page.FindAll(".dcm-monitor")));

        (await Server.CreateClient().DeleteAsync($"api/deploycenter/monitors/{SeededId}")).EnsureSuccessStatusCode();
        await ClickAsync(page, $"Delete monitor {Seeded}");
        await ClickAsync(page, "Confirm deleting the monitor");
        Settle(page, () => Assert.Equal("Request failed (404 NotFound).", page.Find(".sx-message-bar").TextContent));
        Assert.Empty(page.FindAll(".dcm-monitor"));
    }

    [Fact]
    public async Task Invalid_forms_show_every_inline_error_and_send_nothing()
    {
        var page = Open();
        await ClickAsync(page, "Open the create monitor dialog");

        await TypeAsync(page, "Probes JSON", "{ \"probes\": [");
        await ClickAsync(page, "Save the monitor");
        // Both local errors show together, name first, and no request is sent.
        Assert.Equal(["Name is required.", "Invalid JSON format."], Alerts(page));

        await TypeAsync(page, "Monitor name", new string('x', 201));
        await TypeAsync(page, "Probes JSON", " ");
        await ClickAsync(page, "Save the monitor");
        Assert.Equal(["Name is too long.", "Probes JSON is required."], Alerts(page));
        // Still only the seeded monitor: neither invalid form reached the server.
        Assert.Single(Stored());

        // The length is measured after trimming, as the name is sent.
        await TypeAsync(page, "Monitor name", "  " + new string('x', 200) + "  ");
        await TypeAsync(page, "Probes JSON", DeployCenterMonitorsPageModel.ProbesExample);
        await ClickAsync(page, "Save the monitor");
        Settle(page, () => Assert.Equal(2, page.FindAll(".dcm-monitor").Count));
        Assert.Equal(new string('x', 200), Stored()[1].Name);
    }

    [Fact]
    public async Task Server_errors_land_on_the_probes_field_or_in_the_error_bar()
    {
        var page = Open();

        await ClickAsync(page, "Open the create monitor dialog");
        await TypeAsync(page, "Monitor name", "Ping");
        // This JSON parses locally, so only the server can reject the second probe's kind; its
        // message, numbered by probe, lands on the probes field and not in the error bar.
        await TypeAsync(page, "Probes JSON", "{\"probes\":[{\"kind\":\"http\",\"url\":\"https://a.test/\"},{\"kind\":\"ping\"}]}");
        await ClickAsync(page, "Save the monitor");
        Settle(page, () => Assert.Equal(["Probe 2: 'kind' must be 'http' or 'ssh.process'."], Alerts(page)));
        Assert.Empty(page.FindAll(".sx-message-bar"));
        await ClickAsync(page, "Cancel the monitor dialog");

        await ClickAsync(page, $"Edit monitor {Seeded}");
        (await Server.CreateClient().DeleteAsync($"api/deploycenter/monitors/{SeededId}")).EnsureSuccessStatusCode();
        await ClickAsync(page, "Save the monitor");
        Settle(page, () => Assert.Equal("Request failed (404 NotFound).", page.Find(".sx-message-bar").TextContent));
        Assert.Empty(Alerts(page));
        Assert.NotEmpty(page.FindAll(".sx-dialog"));
    }
}
