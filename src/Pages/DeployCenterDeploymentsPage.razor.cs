/*
 * Renders the admin-only deployments page: an execution list on one side and the selected
 * execution's detail on the other, with a toolbar above them and confirmation dialogs below. An
 * auth guard wraps everything. Inside it, a model host supplies a
 * DeployCenterDeploymentsPageModel, and every part of the page reads its state from that model:
 * loading, error, filters, checked ids, selected execution and the last batch-archive result.
 * Toolbar controls write back through the model's setters or LoadAsync. Dialog visibility comes
 * from boolean fields on this component that button handlers flip, and those flags are checked on
 * each render. A fixed style block that follows the guard supplies the layout, including the
 * narrow-screen collapse that depends on the selection class set on the root div.
 */
using System;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using BrinoRex.Admin.Shell.Services;
using BrinoRex.AI.Abstractions;
using BrinoRex.Blazor.Components;
using BrinoRex.Blazor.Components.I18n;
using BrinoRex.Blazor.Components.Identity;
using BrinoRex.Blazor.Services;
using BrinoRex.DeployCenter.Admin;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// Execution-level operational panel. Master-detail: the execution list on the
/// left, the selected execution's detail on the right.
/// </summary>
public partial class DeployCenterDeploymentsPage : LocalizedComponentBase
{
    /// <summary>
    /// Builds the tree directly with RenderTreeBuilder calls. Blazor diffs renders by sequence
    /// number, so each number must stay tied to one call site and rise through the method. Gaps in
    /// the sequence are harmless, but reusing or reordering numbers in conditional blocks can make
    /// the diff patch the wrong nodes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Everything the page shows sits inside the guard. Only the ChildContent fragment is meant
        // for authorized users, and the UnauthorizedContent fragment further down is the fallback.
        __builder.OpenComponent<SxAuthGuard>(0);
        // Restricts the page to the single "admin" role. RedirectToLogin is false, so users
        // outside that role stay on the page and see the lock message supplied as
        // UnauthorizedContent.
        __builder.AddComponentParameter(1, "Roles", new[] { "admin" });
        __builder.AddComponentParameter(2, "RedirectToLogin", false);
        __builder.AddAttribute(3, "ChildContent", (RenderFragment)(__builder2 =>
        {
            // The host is given a fixed key and a factory, and it hands the resulting model to the
            // child content as a parameter. Every toolbar, list and dialog below reads that same
            // instance.
            __builder2.OpenComponent<SxModelHost<DeployCenterDeploymentsPageModel>>(4);
            __builder2.AddComponentParameter(5, "ModelKey", "deploycenter-admin-deployments");
            // CreateModel is passed as a method group. The host calls it with an IServiceProvider
            // when it needs to build the model.
            __builder2.AddComponentParameter(6, "ModelFactory", new Func<IServiceProvider, DeployCenterDeploymentsPageModel>(CreateModel));
            __builder2.AddAttribute(7, "ChildContent", (RenderFragment<DeployCenterDeploymentsPageModel>)(model => __builder3 =>
            {
                // Stores the host's model in a field each time this fragment renders. Code that
                // runs outside the fragment's lambda, such as event handlers, can then reach the
                // current model, though only after a first render has happened.
                _model = model;
                __builder3.OpenComponent<SxPageHeader>(8);
                __builder3.AddComponentParameter(9, "Title", L["DeployCenterAdmin.Deployments.Title"]);
                __builder3.AddComponentParameter(10, "Description", L["DeployCenterAdmin.Deployments.Subtitle"]);
                __builder3.AddComponentParameter(11, "Icon", "history");
                __builder3.CloseComponent();

                // Fill is set and the gutter removed on both the section and the page box, so the
                // dashboard can take the full height the styles give it.
                __builder3.OpenComponent<SxSection>(13);
                __builder3.AddComponentParameter(14, "GutterSize", ControlSize.None);
                __builder3.AddComponentParameter(15, "Fill", true);
                __builder3.AddAttribute(16, "ChildContent", (RenderFragment)(__builder4 =>
                {
                    __builder4.OpenComponent<SxPageBox>(17);
                    __builder4.AddComponentParameter(18, "Fill", true);
                    __builder4.AddComponentParameter(19, "PaddingSize", ControlSize.None);
                    __builder4.AddAttribute(20, "ChildContent", (RenderFragment)(__builder5 =>
                    {
                        __builder5.OpenElement(21, "div");
                        // The has-selection or no-selection class on the root drives the
                        // narrow-screen media query. It hides the list pane when an execution is
                        // selected and hides the detail pane when none is.
                        __builder5.AddAttribute(22, "class", "sx-dcd " + (model.SelectedExecutionId.HasValue ? "sx-dcd--has-selection" : "sx-dcd--no-selection"));

                        // Toolbar: trigger, filters, archive, refresh.
                        __builder5.OpenElement(23, "div");
                        __builder5.AddAttribute(24, "class", "sx-dcd-toolbar");
                        __builder5.AddAttribute(25, "role", "toolbar");
                        __builder5.AddAttribute(26, "aria-label", L["DeployCenterAdmin.Deployments.ToolbarLabel"]);

                        __builder5.OpenComponent<SxButton>(27);
                        __builder5.AddComponentParameter(28, "Importance", ButtonImportance.Primary);
                        __builder5.AddComponentParameter(29, "IconStart", "rocket");
                        // Opens the trigger dialog with a null argument, as opposed to any
                        // specific value. The handler is awaited inside the callback, so the
                        // component re-renders after it completes.
                        __builder5.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OpenTriggerDialogAsync(null)));
                        __builder5.AddComponentParameter(31, "AgentLabel", "Open the trigger deployment dialog");
                        __builder5.AddAttribute(32, "ChildContent", (RenderFragment)(__builder6 => __builder6.AddContent(33, L["DeployCenterAdmin.Deployments.Trigger"])));
                        __builder5.CloseComponent();

                        // A small progress ring appears next to the Trigger button only while the
                        // model reports Loading. The Refresh button uses the same flag to disable
                        // itself.
                        if (model.Loading)
                        {
                            __builder5.OpenComponent<SxProgressRing>(34);
                            __builder5.AddComponentParameter(35, "Size", "ControlSize.Small");
                            __builder5.CloseComponent();
                        }

                        __builder5.OpenElement(36, "div");
                        __builder5.AddAttribute(37, "class", "sx-dcd-toolbar-end");

                        // The pipeline select is typed on Guid. It has no null entry, so "no
                        // pipeline filter" is carried through Guid.Empty in both directions.
                        __builder5.OpenComponent<SxSelect<Guid>>(38);
                        __builder5.AddComponentParameter(39, "Options", PipelineFilterOptions(model));
                        // Maps a null model filter to Guid.Empty for display. The ValueChanged
                        // handler below maps Guid.Empty back to null, so picking that option
                        // clears the filter rather than filtering on an all-zero id.
                        __builder5.AddComponentParameter(40, "Value", model.PipelineFilter ?? Guid.Empty);
                        __builder5.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<Guid>(this, (Guid v) => model.SetPipelineFilter(v == Guid.Empty ? null : v)));
                        // Labels are resolved per option through the model, so a pipeline id's
                        // label comes from the model's current data.
                        __builder5.AddComponentParameter(42, "LabelSelector", new Func<Guid, string>(id => PipelineFilterLabel(model, id)));
                        // AllowClear is off because clearing is done by choosing the Guid.Empty
                        // option. A separate clear button would bypass the null mapping above.
                        __builder5.AddComponentParameter(43, "AllowClear", false);
                        __builder5.AddComponentParameter(44, "Compact", true);
                        __builder5.AddComponentParameter(45, "AriaLabel", L["DeployCenterAdmin.Deployments.Filter.PipelineLabel"]);
                        __builder5.CloseComponent();

                        // The status select uses the same round-trip as the pipeline select, with
                        // the empty string standing for "no status filter". The options come from
                        // StatusFilterOptions.
                        __builder5.OpenComponent<SxSelect<string>>(47);
                        __builder5.AddComponentParameter(48, "Options", StatusFilterOptions);
                        __builder5.AddComponentParameter(49, "Value", model.StatusFilter ?? "");
                        // An empty selection becomes null before SetStatusFilter is called. Any
                        // other string is passed through unchanged as the status to filter on.
                        __builder5.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => model.SetStatusFilter(v == "" ? null : v)));
                        __builder5.AddComponentParameter(51, "LabelSelector", new Func<string, string>(StatusFilterLabel));
                        __builder5.AddComponentParameter(52, "AllowClear", false);
                        __builder5.AddComponentParameter(53, "Compact", true);
                        __builder5.AddComponentParameter(54, "AriaLabel", L["DeployCenterAdmin.Deployments.Filter.StatusLabel"]);
                        __builder5.CloseComponent();

                        // Toggles whether archived executions are included. The switch value is
                        // read from the model, and changes go straight to SetShowArchived.
                        __builder5.OpenComponent<SxSwitch>(56);
                        __builder5.AddComponentParameter(57, "Value", model.ShowArchived);
                        __builder5.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool v) => model.SetShowArchived(v)));
                        __builder5.AddComponentParameter(59, "Label", L["DeployCenterAdmin.Deployments.ShowArchived"]);
                        __builder5.AddComponentParameter(60, "AriaLabel", L["DeployCenterAdmin.Deployments.ShowArchived"]);
                        __builder5.CloseComponent();

                        __builder5.OpenComponent<SxButton>(62);
                        __builder5.AddComponentParameter(63, "Importance", ButtonImportance.Secondary);
                        __builder5.AddComponentParameter(64, "IconStart", "box-archive");
                        // Archiving needs at least one checked execution. With an empty
                        // SelectedIds set the button is disabled, so the confirmation dialog
                        // cannot open for nothing.
                        __builder5.AddComponentParameter(65, "Disabled", model.SelectedIds.Count == 0);
                        // Only raises the batch-archive confirmation flag. The archive itself
                        // happens, if at all, from the dialog that renders when that flag is set
                        // near the end of the tree.
                        __builder5.AddComponentParameter(66, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmBatchArchive = true; }));
                        __builder5.AddComponentParameter(67, "AgentLabel", "Archive the checked executions");
                        // The checked count is passed as a format argument, so the label follows
                        // the selection size. For example, three checked rows produce the
                        // "ArchiveSelected" text formatted with 3, in both the aria label and the
                        // visible caption.
                        __builder5.AddComponentParameter(68, "AriaLabel", L["DeployCenterAdmin.Deployments.ArchiveSelected", model.SelectedIds.Count]);
                        __builder5.AddAttribute(69, "ChildContent", (RenderFragment)(__builder6 => __builder6.AddContent(70, L["DeployCenterAdmin.Deployments.ArchiveSelected", model.SelectedIds.Count])));
                        __builder5.CloseComponent();

                        __builder5.OpenComponent<SxButton>(72);
                        __builder5.AddComponentParameter(73, "Importance", ButtonImportance.Secondary);
                        __builder5.AddComponentParameter(74, "IconStart", "arrows-rotate");
                        // Refresh is disabled while a load is in progress, which stops repeated
                        // clicks from starting overlapping LoadAsync calls from this button.
                        __builder5.AddComponentParameter(75, "Disabled", model.Loading);
                        __builder5.AddComponentParameter(76, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await model.LoadAsync()));
                        __builder5.AddComponentParameter(77, "AgentLabel", "Reload the deployment execution list");
                        __builder5.AddAttribute(78, "ChildContent", (RenderFragment)(__builder6 => __builder6.AddContent(79, L["DeployCenterAdmin.Deployments.Refresh"])));
                        __builder5.CloseComponent();

                        // The first close ends the toolbar-end wrapper and the second ends the
                        // toolbar itself. The element stack must match the two OpenElement calls
                        // in this order.
                        __builder5.CloseElement();
                        __builder5.CloseElement();

                        // The model's error text appears as an error bar above the body whenever
                        // Error is non-null. Clearing Error on the model removes the bar on the
                        // next render.
                        if (model.Error != null)
                        {
                            __builder5.OpenComponent<SxMessageBar>(80);
                            __builder5.AddComponentParameter(81, "Intent", MessageIntent.Error);
                            __builder5.AddAttribute(82, "ChildContent", (RenderFragment)(__builder6 => __builder6.AddContent(83, model.Error)));
                            __builder5.CloseComponent();
                        }

                        // The property pattern both checks LastBatchArchive for null and captures
                        // it once as batch. The message text then uses a single consistent
                        // snapshot of the result.
                        if (model.LastBatchArchive is { } batch)
                        {
                            __builder5.OpenComponent<SxMessageBar>(84);
                            __builder5.AddComponentParameter(85, "Intent", MessageIntent.Success);
                            // Dismissing the success bar calls DismissBatchArchiveResult. The bar
                            // is drawn only while LastBatchArchive is non-null.
                            __builder5.AddComponentParameter(86, "OnDismiss", EventCallback.Factory.Create(this, () => model.DismissBatchArchiveResult()));
                            // Reports archived against requested counts. For example, a result
                            // with Archived 4 and Requested 5 yields the BatchArchiveResult text
                            // formatted with 4 and 5, which shows that some requested items were
                            // not archived.
                            __builder5.AddAttribute(87, "ChildContent", (RenderFragment)(__builder6 => __builder6.AddContent(88, L["DeployCenterAdmin.Deployments.BatchArchiveResult", batch.Archived, batch.Requested])));
                            __builder5.CloseComponent();
                        }

                        // Master-detail body: execution list | selected execution detail.
                        __builder5.OpenElement(89, "div");
                        __builder5.AddAttribute(90, "class", "sx-dcd-body");
                        // A horizontal splitter places the list in Panel1 and the detail in
                        // Panel2. On narrow screens the splitter bar is hidden and one panel is
                        // shown at a time, based on the root selection class.
                        __builder5.OpenComponent<SxSplitter>(91);
                        __builder5.AddComponentParameter(92, "Orientation", StackOrientation.Horizontal);
                        __builder5.AddComponentParameter(93, "Position", 40d);
                        // The minimum panel sizes keep the list at least 16rem wide and the detail
                        // at least 20rem wide while the divider is dragged.
                        __builder5.AddComponentParameter(94, "Panel1MinSize", "16rem");
                        __builder5.AddComponentParameter(95, "Panel2MinSize", "20rem");
                        __builder5.AddComponentParameter(96, "AriaLabel", L["DeployCenterAdmin.Deployments.SplitterLabel"]);
                        __builder5.AddAttribute(97, "Panel1", (RenderFragment)(__builder6 =>
                        {
                            __builder6.OpenElement(98, "div");
                            __builder6.AddAttribute(99, "class", "sx-dcd-pane sx-dcd-pane--list");
                            // ExecutionList and DetailView take the same model instance. Both
                            // panes always render from one consistent state during a given render
                            // pass.
                            __builder6.AddContent(100, ExecutionList(model));
                            __builder6.CloseElement();
                        }));
                        __builder5.AddAttribute(101, "Panel2", (RenderFragment)(__builder6 =>
                        {
                            __builder6.OpenElement(102, "div");
                            __builder6.AddAttribute(103, "class", "sx-dcd-pane sx-dcd-pane--detail");
                            __builder6.AddContent(104, DetailView(model));
                            __builder6.CloseElement();
                        }));
                        __builder5.CloseComponent();
                        __builder5.CloseElement();

                        // Closes the root sx-dcd div. The dialogs that follow sit outside it, as
                        // siblings within the page box, so the root's flex layout and selection
                        // classes do not apply to them.
                        __builder5.CloseElement();

                        // Each dialog is gated by its own boolean field and gets its own sequence
                        // number. The flags are independent, so nothing here prevents two of them
                        // from rendering together if both are set.
                        if (_showTrigger)
                        {
                            __builder5.AddContent(105, TriggerDialog(model));
                        }
                        if (_confirmCancel)
                        {
                            __builder5.AddContent(106, CancelConfirmDialog(model));
                        }
                        if (_confirmRetry)
                        {
                            __builder5.AddContent(107, RetryConfirmDialog(model));
                        }
                        if (_showRetryFromStep)
                        {
                            __builder5.AddContent(108, RetryFromStepDialog(model));
                        }
                        if (_confirmRetryFailedJobs)
                        {
                            __builder5.AddContent(109, RetryFailedJobsConfirmDialog(model));
                        }
                        // This flag is the one the Archive button sets. Its dialog receives the
                        // model, so it can read the current SelectedIds when it confirms.
                        if (_confirmBatchArchive)
                        {
                            __builder5.AddContent(110, BatchArchiveConfirmDialog(model));
                        }
                        if (_confirmApprove)
                        {
                            __builder5.AddContent(111, ApproveConfirmDialog(model));
                        }
                        if (_confirmReject)
                        {
                            __builder5.AddContent(112, RejectConfirmDialog(model));
                        }
                    }));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        // Shown to users outside the admin role. It repeats the page title and icon without the
        // subtitle and adds a centered lock icon with an access-denied message instead of the
        // panel.
        __builder.AddAttribute(113, "UnauthorizedContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<SxPageHeader>(114);
            __builder2.AddComponentParameter(115, "Title", L["DeployCenterAdmin.Deployments.Title"]);
            __builder2.AddComponentParameter(116, "Icon", "history");
            __builder2.CloseComponent();

            __builder2.OpenComponent<SxStack>(118);
            __builder2.AddComponentParameter(119, "Orientation", StackOrientation.Vertical);
            __builder2.AddComponentParameter(120, "Gap", ControlSize.Large);
            __builder2.AddComponentParameter(121, "HorizontalAlignment", HorizontalAlignment.Center);
            // The inline padding uses the theme's extra-large spacing token, so the denied message
            // keeps the same spacing scale as the rest of the page.
            __builder2.AddComponentParameter(122, "Style", "padding: var(--sx-spacing-xl) 0;");
            __builder2.AddAttribute(123, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<SxIcon>(124);
                __builder3.AddComponentParameter(125, "Name", "lock");
                __builder3.AddComponentParameter(126, "Style", "font-size: 4rem; color: var(--sx-colorNeutralForeground3);");
                __builder3.CloseComponent();

                __builder3.OpenComponent<SxTypography>(128);
                __builder3.AddComponentParameter(129, "Variant", TypographyVariant.Subtitle);
                __builder3.AddAttribute(130, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddContent(131, L["DeployCenterAdmin.AccessDenied"])));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();

        // The style block is added after the guard closes, so it renders for authorized and
        // unauthorized users alike. The class names it defines are the ones used in this tree and
        // in the list, detail and dialog fragments.
        __builder.AddMarkupContent(133, PageStyles);
    }

    /// <summary>
    /// The styles are a raw string literal, so the CSS needs no escaping. They cover the toolbar,
    /// the splitter body, list rows, detail fields, step timeline, log stream, job graph, job
    /// status badges, lane bars keyed by lowercase status names, artifact groups and the
    /// warning-colored confirm buttons. The final media query applies below 63.98rem: it drops the
    /// fixed body height, hides the splitter bar and shows only the panel that matches the root's
    /// has-selection or no-selection class, widened to full width with !important to override the
    /// splitter's own sizing. It also reveals the back control that is hidden at wider sizes.
    /// </summary>
    private const string PageStyles = """
<style>
    .sx-dcd {
        display: flex;
        flex-direction: column;
        gap: var(--sx-spacing-m);
        min-width: 0;
    }

    .sx-dcd-toolbar {
        display: flex;
        flex-wrap: wrap;
        gap: var(--sx-spacing-s);
        align-items: center;
    }

    .sx-dcd-toolbar-end {
        display: flex;
        flex-wrap: wrap;
        gap: var(--sx-spacing-s);
        align-items: center;
        margin-inline-start: auto;
    }

    .sx-dcd-body {
        min-width: 0;
        block-size: clamp(24rem, 65vh, 60rem);
    }

    .sx-dcd-body .sx-splitter {
        block-size: 100%;
    }

    .sx-dcd-pane {
        display: flex;
        flex-direction: column;
        block-size: 100%;
        min-height: 0;
        overflow-y: auto;
        overflow-x: hidden;
    }

    .sx-dcd-pane--detail {
        padding-inline-start: var(--sx-spacing-m);
    }

    /* ── Execution list ── */
    .sx-dcd-row {
        display: flex;
        gap: var(--sx-spacing-s);
        align-items: center;
        padding: var(--sx-spacing-xs) var(--sx-spacing-s);
        border-block-end: 1px solid var(--sx-colorNeutralStroke2);
    }

    .sx-dcd-row--current {
        background: var(--sx-colorNeutralBackgroundSelected);
    }

    .sx-dcd-rowmain {
        display: flex;
        flex: 1;
        gap: var(--sx-spacing-s);
        align-items: center;
        min-width: 0;
        color: inherit;
        text-decoration: none;
        border-radius: var(--sx-borderRadiusMedium);
    }

    .sx-dcd-rowmain:hover {
        background: var(--sx-colorNeutralBackground1Hover);
    }

    .sx-dcd-row-pipeline {
        overflow: hidden;
        font-weight: var(--sx-fontWeightSemibold);
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .sx-dcd-row-by {
        overflow: hidden;
        color: var(--sx-colorNeutralForeground3);
        font-size: var(--sx-font-size-sm);
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .sx-dcd-row-time {
        flex-shrink: 0;
        margin-inline-start: auto;
        color: var(--sx-colorNeutralForeground3);
        font-size: var(--sx-font-size-sm);
        white-space: nowrap;
    }

    .sx-dcd-empty {
        display: flex;
        flex-direction: column;
        gap: var(--sx-spacing-m);
        align-items: center;
        padding: var(--sx-spacing-xl);
        text-align: center;
    }

    /* ── Detail ── */
    .sx-dcd-detail {
        display: flex;
        flex-direction: column;
        gap: var(--sx-spacing-m);
    }

    .sx-dcd-detail-head {
        display: flex;
        flex-wrap: wrap;
        gap: var(--sx-spacing-s);
        align-items: center;
    }

    .sx-dcd-back {
        display: none;
    }

    .sx-dcd-fields {
        display: grid;
        grid-template-columns: repeat(auto-fit, minmax(10rem, 1fr));
        gap: var(--sx-spacing-s) var(--sx-spacing-m);
    }

    .sx-dcd-field-label {
        color: var(--sx-colorNeutralForeground3);
        font-size: var(--sx-font-size-caption);
    }

    .sx-dcd-ops {
        display: flex;
        flex-wrap: wrap;
        gap: var(--sx-spacing-s);
        justify-content: flex-end;
    }

    .sx-dcd-chain {
        display: flex;
        gap: var(--sx-spacing-s);
        align-items: center;
        padding-block: var(--sx-spacing-xs);
        overflow-x: auto;
    }

    .sx-dcd-chain-item {
        display: inline-flex;
        flex-shrink: 0;
        gap: var(--sx-spacing-xs);
        align-items: center;
        padding: var(--sx-spacing-xs) var(--sx-spacing-s);
        color: inherit;
        text-decoration: none;
        border: 1px solid var(--sx-colorNeutralStroke2);
        border-radius: var(--sx-borderRadiusMedium);
    }

    .sx-dcd-chain-item[aria-current] {
        border-color: var(--sx-colorBrandStroke1);
        background: var(--sx-colorNeutralBackgroundSelected);
    }

    .sx-dcd-chain-id {
        font-family: var(--sx-fontFamilyMonospace);
        font-size: var(--sx-font-size-sm);
    }

    /* ── Step timeline ── */
    .sx-dcd-step {
        border: 1px solid var(--sx-colorNeutralStroke2);
        border-radius: var(--sx-borderRadiusMedium);
    }

    .sx-dcd-step-head {
        display: flex;
        gap: var(--sx-spacing-s);
        align-items: center;
        width: 100%;
        padding: var(--sx-spacing-s);
        color: inherit;
        font: inherit;
        text-align: start;
        background: transparent;
        border: 0;
        border-radius: var(--sx-borderRadiusMedium);
        cursor: pointer;
    }

    .sx-dcd-step-head:hover {
        background: var(--sx-colorNeutralBackground1Hover);
    }

    .sx-dcd-step-name {
        overflow: hidden;
        font-weight: var(--sx-fontWeightSemibold);
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .sx-dcd-step-times {
        flex-shrink: 0;
        margin-inline-start: auto;
        color: var(--sx-colorNeutralForeground3);
        font-size: var(--sx-font-size-sm);
        white-space: nowrap;
    }

    /* Log stream: monospace, wrapped, inner scroll. column-reverse keeps the view pinned to the
       latest output while the content grows, releases the pin when the user scrolls up, and
       re-engages it once scrolled back to the bottom (native scroll anchoring). */
    .sx-dcd-log {
        display: flex;
        flex-direction: column-reverse;
        max-height: 20rem;
        margin: 0 var(--sx-spacing-s) var(--sx-spacing-s);
        overflow-y: auto;
        background: var(--sx-colorNeutralBackground2);
        border-radius: var(--sx-borderRadiusMedium);
    }

    .sx-dcd-log-pre {
        margin: 0;
        padding: var(--sx-spacing-s) var(--sx-spacing-m);
        font-family: var(--sx-fontFamilyMonospace);
        font-size: var(--sx-font-size-xs);
        white-space: pre-wrap;
        word-break: break-word;
    }

    .sx-dcd-log-empty {
        padding: var(--sx-spacing-s) var(--sx-spacing-m);
        color: var(--sx-colorNeutralForeground3);
        font-size: var(--sx-font-size-sm);
    }

    .sx-dcd-status {
        display: inline-flex;
        flex-shrink: 0;
        gap: var(--sx-spacing-xs);
        align-items: center;
    }

    /* ── Multi-job views (v2): tabs, job panel, lanes, artifacts ── */
    .sx-dcd-views {
        min-width: 0;
    }

    .sx-dcd-graph-wrap {
        padding-block: var(--sx-spacing-s);
    }

    /* Job graph: one column per dependency depth, a job stands right of what it needs. */
    .sx-dcd-graph {
        display: flex;
        gap: var(--sx-spacing-l);
        overflow-x: auto;
    }

    .sx-dcd-graph-column {
        display: flex;
        flex-direction: column;
        gap: var(--sx-spacing-s);
    }

    .sx-dcd-graph-job {
        display: flex;
        flex-direction: column;
        gap: var(--sx-spacing-xs);
        align-items: flex-start;
        min-width: 10rem;
        padding: var(--sx-spacing-s);
        color: inherit;
        font: inherit;
        text-align: start;
        background: transparent;
        border: 1px solid var(--sx-colorNeutralStroke2);
        border-radius: var(--sx-borderRadiusMedium);
        cursor: pointer;
    }

    .sx-dcd-graph-job[aria-pressed="true"] {
        border-color: var(--sx-colorBrandStroke1, var(--sx-colorBrandBackground));
    }

    .sx-dcd-graph-needs {
        color: var(--sx-colorNeutralForeground3);
        font-size: var(--sx-font-size-sm);
    }

    /* Skipped keeps a non-color indicator (icon) and the dimming matches the graph node look. */
    .sx-dcd-jobstatus--skipped {
        opacity: 0.55;
    }

    .sx-dcd-jobstatus-skip {
        display: inline-flex;
        align-items: center;
        color: var(--sx-colorNeutralForeground3);
    }

    /* Assigned = Informational Outline (spec §7): SxBadge has no outline variant, so this overrides
       the inner .sx-badge (still Appearance="Informational" for the semantic color) to a bordered,
       transparent-fill look that stays distinct from Running's solid Informational badge. */
    .sx-dcd-jobstatus--outline .sx-badge {
        background-color: transparent;
        border: 1px solid var(--sx-colorStatusInfoBorder);
        color: var(--sx-colorStatusInfoForeground);
    }

    .sx-dcd-jobpanel {
        display: flex;
        flex-direction: column;
        gap: var(--sx-spacing-s);
        margin-block-start: var(--sx-spacing-s);
        padding: var(--sx-spacing-s);
        border: 1px solid var(--sx-colorNeutralStroke2);
        border-radius: var(--sx-borderRadiusMedium);
    }

    .sx-dcd-jobpanel-head {
        display: flex;
        flex-wrap: wrap;
        gap: var(--sx-spacing-s);
        align-items: center;
    }

    .sx-dcd-jobpanel-steps {
        display: flex;
        flex-direction: column;
        gap: var(--sx-spacing-s);
    }

    /* Lanes: the SVG scrolls inside its own container (no second page-level scrollbar). */
    .sx-dcd-lanes-wrap {
        max-width: 100%;
        padding-block: var(--sx-spacing-s);
        overflow-x: auto;
        overflow-y: hidden;
    }

    .sx-dcd-lane-tick {
        fill: var(--sx-colorNeutralForeground3);
        font-size: var(--sx-fontSizeBase200);
    }

    .sx-dcd-lane-runner {
        fill: var(--sx-colorNeutralForeground1);
        font-size: var(--sx-fontSizeBase200);
        font-weight: var(--sx-fontWeightSemibold);
    }

    .sx-dcd-lane-grid,
    .sx-dcd-lane-row {
        stroke: var(--sx-colorNeutralStroke2);
        stroke-width: 1;
    }

    .sx-dcd-lane-job {
        cursor: pointer;
    }

    .sx-dcd-lane-job:focus-visible .sx-dcd-lane-bar {
        stroke: var(--sx-colorStrokeFocus2);
        stroke-width: 2;
    }

    .sx-dcd-lane-bar {
        rx: var(--sx-borderRadiusSmall);
        fill: var(--sx-colorNeutralStroke1);
    }

    .sx-dcd-lane-bar--pending {
        fill: var(--sx-colorNeutralStroke2);
    }

    .sx-dcd-lane-bar--assigned,
    .sx-dcd-lane-bar--running {
        fill: var(--sx-colorPaletteBlueBorderActive, var(--sx-colorNeutralStroke1));
    }

    .sx-dcd-lane-bar--succeeded {
        fill: var(--sx-colorPaletteGreenBorderActive);
    }

    .sx-dcd-lane-bar--failed {
        fill: var(--sx-colorPaletteRedBorderActive);
    }

    .sx-dcd-lane-bar--cancelled {
        fill: var(--sx-colorPaletteYellowBorderActive);
    }

    .sx-dcd-lane-bar--waitingapproval {
        fill: var(--sx-colorPaletteBerryBorderActive, var(--sx-colorNeutralStroke1));
    }

    .sx-dcd-lane-bar--skipped {
        opacity: 0.55;
    }

    .sx-dcd-lane-now {
        stroke: var(--sx-colorBrandStroke1, var(--sx-colorBrandBackground));
        stroke-width: 1.5;
        stroke-dasharray: 4 3;
    }

    /* Artifacts: one bordered group per job, rows with name · size · time · download. */
    .sx-dcd-artifacts {
        display: flex;
        flex-direction: column;
        gap: var(--sx-spacing-m);
        padding-block: var(--sx-spacing-s);
    }

    .sx-dcd-artifact-group {
        border: 1px solid var(--sx-colorNeutralStroke2);
        border-radius: var(--sx-borderRadiusMedium);
    }

    .sx-dcd-artifact-group-head {
        display: flex;
        gap: var(--sx-spacing-s);
        align-items: center;
        padding: var(--sx-spacing-s);
        border-block-end: 1px solid var(--sx-colorNeutralStroke2);
    }

    .sx-dcd-artifact-jobkey {
        font-family: var(--sx-fontFamilyMonospace);
        font-weight: var(--sx-fontWeightSemibold);
    }

    .sx-dcd-artifact-row {
        display: flex;
        gap: var(--sx-spacing-s);
        align-items: center;
        padding: var(--sx-spacing-xs) var(--sx-spacing-s);
    }

    .sx-dcd-artifact-row + .sx-dcd-artifact-row {
        border-block-start: 1px solid var(--sx-colorNeutralStroke2);
    }

    .sx-dcd-artifact-name {
        overflow: hidden;
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .sx-dcd-artifact-meta {
        flex-shrink: 0;
        margin-inline-start: auto;
        color: var(--sx-colorNeutralForeground3);
        font-size: var(--sx-font-size-sm);
        white-space: nowrap;
    }

    /* Retry-failed-jobs confirmation: the job keys that will run again. */
    .sx-dcd-retry-joblist {
        display: flex;
        flex-direction: column;
        gap: var(--sx-spacing-xs);
        max-height: 12rem;
        margin: 0;
        padding: 0;
        overflow-y: auto;
        list-style: none;
    }

    .sx-dcd-retry-jobkey {
        padding: var(--sx-spacing-xs) var(--sx-spacing-s);
        font-family: var(--sx-fontFamilyMonospace);
        font-size: var(--sx-font-size-sm);
        background: var(--sx-colorNeutralBackground2);
        border-radius: var(--sx-borderRadiusSmall);
    }

    /* Retry / resume confirmations: the primary confirm button uses the warning status token
       (it re-runs a deployment). The custom properties feed SxButton's importance-primary styles. */
    .sx-dcd-warn-btn {
        --sx-button-primary-background: var(--sx-colorStatusWarning);
        --sx-button-primary-background-hover: var(--sx-colorStatusWarning);
        --sx-button-primary-background-pressed: var(--sx-colorStatusWarning);
        --sx-button-primary-border-color: var(--sx-colorStatusWarning);
        --sx-button-primary-border-color-hover: var(--sx-colorStatusWarning);
        --sx-button-primary-border-color-pressed: var(--sx-colorStatusWarning);
    }

    /* ── Narrow (below md): the master-detail collapses into a two-level view ── */
    @media (max-width: 63.98rem) {
        .sx-dcd-body {
            block-size: auto;
        }

        .sx-dcd-body .sx-splitter-bar {
            display: none;
        }

        .sx-dcd--has-selection .sx-splitter-panel-1,
        .sx-dcd--no-selection .sx-splitter-panel-2 {
            display: none;
        }

        .sx-dcd--has-selection .sx-splitter-panel-2,
        .sx-dcd--no-selection .sx-splitter-panel-1 {
            flex: 1 1 100% !important;
            width: 100% !important;
        }

        .sx-dcd-pane {
            block-size: auto;
            overflow: visible;
        }

        .sx-dcd-pane--detail {
            padding-inline-start: 0;
        }

        .sx-dcd-back {
            display: inline-flex;
        }
    }
</style>
""";
}
