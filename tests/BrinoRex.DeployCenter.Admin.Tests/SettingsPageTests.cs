/*
 * Tests the deploy center settings page and its model against the test server: the health card,
 * notification channels with their form rules and test deliveries, and export and import of
 * project bundles. Some tests drive the rendered page through aria labels. Others build
 * DeployCenterSettingsPageModel straight from the test services to call its methods and read its
 * error properties. Server data is read, and in one test seeded, through DeployCenterServerState
 * taken from the server's own services. The constructor registers a configuration holding the
 * admin base URL before anything renders, and the health card shows that address.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using AdminHost.Server;
using BrinoRex.Admin.Services;
using BrinoRex.DeployCenter.Admin.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.DeployCenter.Admin.Tests;

public sealed class SettingsPageTests : ModuleTestContext
{
    /// <summary>
    /// The Storefront project id, and the id of a channel the later tests treat as the email
    /// channel whose stored secret they check.
    /// </summary>
    private static readonly Guid Storefront = Guid.Parse("6f1d3c52-8a9e-4c1b-9d3e-1a2b3c4d5e01");
    private static readonly Guid SeededChannel = Guid.Parse("3b6d1f0e-7c2a-4e95-8d10-000000000001");

    public SettingsPageTests()
    {
        // The shell hands the settings model its configuration.
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["DeployCenter:AdminBaseUrl"] = "https://admin.example.test/" }).Build());
    }

    /// <summary>
    /// Resolved from the server's own services, so tests read and change the same data the API
    /// serves.
    /// </summary>
    private DeployCenterServerState State => Server.Services.GetRequiredService<DeployCenterServerState>();

    private IRenderedComponent<DeployCenterSettingsPage> Open()
    {
        var page = Render<DeployCenterSettingsPage>();
        // The project select holding Storefront is taken as the sign that loading finished.
        Settle(page, () => Assert.Contains("Storefront", page.Find("select[aria-label=\"Bundle project\"]").TextContent));
        return page;
    }

    private static string[] Channels(IRenderedComponent<DeployCenterSettingsPage> page)
        => page.FindAll(".dcset-channel").Select(c => System.Text.RegularExpressions.Regex.Replace(c.TextContent, @"\s+", " ").Trim()).ToArray();

    private async Task<DeployCenterSettingsPageModel> LoadedModelAsync()
    {
        // Built from the test services, including the configuration registered above. LoadAsync
        // fills the channel list the tests read afterwards.
        var model = ActivatorUtilities.CreateInstance<DeployCenterSettingsPageModel>(Services);
        await model.LoadAsync();
        return model;
    }

    [Fact]
    public void Health_card_shows_the_api_address_and_the_servers_own_state()
    {
        var page = Open();

        string health = page.Find(".dcset-health").TextContent;
        Assert.Contains("https://admin.example.test", health);
        Assert.Contains("Healthy", health);
        // The instance id is read from the server state, so the card must show what the server
        // reports, not a fixed text.
        Assert.Contains(State.InstanceId, health);
    }

    [Fact]
    public void An_unreachable_server_is_shown_on_the_health_card()
    {
        // Replaces the client with one aimed at a loopback port where the test expects no server
        // to answer. The card then reads Unreachable and a message bar gives the reason.
        Services.AddScoped(_ => new AdminAuthorizedHttpClient(new SocketsHttpHandler(), new Uri("http://127.0.0.1:9/")));
        var page = Render<DeployCenterSettingsPage>();

        Settle(page, () => Assert.Contains("Unreachable", page.Find(".dcset-health").TextContent));
        Assert.NotEmpty(page.Find(".sx-message-bar").TextContent);
    }

    [Fact]
    public async Task Channels_are_created_edited_toggled_and_deleted()
    {
        var page = Open();

        // One email-kind channel is created with defaults and one webhook for two events. With the
        // existing channel that makes three rows, with the webhook last.
        await ClickAsync(page, "Open the create notification channel dialog");
        await TypeAsync(page, "Channel name", "Ops mail");
        await ClickAsync(page, "Save the notification channel");
        await ClickAsync(page, "Open the create notification channel dialog");
        await TypeAsync(page, "Channel name", "Deploy hook");
        // Kind option 1 renders as Webhook. The events select takes an array of option values, as
        // a multiple select does.
        await page.Find("select[aria-label=\"Kind\"]").ChangeAsync(new ChangeEventArgs { Value = "1" });
        await TypeAsync(page, "Configuration JSON", """{"url":"http://127.0.0.1:9/hook"}""");
        await page.Find("select[aria-label=\"Events\"]").ChangeAsync(new ChangeEventArgs { Value = new[] { "0", "1" } });
        await ClickAsync(page, "Save the notification channel");
        Settle(page, () => Assert.Equal(3, Channels(page).Length));
        Assert.StartsWith("Deploy hook Webhook Enabled Storefront · Succeeded, Failed", Channels(page)[2]);

        // When editing, the kind select is disabled. The rename and the toggle then show in the
        // listed rows.
        await ClickAsync(page, "Edit channel Ops mail");
        Assert.True(page.Find("select[aria-label=\"Kind\"]").HasAttribute("disabled"));
        await TypeAsync(page, "Channel name", "Ops mail EU");
        await ClickAsync(page, "Save the notification channel");
        await ClickAsync(page, "Toggle channel Deploy hook");
        Settle(page, () => Assert.StartsWith("Deploy hook Webhook Disabled", Channels(page)[2]));
        Assert.StartsWith("Ops mail EU Email Enabled", Channels(page)[1]);

        // Deleting needs a second confirm click and leaves two channels.
        await ClickAsync(page, "Delete channel Ops mail EU");
        await ClickAsync(page, "Confirm deleting the channel");
        Settle(page, () => Assert.Equal(2, Channels(page).Length));
    }

    [Fact]
    public async Task A_webhook_test_posts_to_its_address_and_a_kind_that_cannot_be_reached_fails()
    {
        int port;
        // Binding port 0 lets the system pick a free port. The port number is read, and the probe
        // is disposed so HttpListener can bind that port.
        using (var probe = new TcpListener(IPAddress.Loopback, 0))
        {
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
        }

        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Accepts exactly one request, replies 202, and returns that request's Authorization
        // header for the assertion below.
        var received = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            string? authorization = context.Request.Headers["Authorization"];
            context.Response.StatusCode = 202;
            context.Response.Close();
            return authorization;
        });
        // The channel is created through the API with a secret, so the test can check that the
        // secret goes out as a bearer token.
        await Server.CreateClient().PostAsJsonAsync("api/deploycenter/notification-channels", new
        {
            projectId = Storefront, name = "Hook", kind = "Webhook", configJson = $$"""{"url":"http://127.0.0.1:{{port}}/deploy"}""",
            secret = "hook-token", events = new[] { "Failed" }, isEnabled = true,
        });
        var page = Open();

        await ClickAsync(page, "Test channel Hook");
        Settle(page, () => Assert.Contains("Test of “Hook” delivered.", page.Find(".dcset-test-result").TextContent));
        Assert.Contains("HTTP status 202", page.Find(".dcset-test-result").TextContent);
        Assert.Equal("Bearer hook-token", await received);

        // The existing email channel cannot be delivered here, so its test result shows in the
        // danger style.
        await ClickAsync(page, "Test channel Storefront on-call mail");
        Settle(page, () => Assert.Contains("cannot deliver Email notifications", page.Find(".dcset-test-result").TextContent));
        Assert.Contains("sx-message-danger", page.Find(".dcset-test-result").ClassName);
    }

    [Fact]
    public async Task Form_rules_validate_keep_the_kind_and_sample_on_edit_and_a_blank_secret_keeps_the_stored_one()
    {
        var model = await LoadedModelAsync();
        model.BeginCreate();
        // Field errors are computed as soon as the fields are set, and creating fails while any of
        // them stands.
        model.FormName = " ";
        model.FormConfigJson = "{";
        model.FormEvents = ["bogus"];
        Assert.Equal(("Name is required.", "Configuration must be valid JSON.", "Select at least one event."), (model.FormNameError, model.FormConfigJsonError, model.FormEventsError));
        Assert.False(await model.CreateChannelAsync());

        model.BeginCreate();
        // Choosing kind brinorexinbox fills in a sample configuration containing appKey. The
        // explicit arguments then create a webhook with {}, which the server refuses because it
        // needs an absolute http(s) address.
        model.FormKind = "brinorexinbox";
        Assert.Contains("\"appKey\"", model.FormConfigJson);
        Assert.False(await model.CreateChannelAsync("Hook", "Webhook", "{}"));
        Assert.Contains("needs an absolute http(s)", model.FormServerError);

        // When editing, changing the kind does not swap in a sample configuration: the emptied
        // field stays empty.
        Assert.True(model.BeginEdit(SeededChannel));
        string storedConfig = model.FormConfigJson;
        model.FormConfigJson = "";
        model.FormKind = "Webhook";
        Assert.Equal("", model.FormConfigJson);
        model.FormConfigJson = storedConfig;
        model.CloseForm();
        // An update that passes only a name keeps the Email kind. The single stored secret still
        // holds its earlier value.
        Assert.True(await model.UpdateChannelAsync(SeededChannel, name: "Renamed"));
        Assert.True(await model.ToggleChannelAsync(SeededChannel));
        var channel = Assert.Single(model.Channels, c => c.Id == SeededChannel);
        Assert.Equal(("Renamed", "Email", false), (channel.Name, channel.Kind, channel.IsEnabled));
        Assert.Equal("seeded-smtp-password", Assert.Single(State.NotificationChannelSecrets).Value);
    }

    [Fact]
    public async Task A_bundle_carries_names_not_secret_values_and_its_import_updates_by_key_and_lists_missing_secrets()
    {
        await Server.CreateClient().PostAsJsonAsync("api/deploycenter/stores/accounts", new { platform = "GooglePlay", name = "Shop Android", allowedProjectIds = new[] { Storefront } });
        // Monitors are changed under the state's Gate lock. The copy of the first monitor gets a
        // probe that names a pipeline by id.
        lock (State.Gate)
        {
            State.Monitors.Add(State.Monitors[0] with
            {
                Id = Guid.NewGuid(), Name = "Staging worker", ProbesJson = """{"probes":[{"kind":"ssh.process","pipelineId":"1c8f3b21-5d66-4a1f-9b32-000000000001","stepOrder":1}]}""",
            });
        }

        var page = Open();
        await ClickAsync(page, "Export the project bundle");
        Settle(page, () => Assert.Equal("Bundle exported.", page.Find(".dcset-bundle-status").TextContent));
        // The bundle is read from the textarea value. Environment secrets appear by name only, the
        // secret value is absent, the store account appears by name, and the probe's pipeline id
        // is exported as the key deploy-staging.
        var bundle = JsonNode.Parse(page.Find("textarea[aria-label=\"Bundle JSON\"]").GetAttribute("value")!)!;
        Assert.Equal("DB_PASSWORD", (string?)bundle["environments"]![1]!["secrets"]![0]);
        Assert.DoesNotContain("seeded-secret-value", bundle.ToJsonString());
        Assert.Equal("Shop Android", (string?)bundle["stores"]![0]!["name"]);
        Assert.Contains("\"pipelineKey\":\"deploy-staging\"", (string?)bundle["monitors"]![0]!["probesJson"]);

        // Importing with the same project key updates the project in place. The PRODUCTION
        // override matches the production environment and is merged, adding replicas while the
        // existing url stays.
        bundle["environments"]![0]!["settings"]!["url"] = "https://staging-2.example.test";
        await TypeAsync(page, "Bundle JSON", bundle.ToJsonString());
        await TypeAsync(page, "Target settings by environment key (JSON)", """{"PRODUCTION":{"replicas":3}}""");
        await ClickAsync(page, "Import the project bundle");
        await ClickAsync(page, "Confirm importing the bundle");
        Settle(page, () => Assert.Equal("Bundle imported.", page.Find(".dcset-bundle-status").TextContent));
        Assert.Empty(page.FindAll(".dcset-requirements"));
        Assert.Equal(["""{"url":"https://staging-2.example.test"}""", """{"url":"https://shop.example.test","replicas":3}"""],
            State.Environments.Where(e => e.ProjectId == Storefront).Select(e => e.SettingsJson));

        // A new project key makes the import create a copy with two pipelines. The store account
        // is opened to the copy, and the Staging worker probe names the copy's deploy-staging
        // pipeline. The secret whose value was not exported is listed as environment/name.
        bundle["project"]!["key"] = "storefront-eu";
        await TypeAsync(page, "Bundle JSON", bundle.ToJsonString());
        await ClickAsync(page, "Import the project bundle");
        await ClickAsync(page, "Confirm importing the bundle");
        Settle(page, () => Assert.Equal("production/DB_PASSWORD", page.Find(".dcset-requirements li").TextContent));
        Guid copy = State.Projects.Single(p => p.Key == "storefront-eu").Id;
        Assert.Equal(2, State.Pipelines.Count(p => p.ProjectId == copy));
        Assert.Contains(copy, State.StoreAccounts.Single(a => a.Name == "Shop Android").AllowedProjectIds);
        Assert.Contains(State.Pipelines.Single(p => p.ProjectId == copy && p.Key == "deploy-staging").Id.ToString(), State.Monitors.Single(m => m.Name == "Staging worker").ProbesJson);
    }

    [Fact]
    public async Task Override_shapes_a_blank_bundle_and_export_without_a_project_are_refused()
    {
        // An unloaded model refuses export with no project selected and refuses import with no
        // bundle text, putting each reason in BundleStatus.
        var model = ActivatorUtilities.CreateInstance<DeployCenterSettingsPageModel>(Services);
        Assert.False(await model.ExportProjectBundleAsync());
        Assert.Equal("Select a project to export.", model.BundleStatus);
        Assert.False(await model.ImportProjectBundleAsync());
        Assert.Equal("Bundle JSON is required.", model.BundleStatus);

        model = await LoadedModelAsync();
        Assert.True(await model.ExportProjectBundleAsync(Storefront));
        // Each malformed override is refused with its own message in BundleSettingsOverridesError.
        foreach (var (overrides, error) in new[]
        {
            ("[1]", "Target settings must be a JSON object keyed by environment."),
            ("""{"production":1}""", "Each target settings entry must use an environment key and a JSON object value."),
            ("{bad", "Target settings must be valid JSON."),
        })
        {
            model.BundleSettingsOverridesJson = overrides;
            Assert.False(await model.ImportProjectBundleAsync());
            Assert.Equal(error, model.BundleSettingsOverridesError);
        }

        // A well-formed override that names an environment the bundle lacks is refused, with the
        // reason in BundleStatus instead.
        model.BundleSettingsOverridesJson = """{"qa":{"url":"x"}}""";
        Assert.False(await model.ImportProjectBundleAsync());
        Assert.Contains("the environment 'qa', which the bundle does not hold", model.BundleStatus);
    }
}
