/*
 * Writes the runner admin page's localized text into Blazor render trees, and holds the small
 * state changes its confirmation dialogs use. Most helpers add a single string looked up through L
 * by resource key. BuildNoVisibleTokensPlaceholder and BuildAccessDenied build fuller blocks with
 * a stack, an icon and typography. The pending fields (_pendingDisable, _pendingAccessRevoke,
 * _pendingDelete, _pendingRevoke, _pendingProvisioning) are cleared here by a Cancel method or by
 * an open-changed handler that receives false; of these, only _pendingProvisioning is set here.
 * The nested Lambdas class holds shared selectors and filters over runner, pipeline and token
 * records, and PageRenderScope carries the model, the page and cached delegates while it lays out
 * the page header, section and box.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

public partial class DeployCenterRunnersPage : LocalizedComponentBase
{
    /// <summary>
    /// Builds the empty state shown where no tokens are visible: a vertically stacked, centered
    /// column with a key icon above body text. The integer literals passed to each builder call are
    /// sequence numbers that Blazor's diff uses to match frames between renders, so they must stay
    /// constant literals and must not be computed at run time.
    /// </summary>
    private void BuildNoVisibleTokensPlaceholder(RenderTreeBuilder __builder9)
    {
        __builder9.OpenComponent<BrinoRex.Blazor.Components.SxStack>(281);
        // TypeCheck only returns its argument with a fixed static type, so a mismatch between the
        // enum value and the parameter's type fails at compile time instead of at render time.
        __builder9.AddComponentParameter(282, "Orientation", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.StackOrientation>(BrinoRex.Blazor.Components.StackOrientation.Vertical));
        __builder9.AddComponentParameter(283, "Gap", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(BrinoRex.Blazor.Components.ControlSize.Medium));
        __builder9.AddComponentParameter(284, "HorizontalAlignment", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.HorizontalAlignment>(BrinoRex.Blazor.Components.HorizontalAlignment.Center));
        // The padding uses the same --sx-spacing-xl variable as BuildAccessDenied, but applies it
        // on every side here rather than only top and bottom.
        __builder9.AddComponentParameter(285, "Style", "padding: var(--sx-spacing-xl);");
        // ChildContent is passed as a RenderFragment lambda, so its body does not run now; it runs
        // with its own builder when SxStack renders its child content.
        __builder9.AddAttribute(286, "ChildContent", (RenderFragment) (__builder10 =>
        {
          __builder10.OpenComponent<BrinoRex.Blazor.Components.SxIcon>(287);
          __builder10.AddComponentParameter(288, "Name", "key");
          __builder10.AddComponentParameter(289, "Style", "font-size: 2rem; color: var(--sx-colorNeutralForeground3);");
          __builder10.CloseComponent();
          // Plain whitespace markup between icon and text keeps the rendered spacing the same as
          // the markup layout it mirrors.
          __builder10.AddMarkupContent(290, "\n                                                ");
          __builder10.OpenComponent<BrinoRex.Blazor.Components.SxTypography>(291);
          __builder10.AddComponentParameter(292, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.TypographyVariant>(BrinoRex.Blazor.Components.TypographyVariant.Body));
          // The L lookup sits inside the fragment, so it is resolved each time the fragment
          // renders and follows the current culture.
          __builder10.AddAttribute(293, "ChildContent", (RenderFragment) (__builder11 => __builder11.AddContent(294, L["DeployCenterAdmin.Runners.Tokens.NoVisible"])));
          __builder10.CloseComponent();
        }));
        __builder9.CloseComponent();
    }

    private void BuildSaveTopologyLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(405, L["DeployCenterAdmin.Runners.Provisioning.SaveTopology"]);
    }

    private void BuildRunTargetsLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(428, L["DeployCenterAdmin.Runners.Provisioning.RunTargets"]);
    }

    /// <summary>
    /// Reuses the Acl.NoPipelines key, like BuildAclNoPipelines and BuildTokenScopeNoPipelines, so
    /// editing that resource text changes all three places at once.
    /// </summary>
    private void BuildProvisioningNoPipelines(RenderTreeBuilder __builder10)
    {
        __builder10.AddContent(514, L["DeployCenterAdmin.Runners.Acl.NoPipelines"]);
    }

    private void BuildPlanLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(557, L["DeployCenterAdmin.Runners.Provisioning.Plan"]);
    }

    /// <summary>
    /// Sets the flag that the provisioning confirmation helpers below reset; in this file only
    /// CancelProvisioning and a close reported through OnProvisioningDialogOpenChanged set it back
    /// to false.
    /// </summary>
    private void RequestProvisioning()
    {
        _pendingProvisioning = true;
    }

    private void BuildRunLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(566, L["DeployCenterAdmin.Runners.Provisioning.Run"]);
    }

    private void BuildPlanResultLabel(RenderTreeBuilder __builder11)
    {
        __builder11.AddContent(595, L["DeployCenterAdmin.Runners.Provisioning.PlanResult"]);
    }

    /// <summary>
    /// Stores the reference to the drawer heading element. An ElementReference only points at a
    /// real element once that element has rendered, so any use of _drawerHeading belongs after
    /// render.
    /// </summary>
    private void CaptureDrawerHeading(Microsoft.AspNetCore.Components.ElementReference __value)
    {
        _drawerHeading = __value;
    }

    private void BuildPerformanceTitle(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(749, L["DeployCenterAdmin.Runners.Performance.Title"]);
    }

    private void BuildPerformanceEmpty(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(754, L["DeployCenterAdmin.Runners.Performance.Empty"]);
    }

    /// <summary>
    /// Performance section hint text, added as plain content with no arguments.
    /// </summary>
    private void BuildWorkloadHint(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(819, L["DeployCenterAdmin.Runners.Performance.WorkloadHint"]);
    }

    private void BuildCapabilitiesTitle(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(832, L["DeployCenterAdmin.Runners.Detail.Capabilities"]);
    }

    private void BuildCapabilitiesEmpty(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(837, L["DeployCenterAdmin.Runners.Detail.CapabilitiesEmpty"]);
    }

    private void BuildAclTitle(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(850, L["DeployCenterAdmin.Runners.Acl.Title"]);
    }

    private void BuildAclEmbeddedHint(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(856, L["DeployCenterAdmin.Runners.Acl.EmbeddedHint"]);
    }

    private void BuildAclHint(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(861, L["DeployCenterAdmin.Runners.Acl.Hint"]);
    }

    /// <summary>
    /// Same key as the provisioning and token-scope no-pipelines helpers.
    /// </summary>
    private void BuildAclNoPipelines(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(867, L["DeployCenterAdmin.Runners.Acl.NoPipelines"]);
    }

    private void BuildAclSaveLabel(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(890, L["DeployCenterAdmin.Runners.Acl.Save"]);
    }

    private void BuildActiveJobsTitle(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(894, L["DeployCenterAdmin.Runners.Detail.ActiveJobs"]);
    }

    private void BuildActiveJobsEmpty(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(899, L["DeployCenterAdmin.Runners.Detail.ActiveJobsEmpty"]);
    }

    private void BuildDisableLabel(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(927, L["DeployCenterAdmin.Runners.Detail.Disable"]);
    }

    private void BuildEnableLabel(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(935, L["DeployCenterAdmin.Runners.Detail.Enable"]);
    }

    private void BuildRevokeAccessLabel(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(943, L["DeployCenterAdmin.Runners.Detail.RevokeAccess"]);
    }

    private void BuildDeleteLabel(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(955, L["DeployCenterAdmin.Runners.Detail.Delete"]);
    }

    /// <summary>
    /// Embedded hint for the detail panel; uses a different key from BuildAclEmbeddedHint, so the
    /// two hints can say different things.
    /// </summary>
    private void BuildDetailEmbeddedHint(RenderTreeBuilder __builder7)
    {
        __builder7.AddContent(960, L["DeployCenterAdmin.Runners.Detail.EmbeddedHint"]);
    }

    private void BuildCopiedLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(995, L["DeployCenterAdmin.Runners.Tokens.Copied"]);
    }

    private void BuildCopyLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(1002, L["DeployCenterAdmin.Runners.Tokens.Copy"]);
    }

    private void BuildDownloadLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(1010, L["DeployCenterAdmin.Runners.Tokens.Download"]);
    }

    private void BuildDoneLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(1017, L["DeployCenterAdmin.Runners.Tokens.Done"]);
    }

    private void BuildPipelineScopeTitle(RenderTreeBuilder __builder8)
    {
        __builder8.AddContent(1054, L["DeployCenterAdmin.Runners.Tokens.PipelineScope"]);
    }

    private void BuildPipelineScopeHint(RenderTreeBuilder __builder8)
    {
        __builder8.AddContent(1060, L["DeployCenterAdmin.Runners.Tokens.PipelineScopeHint"]);
    }

    private void BuildTokenScopeNoPipelines(RenderTreeBuilder __builder8)
    {
        __builder8.AddContent(1066, L["DeployCenterAdmin.Runners.Acl.NoPipelines"]);
    }

    /// <summary>
    /// The shared Common.Cancel key is used by every cancel button in this file, so one resource
    /// edit relabels all of them.
    /// </summary>
    private void BuildCreateTokenCancelLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(1092, L["DeployCenterAdmin.Common.Cancel"]);
    }

    private void BuildCreateTokenLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(1101, L["DeployCenterAdmin.Runners.Tokens.Create"]);
    }

    /// <summary>
    /// Acts only on a close: open=false clears _pendingDisable, while open=true leaves it alone so
    /// the runner chosen before opening is kept. Example: dismissing the dialog reports false, and
    /// _pendingDisable becomes null.
    /// </summary>
    private void OnDisableDialogOpenChanged(bool open)
    {
        if (!open) _pendingDisable = null;
    }

    private void BuildDisableConfirmBody(RenderTreeBuilder __builder8)
    {
        // Passes the pending runner's name as a format argument to the localized string. The ?.
        // and ?? "" mean a render after the pending value was cleared formats with an empty name
        // instead of throwing.
        __builder8.AddContent(1115, L["DeployCenterAdmin.Runners.Detail.DisableConfirm", _pendingDisable?.Name ?? ""]);
    }

    /// <summary>
    /// Leaves the same state as a close reported through OnDisableDialogOpenChanged, so whichever
    /// of the two runs first, the result is the same.
    /// </summary>
    private void CancelDisable()
    {
        _pendingDisable = null;
    }

    private void BuildDisableCancelLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(1127, L["DeployCenterAdmin.Common.Cancel"]);
    }

    private void BuildDisableConfirmLabel(RenderTreeBuilder __builder9)
    {
        // The confirm button reuses the detail Disable key, so it reads the same as the label from
        // BuildDisableLabel.
        __builder9.AddContent(1134, L["DeployCenterAdmin.Runners.Detail.Disable"]);
    }

    /// <summary>
    /// Clears the pending access revoke only when the dialog reports it closed; an open report
    /// keeps the selection.
    /// </summary>
    private void OnRevokeAccessDialogOpenChanged(bool open)
    {
        if (!open) _pendingAccessRevoke = null;
    }

    private void BuildRevokeAccessConfirmBody(RenderTreeBuilder __builder8)
    {
        // Formats the confirmation with the pending runner's name, or with "" once
        // _pendingAccessRevoke is null.
        __builder8.AddContent(1148, L["DeployCenterAdmin.Runners.Detail.RevokeAccessConfirm", _pendingAccessRevoke?.Name ?? ""]);
    }

    private void CancelRevokeAccess()
    {
        _pendingAccessRevoke = null;
    }

    private void BuildRevokeAccessCancelLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(1160, L["DeployCenterAdmin.Common.Cancel"]);
    }

    private void BuildRevokeAccessConfirmLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(1169, L["DeployCenterAdmin.Runners.Detail.RevokeAccess"]);
    }

    /// <summary>
    /// On close, _pendingDelete is cleared; an open report leaves it set.
    /// </summary>
    private void OnDeleteDialogOpenChanged(bool open)
    {
        if (!open) _pendingDelete = null;
    }

    private void BuildDeleteConfirmBody(RenderTreeBuilder __builder8)
    {
        // Formats the delete confirmation with the pending item's name, or with "" once it has
        // been cleared.
        __builder8.AddContent(1183, L["DeployCenterAdmin.Runners.Detail.DeleteConfirm", _pendingDelete?.Name ?? ""]);
    }

    private void CancelDelete()
    {
        _pendingDelete = null;
    }

    private void BuildDeleteCancelLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(1195, L["DeployCenterAdmin.Common.Cancel"]);
    }

    private void BuildDeleteConfirmLabel(RenderTreeBuilder __builder9)
    {
        // Uses the shared Common.Delete key, not the Runners.Detail.Delete key that
        // BuildDeleteLabel uses, so the two delete labels can read differently.
        __builder9.AddContent(1204, L["DeployCenterAdmin.Common.Delete"]);
    }

    /// <summary>
    /// Clears the pending token revoke when the dialog reports it closed; true is ignored.
    /// </summary>
    private void OnRevokeTokenDialogOpenChanged(bool open)
    {
        if (!open) _pendingRevoke = null;
    }

    private void BuildRevokeTokenConfirmBody(RenderTreeBuilder __builder8)
    {
        // The token's Name fills the revoke prompt's argument, or "" if no token is pending.
        __builder8.AddContent(1218, L["DeployCenterAdmin.Runners.Tokens.RevokeConfirm", _pendingRevoke?.Name ?? ""]);
    }

    private void CancelRevokeToken()
    {
        _pendingRevoke = null;
    }

    private void BuildRevokeTokenCancelLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(1230, L["DeployCenterAdmin.Common.Cancel"]);
    }

    private void BuildRevokeTokenConfirmLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(1239, L["DeployCenterAdmin.Runners.Tokens.Revoke"]);
    }

    /// <summary>
    /// Provisioning keeps a bool rather than a pending object, so a close resets it to false
    /// instead of null.
    /// </summary>
    private void OnProvisioningDialogOpenChanged(bool open)
    {
        if (!open) _pendingProvisioning = false;
    }

    private void BuildProvisioningConfirmBody(RenderTreeBuilder __builder8)
    {
        // Unlike the other confirm bodies, this one takes no format argument, because no single
        // named item is pending.
        __builder8.AddContent(1253, L["DeployCenterAdmin.Runners.Provisioning.Confirm.Body"]);
    }

    private void CancelProvisioning()
    {
        _pendingProvisioning = false;
    }

    private void BuildProvisioningCancelLabel(RenderTreeBuilder __builder9)
    {
        __builder9.AddContent(1265, L["DeployCenterAdmin.Common.Cancel"]);
    }

    private void BuildProvisioningConfirmLabel(RenderTreeBuilder __builder9)
    {
        // The confirm button reuses Provisioning.Run, the same key BuildRunLabel uses.
        __builder9.AddContent(1273, L["DeployCenterAdmin.Runners.Provisioning.Run"]);
    }

    /// <summary>
    /// Builds the access-denied view: the page header with the runners title and microchip icon,
    /// then a centered column with a large lock icon and a Title3 message. It takes L directly from
    /// the page, while PageRenderScope reaches it through page.L.
    /// </summary>
    private void BuildAccessDenied(RenderTreeBuilder __builder2)
    {
        __builder2.OpenComponent<BrinoRex.Blazor.Components.SxPageHeader>(1275);
        __builder2.AddComponentParameter(1276, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L["DeployCenterAdmin.Runners.Title"]));
        __builder2.AddComponentParameter(1277, "Icon", "microchip");
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(1278, "\n        ");
        __builder2.OpenComponent<BrinoRex.Blazor.Components.SxStack>(1279);
        __builder2.AddComponentParameter(1280, "Orientation", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.StackOrientation>(BrinoRex.Blazor.Components.StackOrientation.Vertical));
        __builder2.AddComponentParameter(1281, "Gap", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(BrinoRex.Blazor.Components.ControlSize.Large));
        __builder2.AddComponentParameter(1282, "HorizontalAlignment", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.HorizontalAlignment>(BrinoRex.Blazor.Components.HorizontalAlignment.Center));
        // Only vertical padding here ("var(--sx-spacing-xl) 0"), so the column keeps the page's
        // horizontal spacing.
        __builder2.AddComponentParameter(1283, "Style", "padding: var(--sx-spacing-xl) 0;");
        __builder2.AddAttribute(1284, "ChildContent", (RenderFragment) (__builder3 =>
        {
          __builder3.OpenComponent<BrinoRex.Blazor.Components.SxIcon>(1285);
          __builder3.AddComponentParameter(1286, "Name", "lock");
          __builder3.AddComponentParameter(1287, "Style", "font-size: 4rem; color: var(--sx-colorNeutralForeground3);");
          __builder3.CloseComponent();
          __builder3.AddMarkupContent(1288, "\n            ");
          __builder3.OpenComponent<BrinoRex.Blazor.Components.SxTypography>(1289);
          __builder3.AddComponentParameter(1290, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.TypographyVariant>(BrinoRex.Blazor.Components.TypographyVariant.Title3));
          // The access-denied text comes from a key outside the Runners namespace and is shared by
          // its name with other admin pages.
          __builder3.AddAttribute(1291, "ChildContent", (RenderFragment) (__builder4 => __builder4.AddContent(1292, L["DeployCenterAdmin.AccessDenied"])));
          __builder3.CloseComponent();
        }));
        __builder2.CloseComponent();
    }

    /// <summary>
    /// Holds static delegate fields and a single shared Instance whose methods are small
    /// projections and predicates. Because the fields are static, any delegate stored in them is
    /// shared by every page instance rather than made per render.
    /// </summary>
    [Serializable]
    private sealed class Lambdas
    {
        /// <summary>
        /// The one receiver object for the instance methods below; it has no per-page state, so
        /// sharing it is harmless.
        /// </summary>
        public static readonly DeployCenterRunnersPage.Lambdas Instance = new DeployCenterRunnersPage.Lambdas();
        public static Microsoft.AspNetCore.Components.RenderFragment progressRingFragment;
        public static System.Func<BrinoRex.DeployCenter.Admin.Services.DeployCenterRunnerProvisioningTarget, string> vmNameSelector;
        /// <summary>
        /// Two filters of the same shape exist on purpose of behavior: IsNotEmpty rejects only "",
        /// while IsNotBlank also rejects null and whitespace.
        /// </summary>
        public static System.Func<string, bool> nonEmptyNameFilter;
        public static System.Func<BrinoRex.DeployCenter.Admin.Services.DeployCenterRunnerProvisioningTarget, string> runnerNameSelector;
        public static System.Func<string, bool> nonBlankNameFilter;
        public static System.Func<string, string> nameSelector;
        public static System.Func<string, string> displayNameSelector;
        public static System.Func<BrinoRex.DeployCenter.Admin.Services.DeployCenterPipeline, System.Guid> pipelineIdSelector;
        public static System.Func<BrinoRex.DeployCenter.Admin.Services.DeployCenterRunnerProvisioningTargetResult, bool> onlineTargetFilter;
        public static System.Func<BrinoRex.DeployCenter.Admin.Services.DeployCenterRunnerProvisioningTokenAudit, string> tokenTailFormatter;
        public static System.Func<System.Collections.Generic.KeyValuePair<string, string>, string> capabilityKeySelector;
        public static System.Func<BrinoRex.DeployCenter.Admin.Services.DeployCenterPipeline, System.Guid> aclPipelineIdSelector;
        public static System.Func<BrinoRex.DeployCenter.Admin.Services.DeployCenterPipeline, System.Guid> scopePipelineIdSelector;
        public static System.Func<char, char> charMapper;

        /// <summary>
        /// Renders an SxProgressRing with no parameters, so the ring uses only its own defaults.
        /// </summary>
        internal void BuildProgressRing(RenderTreeBuilder __builder9)
        {
            __builder9.OpenComponent<BrinoRex.Blazor.Components.SxProgressRing>(70);
            __builder9.CloseComponent();
        }

        /// <summary>
        /// Never returns null: a null VmName becomes "". Traced: VmName null returns "", and
        /// IsNotEmpty("") is false because its Length is 0.
        /// </summary>
        internal string SelectVmName(BrinoRex.DeployCenter.Admin.Services.DeployCenterRunnerProvisioningTarget target)
        {
            return target.VmName ?? "";
        }

        /// <summary>
        /// Tests only Length &gt; 0, so " " passes and a null argument throws
        /// NullReferenceException; null must be removed before this runs.
        /// </summary>
        internal bool IsNotEmpty(string name)
        {
            return name.Length > 0;
        }

        /// <summary>
        /// Returns RunnerName as is, without the "" substitution that SelectVmName applies, so the
        /// result can be null; IsNotBlank accepts null input, IsNotEmpty does not.
        /// </summary>
        internal string SelectRunnerName(BrinoRex.DeployCenter.Admin.Services.DeployCenterRunnerProvisioningTarget target)
        {
            return target.RunnerName;
        }

        /// <summary>
        /// Rejects null, "" and whitespace-only names. Example: "  " gives false, "r1" gives true.
        /// </summary>
        internal bool IsNotBlank(string name)
        {
            return !string.IsNullOrWhiteSpace(name);
        }

        /// <summary>
        /// Identity projection; it returns the same string it receives.
        /// </summary>
        internal string SelectName(string name)
        {
            return name;
        }

        /// <summary>
        /// Also an identity projection, identical in body to SelectName.
        /// </summary>
        internal string SelectDisplayName(string name)
        {
            return name;
        }

        /// <summary>
        /// Projects a pipeline to its Id; SelectAclPipelineId and SelectScopePipelineId have the
        /// same body.
        /// </summary>
        internal System.Guid SelectPipelineId(BrinoRex.DeployCenter.Admin.Services.DeployCenterPipeline p)
        {
            return p.Id;
        }

        /// <summary>
        /// True only for targets whose Online flag is set.
        /// </summary>
        internal bool IsOnline(BrinoRex.DeployCenter.Admin.Services.DeployCenterRunnerProvisioningTargetResult target)
        {
            return target.Online;
        }

        /// <summary>
        /// Puts an ellipsis character before the stored tail, e.g. TokenTail "a1b2" gives "…a1b2".
        /// A null tail gives just "…", because string concatenation treats null as empty.
        /// </summary>
        internal string FormatTokenTail(BrinoRex.DeployCenter.Admin.Services.DeployCenterRunnerProvisioningTokenAudit token)
        {
            return "…" + token.TokenTail;
        }

        /// <summary>
        /// Keeps only the capability's key and drops its value.
        /// </summary>
        internal string SelectCapabilityKey(System.Collections.Generic.KeyValuePair<string, string> c)
        {
            return c.Key;
        }

        internal System.Guid SelectAclPipelineId(BrinoRex.DeployCenter.Admin.Services.DeployCenterPipeline p)
        {
            return p.Id;
        }

        internal System.Guid SelectScopePipelineId(BrinoRex.DeployCenter.Admin.Services.DeployCenterPipeline p)
        {
            return p.Id;
        }
    }

    private sealed partial class PageRenderScope
    {
        /// <summary>
        /// Page model shared by every closure built in this scope; SelectTab writes to it, so
        /// changes are seen by everything that reads the same model.
        /// </summary>
        public DeployCenterRunnersPageModel model;
        /// <summary>
        /// Back reference to the page, used to reach members such as L from this nested class.
        /// </summary>
        public DeployCenterRunnersPage page;
        public System.Action<string> stringHandler1;
        public System.Func<System.Threading.Tasks.Task> asyncHandler1;
        public Microsoft.AspNetCore.Components.RenderFragment fragment1;
        public System.Action handler1;
        public System.Action handler2;
        public Microsoft.AspNetCore.Components.RenderFragment fragment2;
        public Microsoft.AspNetCore.Components.RenderFragment fragment3;
        public Microsoft.AspNetCore.Components.RenderFragment fragment4;
        public Microsoft.AspNetCore.Components.RenderFragment fragment5;
        public Microsoft.AspNetCore.Components.RenderFragment fragment6;
        public System.Action handler3;
        public System.Action<bool> boolHandler1;
        public Microsoft.AspNetCore.Components.RenderFragment fragment7;
        public System.Action handler4;
        public Microsoft.AspNetCore.Components.RenderFragment fragment8;
        public Microsoft.AspNetCore.Components.RenderFragment fragment9;
        public Microsoft.AspNetCore.Components.RenderFragment fragment10;
        public Microsoft.AspNetCore.Components.RenderFragment fragment11;
        public Microsoft.AspNetCore.Components.RenderFragment fragment12;
        public System.Action<string> stringHandler2;
        public System.Action<System.Collections.Generic.IEnumerable<string>> stringsHandler1;
        public System.Func<System.Threading.Tasks.Task> asyncHandler2;
        public System.Action<string> stringHandler3;
        public System.Action<string> stringHandler4;
        public System.Action<System.Collections.Generic.IEnumerable<string>> stringsHandler2;
        public System.Func<System.Guid, string> pipelineNameLookup1;
        public Microsoft.AspNetCore.Components.RenderFragment fragment13;
        public System.Func<System.Threading.Tasks.Task> asyncHandler3;
        public Microsoft.AspNetCore.Components.RenderFragment fragment14;
        public Microsoft.AspNetCore.Components.RenderFragment fragment15;
        public Microsoft.AspNetCore.Components.RenderFragment fragment16;
        public Microsoft.AspNetCore.Components.RenderFragment fragment17;
        public System.Action<bool> boolHandler2;
        public System.Action handler5;
        public System.Func<System.Guid, string> pipelineNameLookup2;
        public System.Action<System.Collections.Generic.IEnumerable<System.Guid>> guidsHandler1;
        public Microsoft.AspNetCore.Components.RenderFragment fragment18;
        public System.Func<System.Threading.Tasks.Task> asyncHandler4;
        public Microsoft.AspNetCore.Components.RenderFragment fragment19;
        public System.Func<bool, System.Threading.Tasks.Task> boolAsyncHandler1;
        public System.Func<System.Threading.Tasks.Task> asyncHandler5;
        public System.Func<System.Threading.Tasks.Task> asyncHandler6;
        public System.Func<System.Threading.Tasks.Task> asyncHandler7;
        public Microsoft.AspNetCore.Components.RenderFragment fragment20;
        public System.Action<string> stringHandler5;
        public Microsoft.AspNetCore.Components.RenderFragment fragment21;
        public System.Action<string> stringHandler6;
        public System.Action<string> stringHandler7;
        public Microsoft.AspNetCore.Components.RenderFragment fragment22;
        public System.Func<System.Guid, string> pipelineNameLookup3;
        public System.Action<System.Collections.Generic.IEnumerable<System.Guid>> guidsHandler2;
        public Microsoft.AspNetCore.Components.RenderFragment fragment23;
        public System.Func<System.Threading.Tasks.Task> asyncHandler8;
        public System.Func<System.Threading.Tasks.Task> asyncHandler9;
        public Microsoft.AspNetCore.Components.RenderFragment fragment24;
        public Microsoft.AspNetCore.Components.RenderFragment fragment25;
        public Microsoft.AspNetCore.Components.RenderFragment fragment26;
        public System.Func<System.Threading.Tasks.Task> asyncHandler10;
        public Microsoft.AspNetCore.Components.RenderFragment fragment27;
        public Microsoft.AspNetCore.Components.RenderFragment fragment28;
        public Microsoft.AspNetCore.Components.RenderFragment fragment29;
        public System.Func<System.Threading.Tasks.Task> asyncHandler11;
        public Microsoft.AspNetCore.Components.RenderFragment fragment30;
        public Microsoft.AspNetCore.Components.RenderFragment fragment31;
        public Microsoft.AspNetCore.Components.RenderFragment fragment32;
        public System.Func<System.Threading.Tasks.Task> asyncHandler12;
        public Microsoft.AspNetCore.Components.RenderFragment fragment33;
        public Microsoft.AspNetCore.Components.RenderFragment fragment34;
        public Microsoft.AspNetCore.Components.RenderFragment fragment35;
        public System.Func<System.Threading.Tasks.Task> asyncHandler13;
        public Microsoft.AspNetCore.Components.RenderFragment fragment36;
        public Microsoft.AspNetCore.Components.RenderFragment fragment37;
        public Microsoft.AspNetCore.Components.RenderFragment fragment38;
        public System.Func<System.Threading.Tasks.Task> asyncHandler14;
        public Microsoft.AspNetCore.Components.RenderFragment fragment39;
        public Microsoft.AspNetCore.Components.RenderFragment fragment40;
        public Microsoft.AspNetCore.Components.RenderFragment fragment41;
        /// <summary>
        /// Cache for the page box's content fragment; it is filled on the first BuildPageBox call
        /// and reused on later ones.
        /// </summary>
        public Microsoft.AspNetCore.Components.RenderFragment pageBoxContent;

        /// <summary>
        /// Lays out the top of the page: a header with the localized title, subtitle and microchip
        /// icon, followed by a small-gutter section set to Fill whose child content is
        /// BuildPageBox.
        /// </summary>
        internal void BuildPageContent(RenderTreeBuilder __builder3)
        {
            __builder3.OpenComponent<BrinoRex.Blazor.Components.SxPageHeader>(8);
            __builder3.AddComponentParameter(9, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(page.L["DeployCenterAdmin.Runners.Title"]));
            __builder3.AddComponentParameter(10, "Description", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(page.L["DeployCenterAdmin.Runners.Subtitle"]));
            __builder3.AddComponentParameter(11, "Icon", "microchip");
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(12, "\n                ");
            __builder3.OpenComponent<BrinoRex.Blazor.Components.SxSection>(13);
            __builder3.AddComponentParameter(14, "GutterSize", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(BrinoRex.Blazor.Components.ControlSize.Small));
            __builder3.AddComponentParameter(15, "Fill", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            // A new RenderFragment wrapping BuildPageBox is created on every call here, unlike the
            // box content, which is cached in pageBoxContent.
            __builder3.AddAttribute(16, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment(BuildPageBox));
            __builder3.CloseComponent();
        }

        /// <summary>
        /// Renders an SxPageBox set to Fill with small padding; its content delegate is created
        /// once per scope and then reused.
        /// </summary>
        internal void BuildPageBox(RenderTreeBuilder __builder4)
        {
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxPageBox>(17);
            __builder4.AddComponentParameter(18, "Fill", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder4.AddComponentParameter(19, "PaddingSize", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(BrinoRex.Blazor.Components.ControlSize.Small));
            // The ?? with assignment creates the BuildPageBoxContent delegate only when
            // pageBoxContent is still null, so later renders pass the same delegate instance.
            __builder4.AddAttribute(20, "ChildContent", (pageBoxContent ?? (pageBoxContent = new Microsoft.AspNetCore.Components.RenderFragment(BuildPageBoxContent))));
            __builder4.CloseComponent();
        }

        /// <summary>
        /// Writes the given id straight into model.ActiveTab with no check, so any string passed
        /// here becomes the active tab.
        /// </summary>
        internal void SelectTab(string id)
        {
            model.ActiveTab = id;
        }
    }
}
