/*
 * Exercises the pipeline editor on one seeded pipeline: its basic-info dialog, adding and linking
 * jobs on the graph, step templates, YAML export and import, and the guard against leaving with
 * unsaved changes. The page draws its editor in both a wide and a narrow layout, so the helpers
 * scope selectors to .dcpe-wide to hit a single copy. Graph edits go into an edit buffer first.
 * Saved results are checked by reading the graph or the steps back from the server's API, not from
 * the markup.
 */
using System.Net.Http.Json;
using BrinoRex.DeployCenter.Admin.Pages;
using BrinoRex.DeployCenter.Admin.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.DeployCenter.Admin.Tests;

public sealed class PipelineEditorPageTests : ModuleTestContext
{
    /// <summary>
    /// Id of the pipeline every test opens; its graph holds the jobs build and deploy.
    /// </summary>
    private const string Pipeline = "1c8f3b21-5d66-4a1f-9b32-000000000001";

    private IRenderedComponent<DeployCenterPipelineEditorPage> Open()
    {
        var page = Render<DeployCenterPipelineEditorPage>(p => p.Add(x => x.PipelineId, Guid.Parse(Pipeline)));
        // Waits until the wide layout shows job rows, which means the graph has loaded.
        Settle(page, () => Assert.NotEmpty(page.FindAll(".dcpe-wide .sx-dcp-job-row")));
        return page;
    }

    /// <summary>The wide layout's copy of an element (the narrow one repeats it).</summary>
    private static AngleSharp.Dom.IElement Wide(IRenderedComponent<DeployCenterPipelineEditorPage> page, string selector)
        => page.Find($".dcpe-wide {selector}");

    /// <summary>
    /// Types into the wide copy only; Find throws if the selector matches nothing there.
    /// </summary>
    private static Task TypeWideAsync(IRenderedComponent<DeployCenterPipelineEditorPage> page, string selector, string value)
        => Wide(page, selector).InputAsync(new ChangeEventArgs { Value = value });

    private static string[] JobNames(IRenderedComponent<DeployCenterPipelineEditorPage> page)
        => page.FindAll(".dcpe-wide .sx-dcp-job-name").Select(e => e.TextContent).ToArray();

    /// <summary>
    /// Reads the stored graph back through the API; the null-forgiving operator assumes a body was
    /// returned.
    /// </summary>
    private async Task<DeployCenterPipelineGraph> SavedGraphAsync()
        => (await Server.CreateClient().GetFromJsonAsync<DeployCenterPipelineGraph>($"api/deploycenter/pipelines/{Pipeline}/graph"))!;

    /// <summary>
    /// Adds the job only to the edit buffer; nothing reaches the server until the graph is saved.
    /// </summary>
    private async Task AddJobAsync(IRenderedComponent<DeployCenterPipelineEditorPage> page, string name, string key)
    {
        await ClickAsync(page, "Open the new job dialog");
        await page.Find(".sx-dialog input[aria-label=\"Job name\"]").InputAsync(new ChangeEventArgs { Value = name });
        await page.Find(".sx-dialog input[aria-label=\"Job key\"]").InputAsync(new ChangeEventArgs { Value = key });
        await ClickAsync(page, "Add the job to the graph edit buffer");
    }

    [Fact]
    public async Task Basic_info_is_edited_in_its_dialog()
    {
        var page = Open();

        await ClickAsync(page, "Edit the pipeline's basic info (name, key, target environment, enabled)");
        await page.Find(".sx-dialog input[aria-label=\"Name\"]").InputAsync(new ChangeEventArgs { Value = "Stage it" });
        await ClickAsync(page, "Save the pipeline basic info");

        Settle(page, () => Assert.Equal("Stage it", page.Find("h1").TextContent));
        Assert.Empty(page.FindAll(".sx-dialog"));
    }

