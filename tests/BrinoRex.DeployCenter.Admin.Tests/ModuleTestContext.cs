using BrinoRex.Admin.Services;
using BrinoRex.Core.Identity;
using BrinoRex.DeployCenter.Admin;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.DeployCenter.Admin.Tests;

/// <summary>
/// A bUnit context that registers the module as the shell does, signed in as an admin, with its
/// API client pointed at the stand-in Deploy Center server hosted in memory (fresh seed state per test).
/// </summary>
public abstract class ModuleTestContext : BunitContext
{
    protected ModuleTestContext()
    {
        // The in-memory server starts on the first request, which can take seconds on a cold run.
        DefaultWaitTimeout = TimeSpan.FromSeconds(15);
        Server = new WebApplicationFactory<Program>();
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddBrinoRexDeployCenterAdmin();
        Services.AddSingleton<ICurrentUser>(new StandInCurrentUser("admin", "Admin", ["admin"]));
        Services.AddScoped(_ => new AdminAuthorizedHttpClient(Server.Server.CreateHandler(), Server.Server.BaseAddress));
    }

    /// <summary>The stand-in server.</summary>
    protected WebApplicationFactory<Program> Server { get; }

    /// <summary>Clicks the button an agent would know by its label, once it is shown, and waits for its handler.</summary>
    protected static Task ClickAsync<T>(IRenderedComponent<T> page, string agentLabel)
        where T : IComponent
        => page.WaitForElement($"button[data-agent-label=\"{agentLabel}\"]").ClickAsync(new());

    /// <summary>Waits until no request is in flight and the assertion holds.</summary>
    protected static void Settle<T>(IRenderedComponent<T> page, Action assertion)
        where T : IComponent
        => page.WaitForAssertion(() =>
        {
            Assert.Empty(page.FindAll(".sx-progress-ring"));
            assertion();
        });

    /// <summary>Types into the input with the given accessible name.</summary>
    protected static Task TypeAsync<T>(IRenderedComponent<T> page, string ariaLabel, string value)
        where T : IComponent
        => page.Find($"[aria-label=\"{ariaLabel}\"]").InputAsync(new ChangeEventArgs { Value = value });

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Server.Dispose();
    }
}
