/*
 * Checks the projects list page: listing, creating, editing and archiving projects, local and
 * server-side form errors, and a server that cannot be reached. Names asserts that no progress
 * ring is shown. Inside WaitForAssertion this makes it retry until loading ends, then it returns
 * the project names in list order.
 */
using BrinoRex.Admin.Services;
using BrinoRex.DeployCenter.Admin.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.DeployCenter.Admin.Tests;

public sealed class ProjectsPageTests : ModuleTestContext
{
    /// <summary>The listed project names, once no request is in flight.</summary>
    private static string[] Names(IRenderedComponent<DeployCenterProjectsPage> page)
    {
        // Throws while loading, so a waiting assertion retries instead of reading a partial list.
        Assert.Empty(page.FindAll(".sx-progress-ring"));
        return page.FindAll(".dcp-name-link").Select(b => b.TextContent.Trim()).ToArray();
    }

    private static async Task FillAsync(IRenderedComponent<DeployCenterProjectsPage> page, string name, string key)
    {
        await TypeAsync(page, "Name", name);
        await TypeAsync(page, "Key", key);
    }

    [Fact]
    public async Task Lists_creates_edits_and_archives_projects()
    {
        var page = Render<DeployCenterProjectsPage>();
        // The three seeded active projects, in display order.
        page.WaitForAssertion(() => Assert.Equal(["Storefront", "Field App", "Billing Worker"], Names(page)));

        await ClickAsync(page, "Open the create project dialog");
        await FillAsync(page, "Docs Site", "docs");
        await ClickAsync(page, "Save the project");
        page.WaitForAssertion(() => Assert.Contains("Docs Site", Names(page)));

        await ClickAsync(page, "Edit project docs");
        Assert.Equal("Docs Site", page.Find("input[aria-label=\"Name\"]").GetAttribute("value"));
        await TypeAsync(page, "Name", "Docs Portal");
        await ClickAsync(page, "Save the project");
        page.WaitForAssertion(() => Assert.Contains("Docs Portal", Names(page)));
        Assert.DoesNotContain("Docs Site", Names(page));

        await ClickAsync(page, "Archive project docs");
        // Once archived, the project leaves the default list.
        await ClickAsync(page, "Confirm archiving the project");
        page.WaitForAssertion(() => Assert.DoesNotContain("Docs Portal", Names(page)));

        // The switch adds archived projects: the seeded Legacy Portal and then the one just
        // archived.
        await page.Find("input[role=switch]").ChangeAsync(new ChangeEventArgs { Value = true });
        page.WaitForAssertion(() => Assert.Equal(["Storefront", "Field App", "Billing Worker", "Legacy Portal", "Docs Portal"], Names(page)));
    }

    [Fact]
    public async Task Empty_form_is_refused_locally_and_a_duplicate_key_lands_on_the_key_field()
    {
        var page = Render<DeployCenterProjectsPage>();
        page.WaitForAssertion(() => Assert.NotEmpty(Names(page)));

        await ClickAsync(page, "Open the create project dialog");
        await ClickAsync(page, "Save the project");
        page.WaitForAssertion(() => Assert.Equal(["Name is required.", "Key is required."], page.FindAll("[role=alert]").Select(e => e.TextContent)));

        // STOREFRONT is refused as the seeded key, even though the case differs; the error lands
        // on the key field, the typed value is kept and no error bar appears.
        await FillAsync(page, "Shop Two", "STOREFRONT");
        await ClickAsync(page, "Save the project");
        page.WaitForAssertion(() => Assert.Equal("A project with the key 'STOREFRONT' already exists.", page.Find("[role=alert]").TextContent));
        Assert.Equal("STOREFRONT", page.Find("input[aria-label=\"Key\"]").GetAttribute("value"));
        Assert.Empty(page.FindAll(".sx-message-bar"));
    }

    [Fact]
    public void An_unreachable_server_shows_the_error_bar_instead_of_throwing()
    {
        // Replaces the in-memory client with one whose requests fail; the page catches the
        // failure, lists nothing and shows the error bar.
        Services.AddScoped(_ => new AdminAuthorizedHttpClient(new SocketsHttpHandler(), new Uri("http://127.0.0.1:9/")));
        var page = Render<DeployCenterProjectsPage>();

        page.WaitForAssertion(() => Assert.Empty(Names(page)));
        Assert.NotEmpty(page.Find(".sx-message-bar").TextContent);
    }
}