    [Fact]
    public async Task Jobs_are_added_linked_and_saved_and_a_cycle_is_refused()
    {
        var page = Open();

        await AddJobAsync(page, "Smoke", "smoke");
        // Ticks the first depends-on box in the wide layout, and the edge check shows that this
        // made smoke depend on build.
        await page.Find(".dcpe-wide .sx-dcp-depends input").ChangeAsync(new ChangeEventArgs { Value = true });
        Assert.Contains(page.FindAll(".dc-jobgraph-edge"), e => e.GetAttribute("data-from") == "build" && e.GetAttribute("data-to") == "smoke");

        // The reverse edge, drawn on the graph: build would depend on smoke.
        await page.Find(".dc-jobgraph-handle[data-key=\"smoke\"]").ClickAsync(new());
        await page.Find(".dc-jobgraph-node[data-key=\"build\"]").ClickAsync(new());
        Assert.Contains("smoke → build", page.Find(".sx-dcp-edge-notice").TextContent);

        // The operator is never chosen yet is saved as equals, and the artifact-input row is left
        // untouched yet is saved as build with pattern *, as the assertions below show.
        await ClickAsync(page, "Add a runner requirement row");
        await TypeWideAsync(page, ".sx-dcp-row-key", "os");
        await TypeWideAsync(page, ".sx-dcp-row-value", "linux");
        await ClickAsync(page, "Add an artifact-input row");
        await ClickAsync(page, "Save the job graph");

        // Once the save finishes, its button is disabled, meaning nothing is left unsaved.
        Settle(page, () => Assert.True(Wide(page, "[data-agent-label=\"Save the job graph\"]").HasAttribute("disabled")));
        var smoke = Assert.Single((await SavedGraphAsync()).Jobs, j => j.Key == "smoke");
        Assert.Equal(["build"], smoke.DependsOn);
        Assert.Equal(new DeployCenterGraphRequirement("os", "equals", "linux"), Assert.Single(smoke.Requirements));
        Assert.Equal(new DeployCenterGraphArtifactInput("build", "*"), Assert.Single(smoke.ArtifactInputs));
    }

    [Fact]
    public async Task A_duplicate_or_malformed_job_key_cannot_be_added()
    {
        var page = Open();

        await ClickAsync(page, "Open the new job dialog");
        await page.Find(".sx-dialog input[aria-label=\"Job name\"]").InputAsync(new ChangeEventArgs { Value = "Again" });
        await page.Find(".sx-dialog input[aria-label=\"Job key\"]").InputAsync(new ChangeEventArgs { Value = "deploy" });
        // The key deploy is already used, so the error shows while typing and the add button is
        // disabled; the next key breaks the format rule instead.
        Assert.Equal("Another job already has this key.", page.Find(".sx-dialog .sx-dcp-field-error").TextContent);
        Assert.True(page.Find("[data-agent-label=\"Add the job to the graph edit buffer\"]").HasAttribute("disabled"));

        await page.Find(".sx-dialog input[aria-label=\"Job key\"]").InputAsync(new ChangeEventArgs { Value = "Deploy Two" });
        Assert.StartsWith("Use lower-case letters", page.Find(".sx-dialog .sx-dcp-field-error").TextContent);
    }

    [Fact]
    public async Task Steps_take_a_template_are_saved_and_deleted_and_invalid_json_blocks_saving()
    {
        var page = Open();
        await ClickAsync(page, "Select job build");
        await ClickAsync(page, "Select step Compile");

        // Selects template 2; applying it fills the step from the template's latest version,
        // confirmed by the badge.
        await page.Find(".dcpe-wide .sx-dcp-template-select").ChangeAsync(new ChangeEventArgs { Value = "2" });
        await ClickAsync(page, "Apply the latest version of the selected step template into the edit buffer");
        Settle(page, () => Assert.Contains(page.FindAll(".dcpe-wide .sx-badge"), b => b.TextContent == "Template version 2 applied"));
        await TypeWideAsync(page, "textarea[aria-label=\"Assertions (JSON)\"]", "{broken");
        // Assertions JSON that does not parse disables saving the step, and typing valid []
        // enables it again.
        Assert.True(Wide(page, "[data-agent-label=\"Save the selected pipeline step\"]").HasAttribute("disabled"));
        await TypeWideAsync(page, "textarea[aria-label=\"Assertions (JSON)\"]", "[]");
        await ClickAsync(page, "Save the selected pipeline step");

        var steps = await Server.CreateClient().GetFromJsonAsync<List<DeployCenterPipelineStep>>($"api/deploycenter/pipelines/{Pipeline}/steps");
        var saved = Assert.Single(steps!, s => s.Name == "Run script");
        // The applied template renamed the step Run script and set the shell handler, its script
        // config and a 20-minute timeout, and the step stays in job build.
        Assert.Equal(("shell", "{\"script\":\"./build.sh --release\"}", 20, "build"), (saved.HandlerType, saved.HandlerConfigJson, saved.TimeoutMinutes!.Value, saved.JobKey!));

        await ClickAsync(page, "Delete step Restore");
        await ClickAsync(page, "Confirm deleting the pipeline step");
        // Deleting Restore leaves a single step row in the wide layout.
        Settle(page, () => Assert.Equal(1, page.FindAll(".dcpe-wide .dcpe-step-row").Count));
    }

