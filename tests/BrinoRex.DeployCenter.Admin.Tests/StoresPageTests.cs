/*
 * Drives the store account list and detail pages with rendered components, with page models built
 * straight from the test services, and with raw HTTP calls to the in-process server. Accounts made
 * through the API helper are then opened in the detail page or loaded into a detail model. The
 * tests cover create, edit and delete. They check local and server validation, write-only
 * credentials and queued jobs with their status chips. They also check app and release sync, the
 * relative sync-time labels and the not-found state.
 */
using System.Net.Http.Json;
using BrinoRex.DeployCenter.Admin.Pages;
using BrinoRex.DeployCenter.Admin.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.DeployCenter.Admin.Tests;

public sealed class StoresPageTests : ModuleTestContext
{
    /// <summary>
    /// Passed as an allowed project id when an account is created, then compared with the ProjectId
    /// of the app registered under it.
    /// </summary>
    private static readonly Guid FieldApp = Guid.Parse("6f1d3c52-8a9e-4c1b-9d3e-1a2b3c4d5e02");
    /// <summary>
    /// Loaded directly as an existing account. The job-rules test relies on it already having at
    /// least one app.
    /// </summary>
    private static readonly Guid WindowsAccount = Guid.Parse("7e3a9c14-2b5d-4f60-9a71-000000000001");

    /// <summary>
    /// Drops the first matched grid row, collapses whitespace in each wide column and joins the
    /// columns with "|". A blank last column leaves a trailing bar, as in "App Store|All|Never
    /// synced|".
    /// </summary>
    private static string[] Rows(IRenderedComponent<DeployCenterStoresPage> page)
        => page.FindAll(".sx-datagrid-row").Skip(1)
            .Select(r => string.Join("|", r.QuerySelectorAll(".dcs-col-wide").Select(c => System.Text.RegularExpressions.Regex.Replace(c.TextContent, @"\s+", " ").Trim())))
            .ToArray();

    /// <summary>
    /// Formats each job badge as "text [title]", so the status and the failure message in the title
    /// can be asserted together.
    /// </summary>
    private static string[] Chips(IRenderedComponent<DeployCenterStoreDetailPage> page)
        => page.FindAll(".dcsd-jobs-chips .sx-badge").Select(b => $"{b.TextContent.Trim()} [{b.GetAttribute("title")}]").ToArray();

    private async Task<Guid> CreateAccountAsync(string platform, string name, params Guid[] projects)
    {
        var response = await Server.CreateClient().PostAsJsonAsync("api/deploycenter/stores/accounts", new { platform, name, allowedProjectIds = projects });
        // The server's JSON is read with web defaults, which match camelCase names
        // case-insensitively. The result is assumed non-null.
        return (await response.Content.ReadFromJsonAsync<DeployCenterStoreAccount>(DeployCenterServerJson))!.Id;
    }

    /// <summary>
    /// Being static, this is set before any test method runs, even though it is declared after its
    /// first use.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions DeployCenterServerJson = new(System.Text.Json.JsonSerializerDefaults.Web);

    private IRenderedComponent<DeployCenterStoreDetailPage> OpenDetail(Guid accountId)
    {
        var page = Render<DeployCenterStoreDetailPage>(p => p.Add(x => x.AccountId, accountId));
        // Tabs render only after the account has loaded, so waiting for them keeps later clicks
        // from racing the load.
        Settle(page, () => Assert.NotEmpty(page.FindAll("[role=tab]")));
        return page;
    }

    private async Task<DeployCenterStoreDetailPageModel> LoadedDetailModelAsync(Guid accountId)
    {
        // Resolves the model's constructor dependencies from the test's service collection,
        // without rendering any page.
        var model = ActivatorUtilities.CreateInstance<DeployCenterStoreDetailPageModel>(Services);
        model.AccountId = accountId;
        await model.LoadAsync();
        return model;
    }

    [Fact]
    public async Task Accounts_are_created_limited_to_a_project_edited_and_deleted()
    {
        var page = Render<DeployCenterStoresPage>();
        // One account already exists before anything is created, so later row indexes start at 1.
        Settle(page, () => Assert.Single(Rows(page)));

        await ClickAsync(page, "Open the create store account dialog");
        // The select values are option indexes: "0" gives App Store and "1" gives Google Play, as
        // the row texts below show.
        await page.Find("select[aria-label=\"Platform\"]").ChangeAsync(new ChangeEventArgs { Value = "0" });
        await TypeAsync(page, "Display name", "Field App iOS");
        await ClickAsync(page, "Save the store account");
        await ClickAsync(page, "Open the create store account dialog");
        await page.Find("select[aria-label=\"Platform\"]").ChangeAsync(new ChangeEventArgs { Value = "1" });
        await TypeAsync(page, "Display name", "Field App Android");
        await page.Find("select[aria-label=\"Allowed projects\"]").ChangeAsync(new ChangeEventArgs { Value = new[] { "1" } });
        await ClickAsync(page, "Save the store account");
        Settle(page, () => Assert.Equal(3, Rows(page).Length));
        // An account with no allowed projects shows "All". The Android one, limited to one
        // project, shows "1".
        Assert.Equal("App Store|All|Never synced|", Rows(page)[1]);
        Assert.Equal("Google Play|1|Never synced|", Rows(page)[2]);

        await ClickAsync(page, "Edit store account Field App iOS");
        await TypeAsync(page, "Display name", "Field App iPhone");
        await ClickAsync(page, "Save the store account");
        // Index 1 skips the link of the account that already existed.
        Settle(page, () => Assert.Contains("Field App iPhone", page.FindAll(".dcs-name-link")[1].TextContent));

        await ClickAsync(page, "Delete store account Field App iPhone");
        await ClickAsync(page, "Confirm deleting the store account");
        Settle(page, () => Assert.Equal(2, Rows(page).Length));
        Assert.DoesNotContain("iPhone", page.Find(".sx-datagrid").TextContent);
    }

