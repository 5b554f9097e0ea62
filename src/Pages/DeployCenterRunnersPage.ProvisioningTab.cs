/*
 * Renders the provisioning tab of the runners admin page by building render trees by hand from a
 * DeployCenterRunnersPageModel. ProvisioningContent emits one row per provisioning target, and its
 * input callbacks write edits straight back onto that target object; numeric input that fails
 * validation keeps the previous value. Each row's create button first narrows the model's run
 * targets to that row's runner and then calls RequestProvisioning. ActionActivator builds the
 * toolbar's icon buttons from the model's per-action class and CanRun state. Drawer closing goes
 * through the model's CloseDrawer, which is given the toolbar busy flag, and a warning is shown
 * when the close is refused.
 */
using System.Globalization;

using BrinoRex.Blazor.CoreUI.Navigation.Menus;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;

using Action = BrinoRex.DeployCenter.Admin.Pages.DeployCenterRunnersPageModel.Action;

namespace BrinoRex.DeployCenter.Admin.Pages;

public partial class DeployCenterRunnersPage : LocalizedComponentBase
{
    /// <summary>
    /// Busy flag for toolbar work; HandleDrawerCloseGuarded passes it to the model's CloseDrawer so
    /// the model can refuse a close while work is running.
    /// </summary>
    private bool m_IsToolbarBusy;
    /// <summary>
    /// Null until the Model setter runs; ActionActivator, BuildProvisioningPlanAsync and
    /// ProvisioningFooter each check for null before using it.
    /// </summary>
    private DeployCenterRunnersPageModel? m_Model;

    /// <summary>
    /// Write-only, so code in this class reads the model through m_Model and must handle null.
    /// </summary>
    private DeployCenterRunnersPageModel Model
    {
        set => m_Model = value;
    }

    /// <summary>
    /// Moves the size up one step: Small gives Medium, Medium gives Large, and any other value,
    /// Large included, gives XLarge.
    /// </summary>
    private static ControlSize MetricBarHeight(ControlSize size) => size switch
    {
        ControlSize.Small => ControlSize.Medium,
        ControlSize.Medium => ControlSize.Large,
        _ => ControlSize.XLarge
    };

    /// <summary>
    /// Uses the same one-step-up mapping as MetricBarHeight, so both heights match for any given
    /// size.
    /// </summary>
    private static ControlSize MetricItemHeight(ControlSize size) => size switch
    {
        ControlSize.Small => ControlSize.Medium,
        ControlSize.Medium => ControlSize.Large,
        _ => ControlSize.XLarge
    };

    /// <summary>
    /// Returns the opposite side: Top gives Bottom, Left gives Right, Right gives Left, and any
    /// other value, such as Bottom, gives Top.
    /// </summary>
    private static TooltipPosition ActionTooltipPosition(TooltipPosition position) => position switch
    {
        TooltipPosition.Top => TooltipPosition.Bottom,
        TooltipPosition.Left => TooltipPosition.Right,
        TooltipPosition.Right => TooltipPosition.Left,
        _ => TooltipPosition.Top
    };

