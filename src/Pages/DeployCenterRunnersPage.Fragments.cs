/*
 * Supplies the runners page's row callbacks and its hand-built render fragments. The Request*
 * methods only store a runner or token in a pending field; the follow-up action happens elsewhere
 * on the page. The SetTarget* methods forward an edited value to the page model, keyed by the
 * target's runner name. The Render* members write RenderTreeBuilder frames for the provisioning
 * plan, the provisioning run result, performance sampling and active jobs. Each call site uses
 * fixed sequence numbers, which Blazor relies on to match frames between renders.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

public partial class DeployCenterRunnersPage : LocalizedComponentBase
{
    private void OpenRunner(DeployCenterRunnersPageModel model, DeployCenterRunner runner)
    {
        // Only the runner's Id is passed on, so the handler works from the id rather than the
        // runner object.
        HandleOpenRunner(model, runner.Id);
    }

    private void CaptureRowRef(DeployCenterRunner runner, ElementReference element)
    {
        // References are keyed by runner Id, so there is one per runner. A later capture for the
        // same Id replaces the earlier element reference.
        _rowRefs[runner.Id] = element;
    }

    private void RequestDisable(DeployCenterRunner runner)
    {
        // Nothing is disabled here; the runner is only remembered as pending. A second request
        // before it is handled overwrites the first.
        _pendingDisable = runner;
    }

    /// <summary>
    /// Unlike the Request* methods, enabling has no pending step. It calls the model at once with
    /// the runner's Id.
    /// </summary>
    private static async Task EnableRunnerAsync(DeployCenterRunnersPageModel model, DeployCenterRunner runner)
    {
        await model.EnableRunnerAsync(runner.Id);
    }

    private void RequestDelete(DeployCenterRunner runner)
    {
        _pendingDelete = runner;
    }

    private void RequestAccessRevoke(DeployCenterRunner runner)
    {
        _pendingAccessRevoke = runner;
    }

    private void RequestTokenRevoke(DeployCenterRunnerToken token)
    {
        _pendingRevoke = token;
    }

    private static void SetTargetGuestUser(DeployCenterRunnersPageModel model, DeployCenterRunnerProvisioningTarget target, string value)
    {
        // A null RunnerName becomes the empty string, so the model always receives a non-null key.
        // The value stays the raw input text, and any parsing is left to the model.
        model.SetProvisioningTargetGuestUser(target.RunnerName ?? "", value);
    }

    private static void SetTargetVmCpuCount(DeployCenterRunnersPageModel model, DeployCenterRunnerProvisioningTarget target, string value)
    {
        model.SetProvisioningTargetVmCpuCount(target.RunnerName ?? "", value);
    }

    private static void SetTargetBuildMaxCpu(DeployCenterRunnersPageModel model, DeployCenterRunnerProvisioningTarget target, string value)
    {
        model.SetProvisioningTargetBuildMaxCpu(target.RunnerName ?? "", value);
    }

    private static void SetTargetVmMemoryMiB(DeployCenterRunnersPageModel model, DeployCenterRunnerProvisioningTarget target, string value)
    {
        model.SetProvisioningTargetVmMemoryMiB(target.RunnerName ?? "", value);
    }

    /// <summary>
    /// Scope is passed as the selected pipeline ids, under the same runner-name key as the other
    /// setters.
    /// </summary>
    private static void SetTargetScope(DeployCenterRunnersPageModel model, DeployCenterRunnerProvisioningTarget target, IEnumerable<Guid> value)
    {
        model.SetProvisioningTargetScope(target.RunnerName ?? "", value);
    }

    /// <summary>
    /// A slot badge is always shown, and CPU and memory badges appear only for positive values.
    /// After those comes exactly one scope badge: a success count when pipelines are allowed,
    /// otherwise a warning.
    /// </summary>
    private RenderFragment RenderProvisioningTargetBadges(DeployCenterRunnerProvisioningTarget target) => builder =>
    {
        builder.OpenComponent<SxBadge>(0);
        builder.AddComponentParameter(1, "Appearance", BadgeAppearance.Filled);
        // The text is not pluralised: Slots 2 renders as "2 slot".
        builder.AddComponentParameter(2, "Content", $"{target.Slots} slot");
        builder.CloseComponent();

        if (target.BuildMaxCpu > 0)
        {
            builder.OpenComponent<SxBadge>(3);
            builder.AddComponentParameter(4, "Appearance", BadgeAppearance.Filled);
            builder.AddComponentParameter(5, "Content", $"max {target.BuildMaxCpu} CPU");
            builder.CloseComponent();
        }

        if (target.VmMemoryMiB > 0)
        {
            builder.OpenComponent<SxBadge>(6);
            builder.AddComponentParameter(7, "Appearance", BadgeAppearance.Filled);
            // N0 adds group separators and drops decimals in the current culture, so 16384 shows
            // as "16,384 MiB" under en-US.
            builder.AddComponentParameter(8, "Content", $"{target.VmMemoryMiB:N0} MiB");
            builder.CloseComponent();
        }

        // A null pipeline list counts as empty, giving zero and falling through to the warning
        // badge.
        var scopeCount = (target.AllowedPipelineIds ?? Array.Empty<Guid>()).Count;
        if (scopeCount > 0)
        {
            builder.OpenComponent<SxBadge>(9);
            builder.AddComponentParameter(10, "Appearance", BadgeAppearance.Success);
            builder.AddComponentParameter(11, "Content", L["DeployCenterAdmin.Runners.Provisioning.ScopeCount", scopeCount]);
            builder.CloseComponent();
            // Returning here keeps the scope-required warning from being added after the count
            // badge.
            return;
        }

        // Reached only when no pipeline ids are set, marking the target as still needing a scope.
        builder.OpenComponent<SxBadge>(12);
        builder.AddComponentParameter(13, "Appearance", BadgeAppearance.Warning);
        builder.AddComponentParameter(14, "Content", L["DeployCenterAdmin.Runners.Acl.ScopeRequiredBadge"]);
        builder.CloseComponent();
    };

    private RenderFragment RenderProvisioningPlan(DeployCenterRunnerProvisioningPlan plan) => builder =>
    {
        builder.OpenComponent<SxStack>(0);
        builder.AddComponentParameter(1, "Orientation", StackOrientation.Vertical);
        builder.AddComponentParameter(2, "Gap", ControlSize.Medium);
        builder.AddComponentParameter(3, "HorizontalAlignment", HorizontalAlignment.Left);
        // The stack's child content is built by RenderProvisioningPlanBody, which writes into the
        // child builder it is given.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => RenderProvisioningPlanBody(content, plan)));
        builder.CloseComponent();
    };

    private void RenderProvisioningPlanBody(RenderTreeBuilder builder, DeployCenterRunnerProvisioningPlan plan)
    {
        builder.OpenComponent<SxTypography>(0);
        builder.AddComponentParameter(1, "Variant", TypographyVariant.Body1);
        // The method group is converted to a RenderFragment, so the heading text comes from
        // BuildPlanResultLabel.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildPlanResultLabel);
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sx-dcr-provision-plan");
        // The sequence numbers repeat on every pass, as Blazor expects for loops. SetKey on
        // RunnerName lets the diff match rows by name when targets change order, so names must be
        // distinct within a plan, because Blazor rejects duplicate sibling keys.
        foreach (var target in plan.Targets)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "sx-dcr-provision-plan-target");
            builder.SetKey(target.RunnerName);

            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "sx-dcr-name");
            builder.AddContent(9, target.RunnerName);
            builder.CloseElement();

            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "sx-dcr-mono");
            builder.AddContent(12, target.RuntimeIdentifier);
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "sx-dcr-provision-toolchain");
            builder.AddAttribute(15, "aria-label", "Build toolchain");
            // Each toolchain entry gets its own filled badge; with an empty toolchain the labelled
            // div is left empty.
            foreach (var tool in target.Toolchain)
            {
                builder.OpenComponent<SxBadge>(16);
                builder.AddComponentParameter(17, "Appearance", BadgeAppearance.Filled);
                builder.AddComponentParameter(18, "Content", tool);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(19, "pre");
            // The commands are joined with the platform newline inside a pre element, so each
            // command shows on its own line. An empty command list gives an empty block.
            builder.AddContent(20, string.Join(Environment.NewLine, target.Commands));
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private RenderFragment RenderProvisioningTokenTails(DeployCenterRunnerProvisioningRunResult result) => builder =>
    {
        // Each token tail is prefixed with an ellipsis and the tails are comma-joined into one
        // format argument. For example, tails "a1b2" and "c3d4" become "…a1b2, …c3d4".
        builder.AddContent(0, L["DeployCenterAdmin.Runners.Provisioning.TokenTail",
            string.Join(", ", result.Tokens.Select(token => "…" + token.TokenTail))]);
    };

    private RenderFragment RenderProvisioningResult(DeployCenterRunnerProvisioningRunResult result) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sx-dcr-provision-list");
        builder.AddAttribute(2, "role", "list");
        builder.AddAttribute(3, "aria-label", L["DeployCenterAdmin.Runners.Provisioning.Result"]);
        // There is one listitem row per provisioned target, and the outer div carries the list
        // role and a localized label.
        foreach (var target in result.Targets)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "sx-dcr-provision-row");
            builder.AddAttribute(6, "role", "listitem");
            // As in the plan body, rows are keyed by runner name so existing rows are reused when
            // results re-render.
            builder.SetKey(target.RunnerName);

            builder.OpenElement(7, "div");

            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "sx-dcr-name");
            builder.AddContent(10, target.RunnerName);
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "sx-dcr-meta");

            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "sx-dcr-fact");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "sx-dcr-fact-label");
            builder.AddContent(17, L["DeployCenterAdmin.Runners.Provisioning.Vm"]);
            builder.CloseElement();
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "sx-dcr-mono");
            builder.AddContent(20, target.VmName);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "sx-dcr-fact");
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "sx-dcr-fact-label");
            builder.AddContent(25, L["DeployCenterAdmin.Runners.Provisioning.Status"]);
            builder.CloseElement();
            builder.OpenElement(26, "span");
            // The first non-null value wins: an error is shown before a message, and a message
            // before the raw status.
            builder.AddContent(27, target.Error ?? target.Message ?? target.Status);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<SxBadge>(28);
            // The colour depends only on Online, while the badge text is Status, so an online
            // target shows its status in green whatever that status says.
            builder.AddComponentParameter(29, "Appearance", target.Online ? BadgeAppearance.Success : BadgeAppearance.Danger);
            builder.AddComponentParameter(30, "Content", target.Status);
            builder.CloseComponent();

            builder.CloseElement();
        }
        builder.CloseElement();
    };

    private static RenderFragment RenderRunnerName(DeployCenterRunner selected) => builder =>
    {
        builder.AddContent(0, selected.Name);
    };

    private static RenderFragment RenderRunnerDescription(DeployCenterRunner selected) => builder =>
    {
        builder.AddContent(0, selected.Description);
    };

    private RenderFragment RenderPerformanceSampled(DeployCenterRunnerPerformance performance) => builder =>
    {
        // The label and the relative time are separated by a literal space frame instead of being
        // combined into one localized string.
        builder.AddContent(0, L["DeployCenterAdmin.Runners.Performance.Sampled"]);
        builder.AddContent(1, " ");
        builder.OpenComponent<SxFriendlyTime>(2);
        // SxFriendlyTime receives the raw CollectedAt value and formats it itself.
        builder.AddComponentParameter(3, "Value", performance.CollectedAt);
        builder.CloseComponent();
    };

    /// <summary>
    /// The display name comes from the caller, so this fragment only pairs it with the job key,
    /// shown in monospace.
    /// </summary>
    private static RenderFragment RenderActiveJob(DeployCenterRunnerActiveJob job, string displayName) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "sx-dcr-mono");
        builder.AddContent(2, job.JobKey);
        builder.CloseElement();
        builder.OpenElement(3, "span");
        builder.AddContent(4, displayName);
        builder.CloseElement();
    };
}
