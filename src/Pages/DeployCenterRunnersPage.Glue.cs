using System.Text.RegularExpressions;
using BrinoRex.Blazor.CoreUI.Navigation.Menus;
using BrinoRex.DeployCenter.Admin.Services;
using Microsoft.AspNetCore.Components.Rendering;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// Joins the older render code of the runners page to the live page: its short generated names
/// forward to their readable twins, and the few members it calls that stood nowhere.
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

    private string Txt(string key) => L[key];

    /// <summary>The toolbar's one action, Refresh, reloads the page.</summary>
    private EventCallback Click(DeployCenterRunnersPageModel.Action action)
        => EventCallback.Factory.Create(this, () => m_Model?.LoadAsync() ?? Task.CompletedTask);

    /// <summary>Blank is null; otherwise the trimmed text.</summary>
    private static string? Trim(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>The CPUs a build may use, pinned to 0 (no limit) … the VM's CPUs; blank or not a number is 0.</summary>
    private static int NormalizeBuildMaxCpu(int vmCpuCount, string? value)
        => int.TryParse(value, out var cpus) ? Math.Clamp(cpus, 0, vmCpuCount) : 0;

    private void aup(RenderTreeBuilder builder) => BuildSaveTopologyLabel(builder);
    private void auq(RenderTreeBuilder builder) => BuildRunTargetsLabel(builder);
    private void aus(RenderTreeBuilder builder) => BuildPlanLabel(builder);
    private void auu(RenderTreeBuilder builder) => BuildRunLabel(builder);
    private void aut() => RequestProvisioning();
    private void auf(RenderTreeBuilder builder) => builder.AddContent(54, L["DeployCenterAdmin.Runners.Refresh"]);
    private void aug(RenderTreeBuilder builder) => builder.AddContent(63, L["DeployCenterAdmin.Runners.RunnerMissing"]);
    private void auh(RenderTreeBuilder builder) => builder.AddContent(87, L["DeployCenterAdmin.Runners.Empty"]);
    private void aui(RenderTreeBuilder builder) => builder.AddContent(95, L["DeployCenterAdmin.Runners.Tabs.Tokens"]);

    private RenderFragment SecondPanelContent(DeployCenterRunnersPageModel m) => builder => new mn { model = m, ego = this }.ekn(builder);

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
        internal void BuildPageBoxContent(RenderTreeBuilder builder) => new mn { model = model, ego = page }.ejt(builder);
    }

    private sealed partial class mn
    {
        internal DeployCenterRunnersPageModel model = null!;
        internal DeployCenterRunnersPage ego = null!;
        internal Func<Task>? egq, ehk, ehq;
        internal RenderFragment? egr, egu, egv, egw, egx, egy, ehh, ehp, ehr, eht;
        internal Action? egs, egt;
        internal Action<string>? ehi, ehl, ehm;
        internal Action<IEnumerable<string>>? ehj, ehn;

        internal void ekc(RenderTreeBuilder builder) => ego.RunnersGrid(model)(builder);
        internal void ekd(RenderTreeBuilder builder) => ego.TokensPanel(model)(builder);
        internal void ekm(RenderTreeBuilder builder) => ego.SecondPanel(model)(builder);
        internal void eku(RenderTreeBuilder builder) => ego.ProvisioningContent(model)(builder);
        internal Task ekw() => ego.BuildProvisioningPlanAsync();
        internal void ekx(RenderTreeBuilder builder) => ego.ProvisioningFooter()(builder);

        /// <summary>The plan and result one render of the provisioning view shows.</summary>
        internal sealed class mq
        {
            internal mn emz = null!;
            internal DeployCenterRunnerProvisioningPlan? plan;
            internal DeployCenterRunnerProvisioningRunResult? result;

            internal void enb(RenderTreeBuilder builder) => emz.ego.RenderProvisioningPlan(plan!)(builder);
            internal void ene(RenderTreeBuilder builder) => emz.ego.RenderProvisioningTokenTails(result!)(builder);
            internal void enf(RenderTreeBuilder builder) => emz.ego.RenderProvisioningResult(result!)(builder);
        }
    }

    private sealed class mm
    {
        internal static readonly mm efl = new();
        internal static RenderFragment? efm;

        internal void ega(RenderTreeBuilder builder) => Lambdas.Instance.BuildProgressRing(builder);
        internal string egb(DeployCenterRunnerProvisioningTarget target) => Lambdas.Instance.SelectVmName(target);
        internal bool egc(string name) => Lambdas.Instance.IsNotEmpty(name);
        internal string egd(DeployCenterRunnerProvisioningTarget target) => Lambdas.Instance.SelectRunnerName(target);
        internal bool ege(string name) => Lambdas.Instance.IsNotBlank(name);
        internal string egf(string name) => Lambdas.Instance.SelectName(name);
        internal string egg(string name) => Lambdas.Instance.SelectDisplayName(name);
        internal bool egi(DeployCenterRunnerProvisioningTargetResult target) => Lambdas.Instance.IsOnline(target);
    }
}
