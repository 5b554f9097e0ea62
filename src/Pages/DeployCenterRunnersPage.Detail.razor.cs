/*
 * Builds the runner detail drawer by hand with RenderTreeBuilder. When the page model has a
 * selected runner, it emits a header (name, kind badges, status, close button), then facts,
 * performance figures, capabilities, the pipeline access list, active jobs and a footer of
 * lifecycle buttons; with no selection it emits nothing. Data is read from the shared model field
 * and the selected runner. User actions go back through it: listbox changes go to
 * model.SetAclDraft, Save goes to model.SaveAclAsync, and close, disable, enable, revoke and
 * delete go to page methods. The Save and lifecycle buttons are disabled while model.Loading is
 * true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// Runner administration: fleet health overview plus per-runner
/// identity/status, pipeline access control and lifecycle actions.
/// </summary>
public partial class DeployCenterRunnersPage : LocalizedComponentBase
{
    /// <summary>
    /// Renders the right-hand runner detail drawer.
    /// </summary>
    private void RenderDetail(RenderTreeBuilder builder)
    {
        // The runner is read once into a local so that every fragment and click handler built
        // below refers to the runner that was selected during this render, even if the model's
        // selection changes before a click is handled.
        var selected = model.SelectedRunner;
        // Only this branch emits frames, so a null selection leaves the drawer empty and skips
        // every section below.
        if (selected is not null)
        {
            // The outer content container; it is closed by the last CloseElement at the end of the
            // branch, after the footer.
            builder.OpenElement(672, "div");
            builder.AddAttribute(673, "class", "sx-dcr-drawer-content");

            // The header row holds two children: the title block (name, badges, status) and the
            // icon-only close button.
            builder.OpenElement(674, "div");
            builder.AddAttribute(675, "class", "sx-dcr-drawer-header");
            builder.OpenElement(676, "div");
            builder.AddAttribute(677, "class", "sx-dcr-drawer-title");
            // A tabindex of -1 makes the title block focusable from script but keeps it out of the
            // Tab key order.
            builder.AddAttribute(678, "tabindex", "-1");
            // The captured reference is stored in _drawerHeading and replaced on every render that
            // emits this element. While no runner is selected, the element is not rendered at all.
            builder.AddElementReferenceCapture(679, element => _drawerHeading = element);
            builder.OpenComponent<SxTypography>(680);
            builder.AddComponentParameter(681, "Variant", TypographyVariant.Subtitle1);
            // The fragment captures the selected runner and writes its Name as text content, which
            // Blazor HTML-encodes.
            builder.AddComponentParameter(682, "ChildContent", (RenderFragment)(content => content.AddContent(683, selected.Name)));
            builder.CloseComponent();
            // The Embedded and Provisioner checks are independent, so a runner can show neither
            // badge, one, or both; Embedded is filled and Provisioner is outlined so the two stay
            // distinct when both appear.
            if (DeployCenterRunnersPageModel.IsEmbedded(selected))
            {
                builder.OpenComponent<SxBadge>(684);
                builder.AddComponentParameter(685, "Appearance", BadgeAppearance.Filled);
                // The localized value is converted with ToString because the badge Content
                // parameter takes a plain string, while AddContent elsewhere accepts the localized
                // value directly.
                builder.AddComponentParameter(686, "Content", L["DeployCenterAdmin.Runners.Embedded"].ToString());
                builder.CloseComponent();
            }
            if (DeployCenterRunnersPageModel.IsProvisioner(selected))
            {
                builder.OpenComponent<SxBadge>(687);
                builder.AddComponentParameter(688, "Appearance", BadgeAppearance.Outline);
                builder.AddComponentParameter(689, "Content", L["DeployCenterAdmin.Runners.Provisioner"].ToString());
                builder.CloseComponent();
            }
            // Whatever StatusBadge returns for this runner is added as content inside the title
            // block, after any badges.
            builder.AddContent(690, StatusBadge(selected));
            builder.CloseElement();
            // Markup "\n" frames add the whitespace text node that Razor markup would keep between
            // sibling elements, so inline items keep their spacing.
            builder.AddMarkupContent(691, "\n");
            builder.OpenComponent<SxButton>(692);
            builder.AddComponentParameter(693, "Appearance", ButtonAppearance.Subtle);
            builder.AddComponentParameter(694, "IconStart", "xmark");
            builder.AddComponentParameter(695, "IconOnly", true);
            // The same localized text serves as both tooltip and accessible name, because an
            // icon-only button has no visible label.
            builder.AddComponentParameter(696, "Title", L["DeployCenterAdmin.Runners.Detail.Close"].ToString());
            builder.AddComponentParameter(697, "AriaLabel", L["DeployCenterAdmin.Runners.Detail.Close"].ToString());
            // The lambda reads the model field when it is clicked, not when it is rendered; the
            // callback is created with this page as receiver so the page re-renders after the
            // handler runs.
            builder.AddComponentParameter(698, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => HandleDrawerClose(model))));
            // AgentLabel is a fixed English string, unlike the localized Title and AriaLabel.
            builder.AddComponentParameter(699, "AgentLabel", "Close the runner detail drawer");
            builder.CloseComponent();
            builder.CloseElement();

            // A null, empty or whitespace-only description renders nothing, not an empty
            // paragraph.
            if (!string.IsNullOrWhiteSpace(selected.Description))
            {
                builder.OpenComponent<SxTypography>(700);
                builder.AddComponentParameter(701, "Variant", TypographyVariant.Body1);
                builder.AddComponentParameter(702, "ChildContent", (RenderFragment)(content => content.AddContent(703, selected.Description)));
                builder.CloseComponent();
            }

            // The facts row has four label and value pairs: version, registration time, last-seen
            // time and slot usage.
            builder.OpenElement(704, "div");
            builder.AddAttribute(705, "class", "sx-dcr-drawer-facts");
            builder.OpenElement(706, "span");
            builder.AddAttribute(707, "class", "sx-dcr-fact");
            builder.OpenElement(708, "span");
            builder.AddAttribute(709, "class", "sx-dcr-fact-label");
            builder.AddContent(710, L["DeployCenterAdmin.Runners.Version"]);
            builder.CloseElement();
            builder.AddMarkupContent(711, "\n");
            builder.OpenElement(712, "span");
            builder.AddAttribute(713, "class", "sx-dcr-mono");
            // Null or empty versions show an em dash; a whitespace-only version passes this test
            // and is shown as is.
            builder.AddContent(714, string.IsNullOrEmpty(selected.Version) ? "—" : selected.Version);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(715, "\n");
            builder.OpenElement(716, "span");
            builder.AddAttribute(717, "class", "sx-dcr-fact");
            builder.OpenElement(718, "span");
            builder.AddAttribute(719, "class", "sx-dcr-fact-label");
            builder.AddContent(720, L["DeployCenterAdmin.Runners.Detail.Registered"]);
            builder.CloseElement();
            builder.AddMarkupContent(721, "\n");
            builder.OpenComponent<SxFriendlyTime>(722);
            // RegisteredAt and LastSeenAt are passed to SxFriendlyTime, which decides how to
            // present them.
            builder.AddComponentParameter(723, "Value", (object)selected.RegisteredAt);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(724, "\n");
            builder.OpenElement(725, "span");
            builder.AddAttribute(726, "class", "sx-dcr-fact");
            builder.OpenElement(727, "span");
            builder.AddAttribute(728, "class", "sx-dcr-fact-label");
            builder.AddContent(729, L["DeployCenterAdmin.Runners.LastSeen"]);
            builder.CloseElement();
            builder.AddMarkupContent(730, "\n");
            builder.OpenComponent<SxFriendlyTime>(731);
            builder.AddComponentParameter(732, "Value", (object)selected.LastSeenAt);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(733, "\n");
            builder.OpenElement(734, "span");
            builder.AddAttribute(735, "class", "sx-dcr-fact");
            builder.OpenElement(736, "span");
            builder.AddAttribute(737, "class", "sx-dcr-fact-label");
            builder.AddContent(738, L["DeployCenterAdmin.Runners.Slots"]);
            builder.CloseElement();
            builder.AddMarkupContent(739, "\n");
            builder.OpenElement(740, "span");
            builder.AddAttribute(741, "class", "sx-dcr-mono");
            // Slot usage is written as three text frames: the active job count, a slash, and the
            // slot total. For example, two active jobs on a runner with 4 slots reads "2/4". No
            // check keeps the count at or below the total.
            builder.AddContent(742, selected.ActiveJobs.Count);
            builder.AddContent(743, "/");
            builder.AddContent(744, selected.Slots);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(745, "\n\n");

            // ---- Performance -------------------------------------------------
            // The CPU/memory/disk the deployer worker itself holds. A value of
            // null means "this runner does not report it", which is rendered as
            // an explicit unavailable note rather than as zero.
            builder.OpenComponent<SxTypography>(746);
            builder.AddComponentParameter(747, "Variant", TypographyVariant.Subtitle2);
            builder.AddComponentParameter(748, "ChildContent", (RenderFragment)(content => content.AddContent(749, L["DeployCenterAdmin.Runners.Performance.Title"])));
            builder.CloseComponent();
            // A null Performance selects the unavailable note; otherwise all three metric items
            // and both notes are rendered together.
            var performance = selected.Performance;
            if (performance is null)
            {
                builder.OpenComponent<SxTypography>(750);
                builder.AddComponentParameter(751, "Variant", TypographyVariant.Body2);
                builder.AddComponentParameter(752, "Style", "color: var(--sx-colorNeutralForeground3);");
                builder.AddComponentParameter(753, "ChildContent", (RenderFragment)(content => content.AddContent(754, L["DeployCenterAdmin.Runners.Performance.Unavailable"])));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(755, "div");
                builder.AddAttribute(756, "class", "sx-dcr-performance");
                // The container gets the section title as its accessible name, so the
                // icon-and-number group is announced as one labelled region.
                builder.AddAttribute(757, "aria-label", L["DeployCenterAdmin.Runners.Performance.Title"].ToString());

                builder.OpenElement(758, "span");
                builder.AddAttribute(759, "class", "sx-dcr-performance-item");
                builder.OpenComponent<SxIcon>(760);
                builder.AddComponentParameter(761, "Name", "microchip");
                builder.AddComponentParameter(762, "Size", IconSize.Medium);
                builder.CloseComponent();
                builder.AddMarkupContent(763, "\n");
                builder.OpenElement(764, "span");
                builder.OpenElement(765, "span");
                builder.AddAttribute(766, "class", "sx-dcr-fact-label");
                builder.AddContent(767, L["DeployCenterAdmin.Runners.Performance.WorkloadCpu"]);
                builder.CloseElement();
                builder.AddMarkupContent(768, "\n");
                builder.OpenElement(769, "strong");
                builder.AddAttribute(770, "class", "sx-dcr-mono");
                // FormatPercent turns the process CPU figure into display text; the processor
                // count is shown beside it in a note so the percentage can be read against the
                // cores available.
                builder.AddContent(771, FormatPercent(performance.ProcessCpuPercent));
                builder.CloseElement();
                builder.AddMarkupContent(772, "\n");
                builder.OpenElement(773, "span");
                builder.AddAttribute(774, "class", "sx-dcr-performance-note");
                // The indexer with an argument inserts ProcessorCount into the localized Cores
                // format string.
                builder.AddContent(775, L["DeployCenterAdmin.Runners.Performance.Cores", performance.ProcessorCount]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(776, "\n");

                builder.OpenElement(777, "span");
                builder.AddAttribute(778, "class", "sx-dcr-performance-item");
                builder.OpenComponent<SxIcon>(779);
                builder.AddComponentParameter(780, "Name", "memory");
                builder.AddComponentParameter(781, "Size", IconSize.Medium);
                builder.CloseComponent();
                builder.AddMarkupContent(782, "\n");
                builder.OpenElement(783, "span");
                builder.OpenElement(784, "span");
                builder.AddAttribute(785, "class", "sx-dcr-fact-label");
                builder.AddContent(786, L["DeployCenterAdmin.Runners.Performance.WorkloadMemory"]);
                builder.CloseElement();
                builder.AddMarkupContent(787, "\n");
                builder.OpenElement(788, "strong");
                builder.AddAttribute(789, "class", "sx-dcr-mono");
                // The worker's working set is the headline figure; the host's available memory is
                // formatted the same way and placed in the note, so both use the same units.
                builder.AddContent(790, FormatBytes(performance.WorkingSetBytes));
                builder.CloseElement();
                builder.AddMarkupContent(791, "\n");
                builder.OpenElement(792, "span");
                builder.AddAttribute(793, "class", "sx-dcr-performance-note");
                builder.AddContent(794, L["DeployCenterAdmin.Runners.Performance.Available", FormatBytes(performance.AvailableMemoryBytes)]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(795, "\n");

                builder.OpenElement(796, "span");
                builder.AddAttribute(797, "class", "sx-dcr-performance-item");
                builder.OpenComponent<SxIcon>(798);
                builder.AddComponentParameter(799, "Name", "hard-drive");
                builder.AddComponentParameter(800, "Size", IconSize.Medium);
                builder.CloseComponent();
                builder.AddMarkupContent(801, "\n");
                builder.OpenElement(802, "span");
                builder.OpenElement(803, "span");
                builder.AddAttribute(804, "class", "sx-dcr-fact-label");
                builder.AddContent(805, L["DeployCenterAdmin.Runners.Performance.Disk"]);
                builder.CloseElement();
                builder.AddMarkupContent(806, "\n");
                builder.OpenElement(807, "strong");
                builder.AddAttribute(808, "class", "sx-dcr-mono");
                // Free disk space is the headline figure and the total goes in the note, giving a
                // "free of total" reading.
                builder.AddContent(809, FormatBytes(performance.DiskFreeBytes));
                builder.CloseElement();
                builder.AddMarkupContent(810, "\n");
                builder.OpenElement(811, "span");
                builder.AddAttribute(812, "class", "sx-dcr-performance-note");
                builder.AddContent(813, L["DeployCenterAdmin.Runners.Performance.OfTotal", FormatBytes(performance.DiskTotalBytes)]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                // This extra CloseElement closes the performance container opened before the CPU
                // item; the three items above each close their own inner span and item span.
                builder.CloseElement();
                builder.AddMarkupContent(814, "\n");

                builder.OpenComponent<SxTypography>(815);
                builder.AddComponentParameter(816, "Variant", TypographyVariant.Body2);
                builder.AddComponentParameter(817, "Style", "color: var(--sx-colorNeutralForeground3);");
                builder.AddComponentParameter(818, "ChildContent", (RenderFragment)(content => content.AddContent(819, L["DeployCenterAdmin.Runners.Performance.WorkloadNote"])));
                builder.CloseComponent();
                builder.AddMarkupContent(820, "\n");
                builder.OpenComponent<SxTypography>(821);
                builder.AddComponentParameter(822, "Variant", TypographyVariant.Body2);
                builder.AddComponentParameter(823, "Style", "color: var(--sx-colorNeutralForeground3);");
                // The host summary repeats the processor count and formatted available memory
                // inside one localized sentence, next to the workload note.
                builder.AddComponentParameter(824, "ChildContent", (RenderFragment)(content => content.AddContent(825, L["DeployCenterAdmin.Runners.Performance.HostSummary", performance.ProcessorCount, FormatBytes(performance.AvailableMemoryBytes)])));
                builder.CloseComponent();
            }

            // ---- Capabilities ------------------------------------------------
            // Read-only list of the capabilities the runner reports, ordered by key.
            builder.OpenComponent<SxTypography>(829);
            builder.AddComponentParameter(830, "Variant", TypographyVariant.Subtitle2);
            builder.AddComponentParameter(831, "ChildContent", (RenderFragment)(content => content.AddContent(832, L["DeployCenterAdmin.Runners.Capabilities"])));
            builder.CloseComponent();
            // An empty capability collection shows a note, so the section heading is never left
            // with nothing under it.
            if (selected.Capabilities.Count == 0)
            {
                builder.OpenComponent<SxTypography>(833);
                builder.AddComponentParameter(834, "Variant", TypographyVariant.Body2);
                builder.AddComponentParameter(835, "Style", "color: var(--sx-colorNeutralForeground3);");
                builder.AddComponentParameter(836, "ChildContent", (RenderFragment)(content => content.AddContent(837, L["DeployCenterAdmin.Runners.Capabilities.Empty"])));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(838, "div");
                builder.AddAttribute(839, "class", "sx-dcr-cap-table");
                // Keys are sorted ordinal and case-insensitive, and OrderBy keeps equal keys in
                // source order. For example, keys "os", "Arch" and "docker" come out as Arch,
                // docker, os.
                foreach (var capability in selected.Capabilities.OrderBy(c => c.Key, StringComparer.OrdinalIgnoreCase))
                {
                    // Keys and values are emitted as alternating sibling spans with no row
                    // wrapper, so the table container's styling must pair each key with the value
                    // after it. Loop frames reuse the same sequence numbers and are not keyed, so
                    // they are matched by position when re-rendered.
                    builder.OpenElement(840, "span");
                    builder.AddAttribute(841, "class", "sx-dcr-cap-key");
                    builder.AddContent(842, capability.Key);
                    builder.CloseElement();
                    builder.AddMarkupContent(843, "\n");
                    builder.OpenElement(844, "span");
                    builder.AddAttribute(845, "class", "sx-dcr-cap-value");
                    builder.AddContent(846, capability.Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // ---- Pipeline access control --------------------------------------
            // Embedded runners show an explanation only; dedicated runners show a
            // multi-select of the pipeline catalog plus a Save button.
            // Provisioners execute no pipeline deployment steps, so access
            // control would have no effect on what they run.
            if (!DeployCenterRunnersPageModel.IsProvisioner(selected))
            {
                // The heading is shown for both embedded and dedicated runners; only the content
                // under it differs.
                builder.OpenComponent<SxTypography>(847);
                builder.AddComponentParameter(848, "Variant", TypographyVariant.Subtitle2);
                builder.AddComponentParameter(849, "ChildContent", (RenderFragment)(content => content.AddContent(850, L["DeployCenterAdmin.Runners.Acl.Title"])));
                builder.CloseComponent();
                if (DeployCenterRunnersPageModel.IsEmbedded(selected))
                {
                    builder.OpenComponent<SxTypography>(851);
                    builder.AddComponentParameter(852, "Variant", TypographyVariant.Body2);
                    builder.AddComponentParameter(853, "Class", "sx-dcr-acl-embedded");
                    builder.AddComponentParameter(854, "Style", "color: var(--sx-colorNeutralForeground3);");
                    builder.AddComponentParameter(855, "ChildContent", (RenderFragment)(content => content.AddContent(856, L["DeployCenterAdmin.Runners.Acl.EmbeddedExplanation"])));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<SxTypography>(857);
                    builder.AddComponentParameter(858, "Variant", TypographyVariant.Body2);
                    builder.AddComponentParameter(859, "Style", "color: var(--sx-colorNeutralForeground3);");
                    builder.AddComponentParameter(860, "ChildContent", (RenderFragment)(content => content.AddContent(861, L["DeployCenterAdmin.Runners.Acl.DedicatedExplanation"])));
                    builder.CloseComponent();
                    // With an empty pipeline catalog the listbox is replaced by a note, but the
                    // Notice bar and the Save button below are still rendered.
                    if (model.Pipelines.Count == 0)
                    {
                        builder.OpenComponent<SxTypography>(862);
                        builder.AddComponentParameter(863, "Variant", TypographyVariant.Body2);
                        builder.AddComponentParameter(864, "Class", "sx-dcr-acl-empty");
                        builder.AddComponentParameter(865, "Style", "color: var(--sx-colorNeutralForeground3);");
                        builder.AddComponentParameter(866, "ChildContent", (RenderFragment)(content => content.AddContent(867, L["DeployCenterAdmin.Runners.Acl.Empty"])));
                        builder.CloseComponent();
                    }
                    else
                    {
                        builder.OpenComponent<SxListbox<Guid>>(868);
                        builder.AddComponentParameter(869, "Multiple", true);
                        builder.AddComponentParameter(870, "Class", "sx-dcr-acl-list");
                        // The listbox works on pipeline ids, and labels are resolved separately.
                        builder.AddComponentParameter(871, "Items", model.Pipelines.Select(p => p.Id));
                        // Each label does a linear search of the catalog. An id with no matching
                        // pipeline, such as a draft id missing from the catalog, falls back to the
                        // Guid's string form, so it is still shown instead of failing.
                        builder.AddComponentParameter(872, "LabelSelector", new Func<Guid, string>(id => model.Pipelines.FirstOrDefault(p => p.Id == id)?.Name ?? id.ToString()));
                        // The selection is bound to the model's draft, not to the runner's saved
                        // access list; changes go through SetAclDraft, and the model's AclDirty
                        // flag enables Save.
                        builder.AddComponentParameter(873, "SelectedOptions", model.AclDraftPipelineIds);
                        builder.AddComponentParameter(874, "SelectedOptionsChanged", EventCallback.Factory.Create<IEnumerable<Guid>>(this, new Action<IEnumerable<Guid>>(ids => model.SetAclDraft(ids))));
                        builder.AddComponentParameter(875, "Height", "9rem");
                        builder.AddComponentParameter(876, "AriaLabel", L["DeployCenterAdmin.Runners.Acl.Title"].ToString());
                        builder.CloseComponent();
                    }
                    // The model's Notice is shown as a warning only in this dedicated-runner
                    // branch, between the access list and the Save button.
                    if (model.Notice is not null)
                    {
                        builder.OpenComponent<SxMessageBar>(877);
                        builder.AddComponentParameter(878, "Intent", MessageIntent.Warning);
                        builder.AddComponentParameter(879, "ChildContent", (RenderFragment)(content => content.AddContent(880, model.Notice)));
                        builder.CloseComponent();
                    }
                    builder.OpenElement(881, "div");
                    builder.AddAttribute(882, "class", "sx-dcr-acl-actions");
                    builder.OpenComponent<SxButton>(883);
                    builder.AddComponentParameter(884, "Importance", ButtonImportance.Medium);
                    builder.AddComponentParameter(885, "IconStart", "shield-halved");
                    // Save is disabled in three cases: a load is in progress, the draft matches
                    // what is saved, or the draft is empty. For example, Loading false, AclDirty
                    // true and zero selected ids still gives Disabled true, so an empty list
                    // cannot be saved from this button.
                    builder.AddComponentParameter(886, "Disabled", model.Loading || !model.AclDirty || model.AclDraftPipelineIds.Count == 0);
                    // The async lambda is awaited inside the EventCallback, so the page re-renders
                    // after SaveAclAsync finishes and shows the new Loading, AclDirty and Notice
                    // state.
                    builder.AddComponentParameter(887, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await model.SaveAclAsync()));
                    builder.AddComponentParameter(888, "AgentLabel", $"Save the pipeline access control list for runner {selected.Name}");
                    builder.AddComponentParameter(889, "ChildContent", (RenderFragment)(content => content.AddContent(890, L["DeployCenterAdmin.Runners.Acl.Save"])));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }

            // ---- Active jobs -------------------------------------------------
            // Each active row carries the pipeline's own name, not the bare job
            // execution id — the detail drawer answers "which pipelines is this
            // runner busy with?" — the id stays on the link target, so the click
            // still opens that exact deployment execution.
            builder.OpenComponent<SxTypography>(891);
            builder.AddComponentParameter(892, "Variant", TypographyVariant.Subtitle2);
            builder.AddComponentParameter(893, "ChildContent", (RenderFragment)(content => content.AddContent(894, L["DeployCenterAdmin.Runners.Detail.ActiveJobs"])));
            builder.CloseComponent();
            // An empty job list shows a note instead of an empty list container.
            if (selected.ActiveJobs.Count == 0)
            {
                builder.OpenComponent<SxTypography>(895);
                builder.AddComponentParameter(896, "Variant", TypographyVariant.Body2);
                builder.AddComponentParameter(897, "Style", "color: var(--sx-colorNeutralForeground3);");
                builder.AddComponentParameter(898, "ChildContent", (RenderFragment)(content => content.AddContent(899, L["DeployCenterAdmin.Runners.Detail.NoActiveJobs"])));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(900, "div");
                builder.AddAttribute(901, "class", "sx-dcr-jobs");
                builder.AddAttribute(902, "role", "list");
                builder.AddAttribute(903, "aria-label", L["DeployCenterAdmin.Runners.Detail.ActiveJobs"].ToString());
                foreach (var job in selected.ActiveJobs)
                {
                    // Rows show the pipeline name when it has visible text and fall back to the
                    // job name otherwise.
                    var jobDisplayName = string.IsNullOrWhiteSpace(job.PipelineName) ? job.JobName : job.PipelineName;
                    // The link jumps straight from a runner's active job into that
                    // job's execution on the deployment-executions page.
                    builder.OpenElement(904, "div");
                    builder.AddAttribute(905, "class", "sx-dcr-job");
                    builder.AddAttribute(906, "role", "listitem");
                    // Rows are keyed by JobExecutionId so Blazor matches each row to the same job
                    // when jobs start or finish between renders; Blazor throws if two siblings
                    // share a key, so these ids must be distinct within the list.
                    builder.SetKey(job.JobExecutionId);
                    builder.OpenComponent<SxAnchor>(907);
                    // The link target uses the job's ExecutionId, which is a different property
                    // from the JobExecutionId used as the row key.
                    builder.AddComponentParameter(908, "Href", $"/admin/deploycenter/deployments?executionId={job.ExecutionId}");
                    builder.AddComponentParameter(909, "IconEnd", "arrow-up-right-from-square");
                    // The accessible name adds the action to the display name, so a screen reader
                    // says where the link leads.
                    builder.AddComponentParameter(910, "AriaLabel", $"{jobDisplayName} — open the deployment execution");
                    builder.AddComponentParameter(911, "ChildContent", (RenderFragment)(content => content.AddContent(912, jobDisplayName)));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // ----------------------------------------------------------------
            // Lifecycle actions — Disable or Enable depending on the current
            // state; Revoke/Delete only outside the embedded fleet.
            // ----------------------------------------------------------------
            builder.OpenElement(918, "div");
            builder.AddAttribute(919, "class", "sx-dcr-drawer-footer");
            // Exactly one of Disable or Enable is rendered, chosen by IsEnabled. Both are disabled
            // while the model is loading.
            if (selected.IsEnabled)
            {
                builder.OpenComponent<SxButton>(920);
                builder.AddComponentParameter(921, "Importance", ButtonImportance.Subtle);
                builder.AddComponentParameter(922, "IconStart", "power-off");
                builder.AddComponentParameter(923, "Disabled", model.Loading);
                // Disable goes through RequestDisable with the runner captured at render time and
                // is not awaited here, while Enable below awaits EnableRunnerAsync directly with
                // the model and runner.
                builder.AddComponentParameter(924, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => RequestDisable(selected))));
                builder.AddComponentParameter(925, "AgentLabel", $"Disable runner {selected.Name}");
                builder.AddComponentParameter(926, "ChildContent", (RenderFragment)(content => content.AddContent(927, L["DeployCenterAdmin.Runners.Action.Disable"])));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SxButton>(928);
                builder.AddComponentParameter(929, "Importance", ButtonImportance.Subtle);
                builder.AddComponentParameter(930, "IconStart", "play");
                builder.AddComponentParameter(931, "Disabled", model.Loading);
                builder.AddComponentParameter(932, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await EnableRunnerAsync(model, selected)));
                builder.AddComponentParameter(933, "AgentLabel", $"Enable runner {selected.Name}");
                builder.AddComponentParameter(934, "ChildContent", (RenderFragment)(content => content.AddContent(935, L["DeployCenterAdmin.Runners.Action.Enable"])));
                builder.CloseComponent();
            }
            // Embedded runners get neither a Revoke nor a Delete action: the
            // built-in runner is the product itself.
            if (!DeployCenterRunnersPageModel.IsEmbedded(selected))
            {
                builder.OpenComponent<SxButton>(936);
                builder.AddComponentParameter(937, "Importance", ButtonImportance.Subtle);
                builder.AddComponentParameter(938, "IconStart", "ban");
                builder.AddComponentParameter(939, "Disabled", model.Loading);
                builder.AddComponentParameter(940, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => RequestAccessRevoke(selected))));
                builder.AddComponentParameter(941, "AgentLabel", $"Revoke access for runner {selected.Name}");
                builder.AddComponentParameter(942, "ChildContent", (RenderFragment)(content => content.AddContent(943, L["DeployCenterAdmin.Runners.Action.Revoke"])));
                builder.CloseComponent();
                builder.AddMarkupContent(944, "\n");
                builder.OpenComponent<SxButton>(945);
                builder.AddComponentParameter(946, "IconStart", "trash");
                builder.AddComponentParameter(947, "BackgroundColor", "var(--sx-colorStatusDanger)");
                builder.AddComponentParameter(948, "Color", "var(--sx-colorNeutralForegroundOnBrand)");
                // Delete stays visible but disabled when CanDelete rejects the runner or a load is
                // running; its tooltip comes from DeleteTitle for the same runner.
                builder.AddComponentParameter(949, "Disabled", !DeployCenterRunnersPageModel.CanDelete(selected) || model.Loading);
                builder.AddComponentParameter(950, "Title", DeleteTitle(selected));
                builder.AddComponentParameter(951, "AriaLabel", L["DeployCenterAdmin.Runners.Detail.Delete"].ToString());
                // As with Revoke, the handler receives the runner captured during this render, not
                // a fresh read of the model's selection.
                builder.AddComponentParameter(952, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => RequestDelete(selected))));
                builder.AddComponentParameter(953, "AgentLabel", $"Delete runner {selected.Name}");
                builder.AddComponentParameter(954, "ChildContent", (RenderFragment)(content => content.AddContent(955, L["DeployCenterAdmin.Runners.Action.Delete"])));
                builder.CloseComponent();
            }
            else
            {
                // The platform embedded runner can never be revoked, so a plain
                // subtle footer note stands in for the Revoke button to keep the
                // footer layout stable.
                builder.OpenComponent<SxTypography>(956);
                builder.AddComponentParameter(957, "Variant", TypographyVariant.Body2);
                builder.AddComponentParameter(958, "Style", "color: var(--sx-colorNeutralForeground3);");
                builder.AddComponentParameter(959, "ChildContent", (RenderFragment)(content => content.AddContent(960, L["DeployCenterAdmin.Runners.Embedded.RevokeTooltip"])));
                builder.CloseComponent();
            }
            // Closes the footer; the next CloseElement closes the drawer content container opened
            // at the top of the branch.
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
