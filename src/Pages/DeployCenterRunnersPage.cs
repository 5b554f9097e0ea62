/*
 * Renders the provisioning tab of the runners page into a Blazor render tree and sends the user's
 * edits back into the shared model. BuildProvisioningTab writes input fields, multi-select
 * listboxes and toolbars bound to model properties. Their handler delegates and two child
 * fragments are cached in fields of this scope, so later renders reuse the same instances. A fresh
 * ProvisioningDetails helper holds a link back to this scope plus the current plan and result, and
 * supplies the render fragments for those sections. The On... methods below are the callbacks:
 * text fields turn null into an empty string, and list selections go through model setter methods.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BrinoRex.DeployCenter.Admin.Pages;

public partial class DeployCenterRunnersPage : LocalizedComponentBase
{
  private sealed partial class PageRenderScope
  {
    /// <summary>
    /// Writes the tab in a fixed order: provisioner name and allowed VM names, the save toolbar,
    /// the two base URLs, the run-target picker, the provisioning content card and the action
    /// toolbar with status. After those come the optional error bar, plan card and result sections.
    /// Each sequence number is a constant tied to its call site, which the renderer uses to diff
    /// one render against the next, so numbers must stay unique and unchanged per position.
    /// </summary>
    internal void BuildProvisioningTab(RenderTreeBuilder __builder8)
    {
      // A new helper is built on every render and given this scope, so its fragments can reach the
      // same model and page when the framework later invokes them.
      var details = new ProvisioningDetails();
      details.scope = this;

      __builder8.OpenElement(376, "div");
      __builder8.AddAttribute(377, "class", "sx-dcr-provision-grid");
      __builder8.OpenComponent<SxInput>(378);
      __builder8.AddComponentParameter(379, "Value", model.ProvisioningRemoteProvisionerName);
      // The ??= creates the delegate only the first time and stores it in a field. Creating the
      // EventCallback with page as receiver makes the page re-render after the value is written.
      remoteProvisionerNameHandler ??= new System.Action<string>(OnRemoteProvisionerNameChanged);
      __builder8.AddComponentParameter(380, "ValueChanged", EventCallback.Factory.Create<string>(page, remoteProvisionerNameHandler));
      __builder8.AddComponentParameter(381, "Immediate", true);
      __builder8.AddComponentParameter(382, "Placeholder", "macos-virtualization-host");
      __builder8.AddComponentParameter(383, "AriaLabel", page.L["DeployCenterAdmin.Runners.Provisioning.RemoteProvisionerName"]);
      __builder8.CloseComponent();
      __builder8.AddMarkupContent(384, "\n                                        ");
      __builder8.OpenComponent<SxListbox<string>>(385);
      __builder8.AddComponentParameter(386, "Multiple", true);
      __builder8.AddComponentParameter(387, "Class", "sx-dcr-acl-list");
      // Options are the VM name of each provisioning target, keeping only names accepted by
      // IsNotEmpty; the selection itself is read from the model on each render.
      __builder8.AddComponentParameter(388, "Items", model.ProvisioningTargets.Select(Lambdas.Instance.SelectVmName).Where(Lambdas.Instance.IsNotEmpty));
      __builder8.AddComponentParameter(389, "SelectedOptions", model.ProvisioningAllowedVmNames);
      allowedVmNamesHandler ??= new System.Action<IEnumerable<string>>(OnAllowedVmNamesChanged);
      __builder8.AddComponentParameter(390, "SelectedOptionsChanged", EventCallback.Factory.Create<IEnumerable<string>>(page, allowedVmNamesHandler));
      __builder8.AddComponentParameter(391, "Height", "5rem");
      __builder8.AddComponentParameter(392, "AriaLabel", page.L["DeployCenterAdmin.Runners.Provisioning.AllowedVmNames"]);
      __builder8.CloseComponent();
      __builder8.CloseElement();

      __builder8.AddMarkupContent(393, "\n                                    ");
      __builder8.OpenElement(394, "div");
      __builder8.AddAttribute(395, "class", "sx-dcr-toolbar");
      __builder8.AddAttribute(396, "role", "toolbar");
      __builder8.AddAttribute(397, "aria-label", page.L["DeployCenterAdmin.Runners.Provisioning.Topology"]);
      __builder8.OpenComponent<SxButton>(398);
      __builder8.AddComponentParameter(399, "Importance", ButtonImportance.Secondary);
      __builder8.AddComponentParameter(400, "IconStart", "save");
      // The button is disabled if either condition holds: an operation is in progress, or the
      // model reports that the configuration cannot be saved yet.
      __builder8.AddComponentParameter(401, "Disabled", model.ProvisioningBusy || !model.CanSaveProvisioningConfiguration);
      saveTopologyHandler ??= new System.Func<Task>(SaveProvisioningConfigurationAsync);
      __builder8.AddComponentParameter(402, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(page, saveTopologyHandler));
      __builder8.AddComponentParameter(403, "AgentLabel", "Save remote runner provisioning topology");
      // The label fragment is a method on the page, not on this scope, so a new RenderFragment
      // wrapper is created each render.
      __builder8.AddAttribute(404, "ChildContent", new RenderFragment(page.BuildSaveTopologyLabel));
      __builder8.CloseComponent();
      __builder8.CloseElement();

      __builder8.AddMarkupContent(406, "\n                                    ");
      __builder8.OpenElement(407, "div");
      __builder8.AddAttribute(408, "class", "sx-dcr-provision-grid");
      __builder8.OpenComponent<SxInput>(409);
      __builder8.AddComponentParameter(410, "Value", model.ProvisioningEngineBaseUrl);
      engineBaseUrlHandler ??= new System.Action<string>(OnEngineBaseUrlChanged);
      __builder8.AddComponentParameter(411, "ValueChanged", EventCallback.Factory.Create<string>(page, engineBaseUrlHandler));
      __builder8.AddComponentParameter(412, "Immediate", true);
      __builder8.AddComponentParameter(413, "Placeholder", "https://admin.example.net");
      __builder8.AddComponentParameter(414, "AriaLabel", page.L["DeployCenterAdmin.Runners.Provisioning.EngineBaseUrl"]);
      __builder8.CloseComponent();
      __builder8.AddMarkupContent(415, "\n                                        ");
      __builder8.OpenComponent<SxInput>(416);
      __builder8.AddComponentParameter(417, "Value", model.ProvisioningHostBaseUrl);
      hostBaseUrlHandler ??= new System.Action<string>(OnHostBaseUrlChanged);
      __builder8.AddComponentParameter(418, "ValueChanged", EventCallback.Factory.Create<string>(page, hostBaseUrlHandler));
      __builder8.AddComponentParameter(419, "Immediate", true);
      __builder8.AddComponentParameter(420, "Placeholder", "https://admin.example.net");
      __builder8.AddComponentParameter(421, "AriaLabel", page.L["DeployCenterAdmin.Runners.Provisioning.HostBaseUrl"]);
      __builder8.CloseComponent();
      __builder8.CloseElement();

      __builder8.AddMarkupContent(422, "\n                                    ");
      __builder8.OpenElement(423, "div");
      __builder8.AddAttribute(424, "class", "sx-dcr-provision-run-targets");
      __builder8.OpenComponent<SxTypography>(425);
      __builder8.AddComponentParameter(426, "Variant", TypographyVariant.Label);
      __builder8.AddAttribute(427, "ChildContent", new RenderFragment(page.BuildRunTargetsLabel));
      __builder8.CloseComponent();
      __builder8.AddMarkupContent(429, "\n                                        ");
      __builder8.OpenComponent<SxListbox<string>>(430);
      __builder8.AddComponentParameter(431, "Multiple", true);
      __builder8.AddComponentParameter(432, "Class", "sx-dcr-acl-list");
      // Items come from three chained steps: the runner name of each target, blanks dropped by
      // IsNotBlank, then SelectName on what remains. The visible text for each item comes
      // separately from SelectDisplayName.
      __builder8.AddComponentParameter(433, "Items", model.ProvisioningTargets.Select(Lambdas.Instance.SelectRunnerName).Where(Lambdas.Instance.IsNotBlank).Select(Lambdas.Instance.SelectName));
      __builder8.AddComponentParameter(434, "LabelSelector", new System.Func<string, string>(Lambdas.Instance.SelectDisplayName));
      __builder8.AddComponentParameter(435, "SelectedOptions", model.ProvisioningRunTargetNames);
      runTargetNamesHandler ??= new System.Action<IEnumerable<string>>(OnRunTargetNamesChanged);
      __builder8.AddComponentParameter(436, "SelectedOptionsChanged", EventCallback.Factory.Create<IEnumerable<string>>(page, runTargetNamesHandler));
      __builder8.AddComponentParameter(437, "Height", "5.5rem");
      __builder8.AddComponentParameter(438, "AriaLabel", page.L["DeployCenterAdmin.Runners.Provisioning.RunTargets"]);
      __builder8.CloseComponent();
      __builder8.CloseElement();

      __builder8.AddMarkupContent(439, "\n\n                                    ");
      __builder8.OpenComponent<SxCard>(440);
      __builder8.AddComponentParameter(441, "Flat", true);
      __builder8.AddComponentParameter(442, "NoPadding", true);
      // The card body is a cached fragment built by BuildProvisioningContent; the next sequence
      // number used here is 545.
      provisioningContent ??= new RenderFragment(BuildProvisioningContent);
      __builder8.AddAttribute(443, "ChildContent", provisioningContent);
      __builder8.CloseComponent();

      __builder8.AddMarkupContent(545, "\n\n                                    ");
      __builder8.OpenElement(546, "div");
      __builder8.AddAttribute(547, "class", "sx-dcr-toolbar");
      __builder8.AddAttribute(548, "role", "toolbar");
      __builder8.AddAttribute(549, "aria-label", page.L["DeployCenterAdmin.Runners.Tabs.Provisioning"]);
      __builder8.OpenComponent<SxButton>(550);
      __builder8.AddComponentParameter(551, "Importance", ButtonImportance.Secondary);
      __builder8.AddComponentParameter(552, "IconStart", "list-check");
      __builder8.AddComponentParameter(553, "Disabled", model.ProvisioningBusy || !model.CanProvisionTargets);
      // Building the plan and running provisioning share the same enable rule, busy or
      // CanProvisionTargets, so both unlock together.
      buildPlanHandler ??= new System.Func<Task>(BuildProvisioningPlanAsync);
      __builder8.AddComponentParameter(554, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(page, buildPlanHandler));
      __builder8.AddComponentParameter(555, "AgentLabel", "Build the Parallels VM runner provisioning plan");
      __builder8.AddAttribute(556, "ChildContent", new RenderFragment(page.BuildPlanLabel));
      __builder8.CloseComponent();
      __builder8.AddMarkupContent(558, "\n                                        ");
      __builder8.OpenComponent<SxButton>(559);
      __builder8.AddComponentParameter(560, "Importance", ButtonImportance.Primary);
      __builder8.AddComponentParameter(561, "IconStart", "rocket");
      __builder8.AddComponentParameter(562, "Disabled", model.ProvisioningBusy || !model.CanProvisionTargets);
      // Unlike the other buttons, this one calls page.RequestProvisioning directly, through a new
      // Action created on each render rather than a cached handler.
      __builder8.AddComponentParameter(563, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(page, new System.Action(page.RequestProvisioning)));
      __builder8.AddComponentParameter(564, "AgentLabel", "Run Parallels VM runner provisioning");
      __builder8.AddAttribute(565, "ChildContent", new RenderFragment(page.BuildRunLabel));
      __builder8.CloseComponent();
      __builder8.AddMarkupContent(567, "\n                                        ");
      __builder8.OpenElement(568, "div");
      __builder8.AddAttribute(569, "class", "sx-dcr-toolbar-end");
      // The progress ring appears only while the model is busy; it sits in the same end-aligned
      // box as the status badge.
      if (model.ProvisioningBusy)
      {
        __builder8.OpenComponent<SxProgressRing>(570);
        __builder8.AddComponentParameter(571, "Size", "ControlSize.Small");
        __builder8.CloseComponent();
      }
      // The operation is read once into a local, so the null check and the later reads of Status
      // and Id all use the same object.
      DeployCenterRunnerProvisioningOperation operation = model.ProvisioningOperation;
      if (operation != null)
      {
        __builder8.OpenComponent<SxBadge>(572);
        // The badge colour comes from ProvisioningStatusAppearance and its text from a localized
        // string formatted with the same status.
        __builder8.AddComponentParameter(573, "Appearance", ProvisioningStatusAppearance(operation.Status));
        __builder8.AddComponentParameter(574, "Content", page.L["DeployCenterAdmin.Runners.Provisioning.OperationStatus", operation.Status]);
        __builder8.CloseComponent();
        __builder8.AddMarkupContent(575, "\n                                                ");
        __builder8.OpenElement(576, "span");
        __builder8.AddAttribute(577, "class", "sx-dcr-mono");
        __builder8.AddAttribute(578, "title", operation.Id);
        // The full id goes into the tooltip; the visible text is its first 8 characters. For a
        // Guid, the "N" format gives 32 hex digits without hyphens, so an id formatted as
        // 1f0c2a9b... shows 1f0c2a9b.
        __builder8.AddContent(579, operation.Id.ToString("N").Substring(0, 8));
        __builder8.CloseElement();
      }
      __builder8.CloseElement();
      __builder8.CloseElement();

      // The error bar is added only when the model holds an error; its body is another cached
      // fragment.
      if (model.ProvisioningError != null)
      {
        __builder8.OpenComponent<SxMessageBar>(580);
        __builder8.AddComponentParameter(581, "Intent", MessageIntent.Error);
        provisioningFooter ??= new RenderFragment(BuildProvisioningFooter);
        __builder8.AddAttribute(582, "ChildContent", provisioningFooter);
        __builder8.CloseComponent();
      }

      // The plan must be stored on details before the card renders, because BuildPlan reads
      // details.plan when the framework runs the fragment.
      details.plan = model.ProvisioningPlan;
      if (details.plan != null)
      {
        __builder8.OpenComponent<SxCard>(584);
        __builder8.AddComponentParameter(585, "Flat", true);
        __builder8.AddAttribute(586, "ChildContent", new RenderFragment(details.BuildPlan));
        __builder8.CloseComponent();
      }

      details.result = model.ProvisioningResult;
      if (details.result != null)
      {
        __builder8.OpenComponent<SxMessageBar>(618);
        // The bar is Success only if every result target passes IsOnline; All returns true for an
        // empty list, so a result with zero targets also shows Success.
        __builder8.AddComponentParameter(619, "Intent", details.result.Targets.All(Lambdas.Instance.IsOnline) ? MessageIntent.Success : MessageIntent.Warning);
        __builder8.AddAttribute(620, "ChildContent", new RenderFragment(details.BuildTokenTails));
        __builder8.CloseComponent();
        __builder8.AddMarkupContent(622, "\n                                        ");
        __builder8.OpenComponent<SxCard>(623);
        __builder8.AddComponentParameter(624, "Flat", true);
        __builder8.AddComponentParameter(625, "NoPadding", true);
        __builder8.AddAttribute(626, "ChildContent", new RenderFragment(details.BuildResult));
        __builder8.CloseComponent();
      }
    }

    /// <summary>
    /// Null from the input is stored as an empty string, so the model never holds null for this
    /// field.
    /// </summary>
    internal void OnRemoteProvisionerNameChanged(string v)
    {
      model.ProvisioningRemoteProvisionerName = v ?? "";
    }

    /// <summary>
    /// The raw selection is handed to the model's setter rather than assigned, leaving any
    /// filtering or copying to the model.
    /// </summary>
    internal void OnAllowedVmNamesChanged(IEnumerable<string> v)
    {
      model.SetProvisioningAllowedVmNames(v);
    }

    /// <summary>
    /// Awaits the model's save. Because the EventCallback was created with page as receiver, the
    /// page re-renders once the task finishes.
    /// </summary>
    internal async Task SaveProvisioningConfigurationAsync()
    {
      await model.SaveProvisioningConfigurationAsync();
    }

    /// <summary>
    /// Same null-to-empty rule as the provisioner name.
    /// </summary>
    internal void OnEngineBaseUrlChanged(string v)
    {
      model.ProvisioningEngineBaseUrl = v ?? "";
    }

    /// <summary>
    /// Same null-to-empty rule, applied to the host base URL.
    /// </summary>
    internal void OnHostBaseUrlChanged(string v)
    {
      model.ProvisioningHostBaseUrl = v ?? "";
    }

    /// <summary>
    /// Like the VM names, the run-target selection goes through a model setter, not a direct
    /// assignment.
    /// </summary>
    internal void OnRunTargetNamesChanged(IEnumerable<string> v)
    {
      model.SetProvisioningRunTargetNames(v);
    }
  }
}
