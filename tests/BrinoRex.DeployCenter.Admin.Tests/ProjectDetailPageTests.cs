/*
 * Covers the project detail page of the seeded Storefront project: its environments, their secrets
 * and its pipelines tab, plus inline field errors and the not-found state. Actions run through
 * labelled buttons and named inputs. Settle waits out in-flight requests before each check, and
 * rows are compared as text.
 */
using BrinoRex.DeployCenter.Admin.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.DeployCenter.Admin.Tests;

public sealed class ProjectDetailPageTests : ModuleTestContext
{
    /// <summary>
    /// Seeded project with the environments staging and production and the pipeline deploy-staging.
    /// </summary>
    private static readonly Guid Storefront = Guid.Parse("6f1d3c52-8a9e-4c1b-9d3e-1a2b3c4d5e01");

    private IRenderedComponent<DeployCenterProjectDetailPage> Open(Guid projectId)
    {
        // Settles on any h1, which the page shows for a found project and for the not-found state
        // alike, so the unknown-project test can use this too.
        var page = Render<DeployCenterProjectDetailPage>(p => p.Add(x => x.ProjectId, projectId));
        Settle(page, () => Assert.NotEmpty(page.FindAll("h1")));
        return page;
    }

    private static string[] Rows(IRenderedComponent<DeployCenterProjectDetailPage> page, string selector = ".dcp-row")
        => page.FindAll(selector).Select(r => r.TextContent).ToArray();

    /// <summary>
    /// The same dialog serves add and edit, so the key is typed in both cases.
    /// </summary>
    private static async Task SaveEnvironmentAsync(IRenderedComponent<DeployCenterProjectDetailPage> page, string name, string key)
    {
        await TypeAsync(page, "Environment name", name);
        await TypeAsync(page, "Environment key", key);
        await ClickAsync(page, "Save the environment");
    }

    [Fact]
    public async Task Environments_are_added_edited_and_deleted_and_a_targeted_one_is_kept()
    {
        var page = Open(Storefront);

        await ClickAsync(page, "Open the add environment dialog");
        await SaveEnvironmentAsync(page, "QA", "qa");
        // The two seeded environments plus QA make three rows.
        Settle(page, () => Assert.Equal(3, Rows(page).Length));

        await ClickAsync(page, "Edit environment qa");
        await SaveEnvironmentAsync(page, "Quality", "qa");
        Settle(page, () => Assert.Contains(Rows(page), r => r.Contains("Quality")));

        await ClickAsync(page, "Delete environment qa");
        await ClickAsync(page, "Confirm deleting the environment");
        Settle(page, () => Assert.Equal(2, Rows(page).Length));

        // Staging cannot go while a pipeline still targets it; the server's refusal shows in the
        // error bar and two rows remain.
        await ClickAsync(page, "Delete environment staging");
        await ClickAsync(page, "Confirm deleting the environment");
        Settle(page, () => Assert.Contains("still targets this environment", page.Find(".sx-message-bar").TextContent));
        Assert.Equal(2, Rows(page).Length);
    }

    [Fact]
    public async Task Secrets_are_listed_by_name_set_and_deleted_without_their_values()
    {
        var page = Open(Storefront);

        await ClickAsync(page, "Open secrets of environment production");
        Settle(page, () => Assert.Contains("DB_PASSWORD", page.Find(".sx-dialog").TextContent));
        await TypeAsync(page, "Secret name", "API_TOKEN");
        await TypeAsync(page, "Secret value", "s3cr3t-value");
        await ClickAsync(page, "Save the environment secret");
        Settle(page, () => Assert.Contains("API_TOKEN", page.Find(".sx-dialog").TextContent));
        // The value input is a password field, and the markup holds neither the value just typed
        // nor the seeded one: only names are listed.
        Assert.Equal("password", page.Find("input[aria-label=\"Secret value\"]").GetAttribute("type"));
        Assert.DoesNotContain("s3cr3t-value", page.Markup);
        Assert.DoesNotContain("seeded-secret-value", page.Markup);

        await ClickAsync(page, "Delete secret DB_PASSWORD");
        await ClickAsync(page, "Confirm deleting the secret");
        Settle(page, () => Assert.DoesNotContain("DB_PASSWORD", page.Find(".sx-dialog").TextContent));
    }