    /// <summary>
    /// While m_Model is null this returns a localized loading text. Otherwise it returns a span
    /// wrapping a subtle small icon button that is labelled, tooltipped and wired to Click for the
    /// given action. The null check runs when the fragment is built, not when it renders.
    /// </summary>
    private RenderFragment ActionActivator(string icon, Action action, string label)
    {
        if (m_Model == null)
            return builder => builder.AddContent(0, L["DeployCenterAdmin.UiText.Loading"]);

        return builder =>
        {
            builder.OpenElement(1, "span");
            // The fixed sx-dcr-action class is combined with the model's per-action class, so
            // styling can follow the action's state.
            builder.AddAttribute(2, "class", $"sx-dcr-action {m_Model.ActionClass(action)}");
            builder.OpenComponent<SxIconButton>(3);
            builder.AddComponentParameter(4, nameof(SxIconButton.Appearance), ButtonAppearance.Subtle);
            builder.AddComponentParameter(5, nameof(SxIconButton.Size), ControlSize.Small);
            builder.AddComponentParameter(6, nameof(SxIconButton.AriaLabel), label);
            builder.AddComponentParameter(7, nameof(SxIconButton.Click), Click(action));
            // Disabled follows the toolbar busy state while Enabled follows the model's CanRun, so
            // the busy state and the per-action permission reach the button as separate inputs.
            builder.AddComponentParameter(8, nameof(SxIconButton.Disabled), IsToolbarBusy);
            builder.AddComponentParameter(9, nameof(SxIconButton.Enabled), m_Model.CanRun(action));
            builder.AddComponentParameter(10, nameof(SxIconButton.ShowTooltip), true);
            builder.AddComponentParameter(11, nameof(SxIconButton.TooltipText), label);
            // ActionTooltipPosition turns Top into Bottom, so action tooltips open below the
            // button.
            builder.AddComponentParameter(12, nameof(SxIconButton.TooltipPosition), ActionTooltipPosition(TooltipPosition.Top));
            // The icon content is a separate fragment with its own builder, so its sequence
            // numbers start again at zero.
            builder.AddComponentParameter(13, nameof(SxIconButton.Content), (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<SxIcon>(0);
                itemBuilder.AddComponentParameter(1, nameof(SxIcon.Symbol), icon);
                itemBuilder.AddComponentParameter(2, nameof(SxIcon.Kind), IconKind.Regular);
                itemBuilder.AddComponentParameter(3, nameof(SxIcon.Size), ControlSize.Medium);
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        };
    }

    /// <summary>
    /// Row structure is: the row div, then an inner div with the name, the VM and OS facts, four
    /// capacity inputs, and either the pipeline scope listbox or an empty notice. The row ends with
    /// a right-aligned create button. The loop reuses the same sequence numbers on every pass, so
    /// rows are told apart by their keys.
    /// </summary>
    private RenderFragment ProvisioningContent(DeployCenterRunnersPageModel model)
    {
        return builder =>
        {
            builder.OpenElement(444, "div");
            builder.AddAttribute(445, "class", "sx-dcr-provision-list");
            builder.AddAttribute(446, "role", "list");
            builder.AddAttribute(447, "aria-label", L["DeployCenterAdmin.Runners.Provisioning.Targets"]);

            foreach (var item in model.ProvisioningTargets)
            {
                // The input and button callbacks below capture target, so each row's edits go to
                // its own target object.
                var target = item;
                builder.OpenElement(448, "div");
                builder.AddAttribute(449, "class", "sx-dcr-provision-row");
                builder.AddAttribute(450, "role", "listitem");
                // Keys rows by runner name so Blazor matches rows across renders. Runner names
                // must be unique among the targets, because Blazor rejects duplicate sibling keys.
                builder.SetKey(target.RunnerName);
                builder.OpenElement(451, "div");
                builder.OpenElement(452, "span");
                builder.AddAttribute(453, "class", "sx-dcr-name");
                builder.AddContent(454, target.RunnerName);
                builder.CloseElement();
                // Whitespace markup between sibling elements keeps the text spacing between the
                // inline spans.
                builder.AddMarkupContent(455, "\n                                                        ");
                builder.OpenElement(456, "div");
                builder.AddAttribute(457, "class", "sx-dcr-meta");
                builder.OpenElement(458, "span");
                builder.AddAttribute(459, "class", "sx-dcr-fact");
                builder.OpenElement(460, "span");
                builder.AddAttribute(461, "class", "sx-dcr-fact-label");
                builder.AddContent(462, L["DeployCenterAdmin.Runners.Provisioning.Vm"]);
                builder.CloseElement();
                builder.AddMarkupContent(463, "\n                                                                ");
                builder.OpenElement(464, "span");
                builder.AddAttribute(465, "class", "sx-dcr-mono");
                builder.AddContent(466, target.VmName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(467, "\n                                                            ");
                builder.OpenElement(468, "span");
                builder.AddAttribute(469, "class", "sx-dcr-fact");
                builder.OpenElement(470, "span");
                builder.AddAttribute(471, "class", "sx-dcr-fact-label");
                builder.AddContent(472, L["DeployCenterAdmin.Runners.Provisioning.OS"]);
                builder.CloseElement();
                builder.AddMarkupContent(473, "\n                                                                ");
                builder.OpenElement(474, "span");
                builder.AddAttribute(475, "class", "sx-dcr-mono");
                builder.AddContent(476, target.OperatingSystem);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(477, "\n                                                        ");
                builder.OpenElement(478, "div");
                builder.AddAttribute(479, "class", "sx-dcr-provision-capacity");
                builder.OpenComponent<SxInput>(480);
                // A null guest user is shown as an empty field; edits go through Trim before they
                // are stored.
                builder.AddComponentParameter(481, nameof(SxInput.Value), target.GuestUser ?? "");
                // Immediate makes every keystroke fire ValueChanged, so the target is updated
                // while the user types.
                builder.AddComponentParameter(482, nameof(SxInput.ValueChanged), EventCallback.Factory.Create<string>(this, value => target.GuestUser = Trim(value)));
                builder.AddComponentParameter(483, nameof(SxInput.Immediate), true);
                builder.AddComponentParameter(484, nameof(SxInput.Label), L["DeployCenterAdmin.Runners.Provisioning.GuestUser"]);
                builder.AddComponentParameter(485, nameof(SxInput.AriaLabel), L["DeployCenterAdmin.Runners.Provisioning.GuestUser"] + ": " + target.RunnerName);
                builder.CloseComponent();
                builder.AddMarkupContent(486, "\n                                                            ");
                builder.OpenComponent<SxInput>(487);
                builder.AddComponentParameter(488, nameof(SxInput.Type), TextFieldType.Number);
                builder.AddComponentParameter(489, nameof(SxInput.Value), target.VmCpuCount.ToString(CultureInfo.InvariantCulture));
                // Only a parsed integer above zero is stored. For example, "8" sets 8, while "0",
                // "-2" or "abc" leave the previous count, say 4, unchanged.
                builder.AddComponentParameter(490, nameof(SxInput.ValueChanged), EventCallback.Factory.Create<string>(this, value => target.VmCpuCount = int.TryParse(value, out var n) && n > 0 ? n : target.VmCpuCount));
                builder.AddComponentParameter(491, nameof(SxInput.Immediate), true);
                builder.AddComponentParameter(492, nameof(SxInput.Label), L["DeployCenterAdmin.Runners.Provisioning.VmCpuCount"]);
                builder.AddComponentParameter(493, nameof(SxInput.AriaLabel), L["DeployCenterAdmin.Runners.Provisioning.VmCpuCount"] + ": " + target.RunnerName);
                builder.CloseComponent();
                builder.AddMarkupContent(494, "\n                                                            ");
                builder.OpenComponent<SxInput>(495);
                builder.AddComponentParameter(496, nameof(SxInput.Type), TextFieldType.Number);
                builder.AddComponentParameter(497, nameof(SxInput.Value), target.BuildMaxCpu.ToString(CultureInfo.InvariantCulture));
                // NormalizeBuildMaxCpu receives the CPU count current at edit time. A later change
                // to VmCpuCount does not re-run it, so the two values are only checked against
                // each other when this field is edited.
                builder.AddComponentParameter(498, nameof(SxInput.ValueChanged), EventCallback.Factory.Create<string>(this, value => target.BuildMaxCpu = NormalizeBuildMaxCpu(target.VmCpuCount, value)));
                builder.AddComponentParameter(499, nameof(SxInput.Immediate), true);
                builder.AddComponentParameter(500, nameof(SxInput.Label), L["DeployCenterAdmin.Runners.Provisioning.BuildMaxCpu"]);
                builder.AddComponentParameter(501, nameof(SxInput.AriaLabel), L["DeployCenterAdmin.Runners.Provisioning.BuildMaxCpu"] + ": " + target.RunnerName);
                builder.CloseComponent();
                builder.AddMarkupContent(502, "\n                                                            ");
                builder.OpenComponent<SxInput>(503);
                builder.AddComponentParameter(504, nameof(SxInput.Type), TextFieldType.Number);
                builder.AddComponentParameter(505, nameof(SxInput.Value), target.VmMemoryMiB.ToString(CultureInfo.InvariantCulture));
                // Memory below 1024 MiB or non-numeric text is ignored: "512" keeps the old value,
                // while "2048" is stored.
                builder.AddComponentParameter(506, nameof(SxInput.ValueChanged), EventCallback.Factory.Create<string>(this, value => target.VmMemoryMiB = int.TryParse(value, out var n) && n >= 1024 ? n : target.VmMemoryMiB));
                builder.AddComponentParameter(507, nameof(SxInput.Immediate), true);
                builder.AddComponentParameter(508, nameof(SxInput.Label), L["DeployCenterAdmin.Runners.Provisioning.VmMemoryMiB"]);
                builder.AddComponentParameter(509, nameof(SxInput.AriaLabel), L["DeployCenterAdmin.Runners.Provisioning.VmMemoryMiB"] + ": " + target.RunnerName);
                builder.CloseComponent();
                builder.CloseElement();

                // With no pipelines, a danger-coloured caption replaces the listbox, so no
                // pipeline scope can be chosen for this target.
                if (model.Pipelines.Count == 0)
                {
                    builder.OpenComponent<SxTypography>(510);
                    builder.AddComponentParameter(511, nameof(SxTypography.Variant), TypographyVariant.Caption);
                    builder.AddComponentParameter(512, nameof(SxTypography.Style), "color: var(--sx-colorStatusDangerForeground1);");
                    builder.AddAttribute(513, nameof(SxTypography.ChildContent), (RenderFragment)(typographyBuilder => typographyBuilder.AddContent(514, L["DeployCenterAdmin.Runners.Provisioning.Pipelines.Empty"])));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<SxListbox<Guid>>(515);
                    builder.AddComponentParameter(516, nameof(SxListbox<Guid>.Multiple), true);
                    builder.AddComponentParameter(517, nameof(SxListbox<Guid>.Class), "sx-dcr-acl-list");
                    // Options are pipeline ids, and the visible text for each comes from the
                    // model's PipelineName lookup.
                    builder.AddComponentParameter(518, nameof(SxListbox<Guid>.Items), model.Pipelines.Select(item => item.Id));
                    builder.AddComponentParameter(519, nameof(SxListbox<Guid>.LabelSelector), new Func<Guid, string>(id => model.PipelineName(id)));
                    // A null AllowedPipelineIds is shown as no selection.
                    builder.AddComponentParameter(520, nameof(SxListbox<Guid>.SelectedOptions), (target.AllowedPipelineIds ?? Array.Empty<Guid>()));
                    builder.AddComponentParameter(521, nameof(SxListbox<Guid>.SelectedOptionsChanged), EventCallback.Factory.Create<IEnumerable<Guid>>(this, selected =>
                    {
                        // Replaces the list with a fresh copy, and a null selection becomes an
                        // empty list, so the target never holds null after an edit.
                        target.AllowedPipelineIds = (selected ?? Enumerable.Empty<Guid>()).ToList();
                    }));
                    builder.AddComponentParameter(522, nameof(SxListbox<Guid>.Height), "7rem");
                    builder.AddComponentParameter(523, nameof(SxListbox<Guid>.AriaLabel), L["DeployCenterAdmin.Runners.Provisioning.PipelineScope"] + ": " + target.RunnerName);
                    builder.CloseComponent();
                }

                // Closes the inner div that holds the name, facts, inputs and scope, leaving the
                // button stack inside the row div.
                builder.CloseElement();
                builder.AddMarkupContent(524, "\n                                                    ");
                builder.OpenComponent<SxStack>(525);
                builder.AddComponentParameter(526, nameof(SxStack.Orientation), StackOrientation.Horizontal);
                builder.AddComponentParameter(527, nameof(SxStack.Gap), ControlSize.Medium);
                builder.AddComponentParameter(528, nameof(SxStack.HorizontalAlignment), HorizontalAlignment.End);
                builder.AddAttribute(529, nameof(SxStack.ChildContent), (RenderFragment)(stackBuilder =>
                {
                    stackBuilder.OpenComponent<SxButton>(0);
                    stackBuilder.AddComponentParameter(1, nameof(SxButton.Size), ControlSize.Medium);
                    // Sets the run targets to this single runner before calling
                    // RequestProvisioning, so the request follows this row rather than an earlier
                    // selection.
                    stackBuilder.AddComponentParameter(2, nameof(SxButton.OnClick), EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => { model.SetProvisioningRunTargetNames([target.RunnerName]); RequestProvisioning(); }));
                    stackBuilder.AddComponentParameter(3, nameof(SxButton.ChildContent), (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(4, L["DeployCenterAdmin.UiText.CreateRunner"])));
                    stackBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        };
    }

    /// <summary>
    /// Does nothing without a model; otherwise it asks the model for a provisioning plan, passing
    /// null for both arguments.
    /// </summary>
    private async Task BuildProvisioningPlanAsync()
    {
        if (m_Model == null)
            return;
        await m_Model.BuildRunnerProvisioningPlanAsync(null, null);
    }

    private RenderFragment ProvisioningFooter()
    {
        // Shows the model's provisioning error text; when the model or the error is null nothing
        // visible is rendered.
        return builder => builder.AddContent(583, m_Model?.ProvisioningError);
    }

    /// <summary>
    /// Only a change to closed is acted on; an open notification is ignored.
    /// </summary>
    private void HandleDrawerOpenChanged(DeployCenterRunnersPageModel model, bool open)
    {
        if (!open)
            HandleDrawerClose(model);
    }

    /// <summary>
    /// A name is valid only when it is not null or whitespace and its trimmed form matches
    /// RunnerProvisioningNameRegex, so surrounding spaces alone do not fail the check.
    /// </summary>
    private static bool IsValidRunnerProvisioningName(string? value)
        => !string.IsNullOrWhiteSpace(value) && RunnerProvisioningNameRegex.IsMatch(value.Trim());

    /// <summary>
    /// CloseDrawer reports whether the drawer actually closed. On success the page re-renders;
    /// otherwise a warning is shown that appends the model's ClosePrompt. No warning is shown when
    /// UI is null.
    /// </summary>
    private void HandleDrawerCloseGuarded(DeployCenterRunnersPageModel model)
    {
        if (model.CloseDrawer(m_IsToolbarBusy))
        {
            StateHasChanged();
            return;
        }

        UI?.Add(this, $"{L["DeployCenterAdmin.UiText.DrawerCloseBlocked"]} {model.ClosePrompt}", NotificationState.Warning);
    }
}
