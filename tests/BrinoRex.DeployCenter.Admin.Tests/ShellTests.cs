/*
 * Renders the admin shell over the whole app through an in-process test server and reads the
 * shell's navigation links from the raw HTML. It checks the exact order, routes and English labels
 * of the eight module links and the group heading. It then follows some of those routes to see
 * that each resolves to a page.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;

namespace BrinoRex.DeployCenter.Admin.Tests;

public sealed class ShellTests
{
    [Fact]
    public async Task The_shell_shows_the_modules_nav_group_with_english_labels_and_routes_its_pages()
    {
        using var host = new WebApplicationFactory<Program>();
        var client = host.CreateClient();

        string html = await client.GetStringAsync("/admin/deploycenter/projects");
        // Captures each anchor whose class begins with shell-link as an (href, label) pair, in
        // document order.
        var links = Regex.Matches(html, "<a href=\"([^\"]+)\"[^>]*class=\"shell-link[^>]*>([^<]+)<").Select(m => (m.Groups[1].Value, m.Groups[2].Value)).ToList();

        Assert.Equal(
            [("admin/deploycenter/projects", "Projects"), ("admin/deploycenter/deployments", "Deployments"), ("admin/deploycenter/runners", "Runners"),
             ("admin/deploycenter/triggers", "Triggers"), ("admin/deploycenter/templates", "Templates"), ("admin/deploycenter/monitors", "Monitors"),
             ("admin/deploycenter/stores", "Stores"), ("admin/deploycenter/settings", "Settings")],
            links);
        Assert.Contains(">Deploy Center</a>", html);
        // Visits the first link (Projects) and the fourth to sixth (Triggers, Templates,
        // Monitors). The other links are not visited here.
        foreach (var (href, _) in links.Take(1).Concat(links.Skip(3).Take(3)))
        {
            Assert.DoesNotContain("Nothing is at this address.", await client.GetStringAsync("/" + href));
        }
    }
}
