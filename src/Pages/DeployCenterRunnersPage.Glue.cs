using System.Text.RegularExpressions;
using BrinoRex.Blazor.CoreUI.Navigation.Menus;
using BrinoRex.DeployCenter.Admin.Services;
using Microsoft.AspNetCore.Components.Rendering;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// Joins the older render code of the runners page to the live page: the few members it calls
/// that stood nowhere.
/// </summary>
public partial class DeployCenterRunnersPage
{
    private static readonly Regex RunnerProvisioningNameRegex = new("^[A-Za-z0-9][A-Za-z0-9._-]{0,62}$");

    /// <summary>The shell's notification area; the stand-in shell has none.</summary>
    private Notifications? UI => null;

    /// <summary>The toolbar is busy while its own flag or the model says so.</summary>
    private bool IsToolbarBusy => m_IsToolbarBusy || (m_Model?.Busy ?? false);

    private string TokensAddTokenLabel => L["DeployCenterAdmin.Runners.Tokens.Create"];

    private IReadOnlyList<DeployCenterProvisioningRoleOption> TokenRoleOptions =>
        [new(TokenRoleLabel("execution"), "execution"), new(TokenRoleLabel("provisioner"), "provisioner")];

    private IReadOnlyList<DeployCenterRunnerTokenExpiryOption> TokenExpiryOptions =>
    [
        new(L["DeployCenterAdmin.Runners.Tokens.Expiry.Never"], DeployCenterRunnerTokenExpiryOption.Never),
        new(L["DeployCenterAdmin.Runners.Tokens.Expiry.ExpiresAt"], DeployCenterRunnerTokenExpiryOption.ExpiresAt),
    ];

    /// <summary>The toolbar's one action, Refresh, reloads the page.</summary>
    private EventCallback Click(DeployCenterRunnersPageModel.Action action)
        => EventCallback.Factory.Create(this, () => m_Model?.LoadAsync() ?? Task.CompletedTask);

    /// <summary>Blank is null; otherwise the trimmed text.</summary>
    private static string? Trim(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>The CPUs a build may use, pinned to 0 (no limit) … the VM's CPUs; blank or not a number is 0.</summary>
    private static int NormalizeBuildMaxCpu(int vmCpuCount, string? value)
        => int.TryParse(value, out var cpus) ? Math.Clamp(cpus, 0, vmCpuCount) : 0;

    private void BuildRefreshLabel(RenderTreeBuilder builder) => builder.AddContent(54, L["DeployCenterAdmin.Runners.Refresh"]);
    private void BuildRunnerMissingLabel(RenderTreeBuilder builder) => builder.AddContent(63, L["DeployCenterAdmin.Runners.RunnerMissing"]);
    private void BuildEmptyLabel(RenderTreeBuilder builder) => builder.AddContent(87, L["DeployCenterAdmin.Runners.Empty"]);
    private void BuildTokensTabLabel(RenderTreeBuilder builder) => builder.AddContent(95, L["DeployCenterAdmin.Runners.Tabs.Tokens"]);

    private RenderFragment SecondPanelContent(DeployCenterRunnersPageModel m) => builder => new PageRenderScope { model = m, page = this }.BuildProvisioningTab(builder);

    /// <summary>The older tokens panel's list; it never renders (the live page lists the tokens).</summary>
    private RenderFragment TokenList(DeployCenterRunnersPageModel model) => _ => { };

    private sealed class Notifications
    {
        internal void Add(ComponentBase source, string message, NotificationState state)
        {
        }
    }

    private sealed partial class PageRenderScope
    {
        internal Func<Task>? reloadHandler, saveTopologyHandler, buildPlanHandler;
        internal RenderFragment? errorContent, emptyStateContent, emptyState, runnersGrid, runnersTabContent, runnersTab, tokensPanel, provisioningContent, provisioningFooter, secondPanel;
        internal Action? dismissRunnerMissingHandler, showTokensTabHandler;
        internal Action<string>? remoteProvisionerNameHandler, engineBaseUrlHandler, hostBaseUrlHandler;
        internal Action<IEnumerable<string>>? allowedVmNamesHandler, runTargetNamesHandler;

        internal void BuildRunnersGrid(RenderTreeBuilder builder) => page.RunnersGrid(model)(builder);
        internal void BuildTokensPanel(RenderTreeBuilder builder) => page.TokensPanel(model)(builder);
        internal void BuildSecondPanel(RenderTreeBuilder builder) => page.SecondPanel(model)(builder);
        internal void BuildProvisioningContent(RenderTreeBuilder builder) => page.ProvisioningContent(model)(builder);
        internal Task BuildProvisioningPlanAsync() => page.BuildProvisioningPlanAsync();
        internal void BuildProvisioningFooter(RenderTreeBuilder builder) => page.ProvisioningFooter()(builder);

        /// <summary>The plan and result one render of the provisioning view shows.</summary>
        internal sealed class ProvisioningDetails
        {
            internal PageRenderScope scope = null!;
            internal DeployCenterRunnerProvisioningPlan? plan;
            internal DeployCenterRunnerProvisioningRunResult? result;

            internal void BuildPlan(RenderTreeBuilder builder) => scope.page.RenderProvisioningPlan(plan!)(builder);
            internal void BuildTokenTails(RenderTreeBuilder builder) => scope.page.RenderProvisioningTokenTails(result!)(builder);
            internal void BuildResult(RenderTreeBuilder builder) => scope.page.RenderProvisioningResult(result!)(builder);
        }
    }
}