    [Fact]
    public async Task Form_rules_name_and_platform_locally_canonical_platform_and_other_server_errors_in_the_bar()
    {
        var page = Render<DeployCenterStoresPage>();
        Settle(page, () => Assert.Single(Rows(page)));
        await ClickAsync(page, "Open the create store account dialog");
        await ClickAsync(page, "Save the store account");
        // Saving an empty form reports both field errors locally, and the platform message lists
        // the canonical names.
        Assert.Equal(["Platform must be one of: AppleAppStore, GooglePlay, MicrosoftStore.", "Display name is required."],
            page.FindAll("[role=alert]").Select(e => e.TextContent.Trim()));

        var model = ActivatorUtilities.CreateInstance<DeployCenterStoresPageModel>(Services);
        // An unknown platform name is refused and the error is put on the platform field.
        Assert.False(await model.CreateStoreAccountAsync("Nokia Store", "X"));
        Assert.NotNull(model.FormPlatformError);
        // A lower-case platform is accepted and stored under its canonical name, and the display
        // name is trimmed.
        Assert.True(await model.CreateStoreAccountAsync("googleplay", "  Lower case  "));
        Assert.Contains(model.Accounts, a => a.Platform == "GooglePlay" && a.Name == "Lower case");

        model.BeginCreate();
        // A server-side rule (an unknown project id) goes to the message bar through Error, while
        // the form stays open and no field error is set.
        Assert.False(await model.CreateStoreAccountAsync("MicrosoftStore", "Stray", [Guid.NewGuid()]));
        Assert.True(model.FormOpen);
        Assert.Null(model.FormNameError);
        Assert.Contains("does not exist", model.Error);
    }

    [Fact]
    public async Task Credentials_are_write_only_and_a_connection_test_names_what_is_missing()
    {
        var page = OpenDetail(await CreateAccountAsync("GooglePlay", "Android"));

        await ClickAsync(page, "Queue a connection test job for this store account");
        // Without credentials the test job fails, and its chip title names the exact missing
        // field.
        Settle(page, () => Assert.Equal(["Test connection · Failed · Just now [Missing GooglePlay credentials: service account JSON.]"], Chips(page)));
        Assert.Contains("Not configured", page.Find(".dcsd-cred-form").TextContent);

        await TypeAsync(page, "Service account JSON", """{"private_key":"TOP-SECRET"}""");
        await ClickAsync(page, "Save the store account credentials");
        // Removing "Not configured" first makes the check see a standalone "Configured".
        Settle(page, () => Assert.Contains("Configured", page.Find(".dcsd-cred-form").TextContent.Replace("Not configured", "")));
        // The saved secret is never echoed back into the page.
        Assert.DoesNotContain("TOP-SECRET", page.Markup);

        await ClickAsync(page, "Queue a connection test job for this store account");
        Settle(page, () => Assert.StartsWith("Test connection · Succeeded", Chips(page)[0]));
    }

    [Fact]
    public async Task Credentials_go_only_for_the_accounts_platform_and_a_blank_field_keeps_its_value()
    {
        var model = await LoadedDetailModelAsync(await CreateAccountAsync("AppleAppStore", "iOS"));

        // Apple, Google and Microsoft values are all sent, but the status shows only the three
        // Apple flags as set, because the account is an App Store one.
        Assert.True(await model.SaveCredentialsAsync("issuer", "key", "pem", googleServiceAccountJson: "{}", microsoftClientSecret: "s"));
        Assert.Equal(new DeployCenterStoreCredentialsStatus(true, true, true, false, false, false, false), model.CredentialsStatus);
        // The private key field is cleared after saving, so the secret does not linger in the
        // model.
        Assert.Equal("", model.ApplePrivateKeyPem);

        // A whitespace-only issuer counts as blank and keeps its stored value, and the key id is
        // replaced. The status is unchanged, since all three Apple fields were already set.
        Assert.True(await model.SaveCredentialsAsync(appleIssuerId: "   ", appleKeyId: "key2"));
        Assert.Equal(new DeployCenterStoreCredentialsStatus(true, true, true, false, false, false, false), model.CredentialsStatus);
        // The job type is matched regardless of case and recorded under its canonical name.
        Assert.True(await model.EnqueueJobAsync("testconnection"));
        Assert.Equal(("TestConnection", "Succeeded"), (model.SessionJobs[0].Type, model.SessionJobs[0].Status));
    }