    [Fact]
    public async Task Pipelines_are_created_and_deleted_unless_they_ran_and_link_to_the_editor_and_deployments()
    {
        var page = Open(Storefront);
        // The last tab holds the pipelines.
        await page.Find("button[role=tab]:last-child").ClickAsync(new());

        await ClickAsync(page, "Open the new pipeline dialog");
        await TypeAsync(page, "Pipeline name", "Smoke test");
        await TypeAsync(page, "Pipeline key", "smoke");
        await ClickAsync(page, "Create the pipeline");
        Settle(page, () => Assert.Contains("smoke", page.Find(".sx-tabpanel").TextContent));

        var navigation = Services.GetRequiredService<NavigationManager>();
        await ClickAsync(page, "Open the editor of pipeline deploy-staging");
        // The editor link carries the project id in its query; the trigger link passes the
        // pipeline id to the deployments page.
        Assert.EndsWith($"/admin/deploycenter/pipelines/1c8f3b21-5d66-4a1f-9b32-000000000001?projectId={Storefront}", navigation.Uri);
        await ClickAsync(page, "Trigger a deployment of pipeline deploy-staging");
        Assert.EndsWith("/admin/deploycenter/deployments?triggerPipelineId=1c8f3b21-5d66-4a1f-9b32-000000000001", navigation.Uri);

        await ClickAsync(page, "Delete pipeline smoke");
        await ClickAsync(page, "Confirm deleting the pipeline");
        Settle(page, () => Assert.DoesNotContain("smoke", page.Find(".sx-tabpanel").TextContent));

        // A pipeline that has run stays.
        await ClickAsync(page, "Delete pipeline deploy-staging");
        await ClickAsync(page, "Confirm deleting the pipeline");
        Settle(page, () => Assert.Contains("has executions", page.Find(".sx-message-bar").TextContent));
        Assert.Contains("deploy-staging", page.Find(".sx-tabpanel").TextContent);
    }

    [Fact]
    public async Task Field_errors_show_inline_from_the_model_and_from_the_server()
    {
        var page = Open(Storefront);

        await ClickAsync(page, "Open the add environment dialog");
        await ClickAsync(page, "Save the environment");
        // An empty form shows both required errors locally, before any request.
        Assert.Equal(["Environment name is required.", "Environment key is required."], page.FindAll("[role=alert]").Select(e => e.TextContent.Trim()));

        // STAGING is refused as a duplicate of the seeded key staging, so the server's key check
        // ignores case; its message shows inline as a field alert.
        await SaveEnvironmentAsync(page, "Stage two", "STAGING");
        Settle(page, () => Assert.Equal("An environment with the key 'STAGING' already exists in this project.", page.Find("[role=alert]").TextContent.Trim()));
        await ClickAsync(page, "Cancel the environment dialog");

        await page.Find("button[role=tab]:last-child").ClickAsync(new());
        await ClickAsync(page, "Open the new pipeline dialog");
        await TypeAsync(page, "Pipeline name", "Again");
        await TypeAsync(page, "Pipeline key", "deploy-staging");
        await ClickAsync(page, "Create the pipeline");
        // The server's duplicate-key refusal for a pipeline also lands inline on the form, not in
        // the error bar.
        Settle(page, () => Assert.Equal("A pipeline with the key 'deploy-staging' already exists in this project.", page.Find("[role=alert]").TextContent.Trim()));
    }

    [Fact]
    public void An_unknown_project_shows_the_not_found_state()
    {
        // A fresh random id matches no project; the not-found state is shown as page content, not
        // as an error bar.
        var page = Open(Guid.NewGuid());

        Assert.Contains("This project does not exist.", page.Markup);
        Assert.Empty(page.FindAll(".sx-message-bar"));
    }
}