    [Fact]
    public async Task Yaml_round_trips_and_an_invalid_import_lists_its_errors_by_key()
    {
        var page = Open();
        await ClickAsync(page, "Open the pipeline YAML export panel");
        // The export is checked for the deploy job's key, and the same text is then reused as the
        // import source.
        Settle(page, () => Assert.Contains("key: deploy", page.Find("textarea[aria-label=\"Exported pipeline YAML\"]").GetAttribute("value")));
        string yaml = page.Find("textarea[aria-label=\"Exported pipeline YAML\"]").GetAttribute("value")!;

        await page.Find(".sx-dialog .sx-dialog-close").ClickAsync(new());
        await ClickAsync(page, "Open the pipeline YAML import panel");
        // Pointing deploy's dependency at an unknown job makes the import fail, with the error
        // listed under the job key, and the dialog stays open for another paste.
        await page.Find("textarea[aria-label=\"Pipeline YAML to import\"]").InputAsync(new ChangeEventArgs { Value = yaml.Replace("- build", "- nowhere") });
        await ClickAsync(page, "Replace the whole pipeline definition from the pasted YAML");
        Settle(page, () => Assert.Contains("deploy: Depends on the unknown job 'nowhere'.", page.Find(".sx-dcp-yaml-errors").TextContent));

        // Renaming the deploy job in the untouched export imports cleanly, replaces the definition
        // and closes the dialog.
        await page.Find("textarea[aria-label=\"Pipeline YAML to import\"]").InputAsync(new ChangeEventArgs { Value = yaml.Replace("name: Deploy", "name: Ship") });
        await ClickAsync(page, "Replace the whole pipeline definition from the pasted YAML");
        Settle(page, () => Assert.Equal(["Build", "Ship"], JobNames(page)));
        Assert.Empty(page.FindAll(".sx-dialog"));
    }

    [Fact]
    public async Task Leaving_with_unsaved_changes_asks_first()
    {
        var page = Open();
        var navigation = Services.GetRequiredService<NavigationManager>();
        await ClickAsync(page, "Select job deploy");
        // Renaming deploy in the edit buffer leaves graph changes that are not saved.
        await TypeWideAsync(page, "input[aria-label=\"Job name\"]", "Ship");

        // The navigation runs on the renderer's dispatcher; the editor holds it back and asks
        // first, so the URI does not change.
        await page.InvokeAsync(() => navigation.NavigateTo("/admin/deploycenter/projects"));
        Assert.DoesNotContain("/admin/deploycenter/projects", navigation.Uri);
        Assert.Contains("The job graph has changes that are not saved.", page.Find(".sx-dialog").TextContent);

        // Keep editing stays on the page with the edit intact; the second attempt is confirmed
        // with discard and completes.
        await ClickAsync(page, "Keep editing");
        Assert.Equal(["Build", "Ship"], JobNames(page));

        await page.InvokeAsync(() => navigation.NavigateTo("/admin/deploycenter/projects"));
        await ClickAsync(page, "Discard the unsaved changes and continue");
        Assert.EndsWith("/admin/deploycenter/projects", navigation.Uri);
    }
}