    [Fact]
    public async Task Apps_are_registered_and_a_release_sync_fills_the_opened_apps_releases()
    {
        Guid accountId = await CreateAccountAsync("GooglePlay", "Android", FieldApp);
        // Credentials are stored directly through the API so the later sync job can succeed.
        await Server.CreateClient().PutAsJsonAsync($"api/deploycenter/stores/accounts/{accountId}/credentials", new { googleServiceAccountJson = "{}" });
        var page = OpenDetail(accountId);
        // The last tab holds the app list and its registration form.
        await page.Find("button[role=tab]:last-child").ClickAsync(new());

        await page.Find("input[aria-label=\"Package name\"]").ChangeAsync(new ChangeEventArgs { Value = "com.example.fieldapp" });
        await page.Find("input[aria-label=\"Display name\"]").ChangeAsync(new ChangeEventArgs { Value = "Field App" });
        await ClickAsync(page, "Register a Google Play package for release monitoring");
        Settle(page, () => Assert.Single(page.FindAll(".dcsd-app-row")));

        await ClickAsync(page, "Open store app Field App");
        Settle(page, () => Assert.Contains("No releases known", page.Find(".dcsd-releases-pane").TextContent));
        await ClickAsync(page, "Queue a release status sync job for store app Field App");
        Settle(page, () => Assert.StartsWith("Sync release status · Succeeded", Chips(page)[0]));
        // The app is reopened so its releases are fetched again after the sync.
        await ClickAsync(page, "Open store app Field App");
        Settle(page, () => Assert.Equal(3, page.FindAll(".dcsd-release-row").Count));
        Assert.Contains("Rolling out", page.FindAll(".dcsd-release-row")[0].TextContent);

        var apps = await Server.CreateClient().GetFromJsonAsync<List<DeployCenterStoreApp>>($"api/deploycenter/stores/accounts/{accountId}/apps", DeployCenterServerJson);
        Assert.Equal(FieldApp, Assert.Single(apps!).ProjectId);
    }

    [Fact]
    public async Task Job_rules_refuse_unknown_types_app_sync_on_google_play_and_a_release_sync_without_app()
    {
        var model = ActivatorUtilities.CreateInstance<DeployCenterStoreDetailPageModel>(Services);
        // A model with no loaded account refuses every job before it checks the type.
        Assert.False(await model.EnqueueJobAsync("TestConnection"));
        Assert.Equal("No store account is loaded.", model.Error);

        model = await LoadedDetailModelAsync(WindowsAccount);
        Assert.False(await model.EnqueueJobAsync("Publish"));
        Assert.Equal("Type must be one of: TestConnection, SyncApps, SyncReleaseStatus.", model.Error);
        // A release sync needs a store app id.
        Assert.False(await model.EnqueueJobAsync("SyncReleaseStatus"));
        Assert.Equal("storeAppId is required for SyncReleaseStatus jobs.", model.Error);
        Assert.True(await model.EnqueueJobAsync("SyncReleaseStatus", model.Apps[0].Id));
        Assert.Equal(2, model.SessionJobs.Count);

        model = await LoadedDetailModelAsync(await CreateAccountAsync("GooglePlay", "Android"));
        // App sync is refused for a Google Play account, and a refused job is not added to the
        // session list.
        Assert.False(await model.EnqueueJobAsync("SyncApps"));
        Assert.Empty(model.SessionJobs);
    }

    [Fact]
    public void Relative_sync_time_truncates_into_minutes_hours_and_days()
    {
        var now = DateTimeOffset.Parse("2026-12-10T12:00:00Z");
        // Strips the first 25 characters of the resource key and appends the amount, giving a
        // label such as "Sync.HoursAgo 1".
        string Label(DateTimeOffset? at) => DeployCenterStoresPageModel.RelativeSyncTime(at, now) is var r ? $"{r.Key[25..]} {r.Amount}" : "";

        Assert.Equal("Sync.Never 0", Label(null));
        // A time in the future counts as just now, with amount 0.
        Assert.Equal("Sync.JustNow 0", Label(now.AddMinutes(5)));
        // 3590 seconds is 59.8 minutes and truncates to 59, not 60 or one hour.
        Assert.Equal("Sync.MinutesAgo 59", Label(now.AddSeconds(-3590)));
        // 90 minutes truncates to 1 hour, and 47 hours truncates to 1 day.
        Assert.Equal("Sync.HoursAgo 1", Label(now.AddMinutes(-90)));
        Assert.Equal("Sync.DaysAgo 1", Label(now.AddHours(-47)));
    }

    [Fact]
    public void An_unknown_account_shows_the_not_found_state()
    {
        var page = Render<DeployCenterStoreDetailPage>(p => p.Add(x => x.AccountId, Guid.NewGuid()));

        // A missing account shows a not-found message instead of an error in the message bar.
        Settle(page, () => Assert.Contains("This store account does not exist.", page.Markup));
        Assert.Empty(page.FindAll(".sx-message-bar"));
    }
}
