/*
 * Renders two parts of the DeployCenter runners admin page as Blazor render fragments built by
 * hand against RenderTreeBuilder: the runner list and the registration token panel. Each fragment
 * takes the page model and reads its collections and flags when it renders. Clicks go two ways:
 * some change page state (HandleOpenRunner, _pendingDisable, _pendingDelete), and others call
 * model methods directly (EnableRunnerAsync, BeginCreateToken, SetShowRevokedTokens). Each row's
 * main button is captured into _rowRefs, keyed by runner id, a dictionary shared with the rest of
 * the page. The numeric sequence arguments identify each call site for render-tree diffing, so
 * they must stay unique and fixed for each source position.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;
using System.Text.Json;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>DeployCenter administration — runners and runner registration tokens.</summary>
public partial class DeployCenterRunnersPage : LocalizedComponentBase
{
    #region Runners grid

    /// <summary>Rows of the runner list — each runner's name, badges, status, capabilities,
    /// slots, performance, version, last-seen time and access badge. The row button opens its
    /// detail panel; the action buttons enable, disable or delete the runner.</summary>
    private RenderFragment RunnersGrid(DeployCenterRunnersPageModel model) => builder =>
    {
        // The outer list element uses the ARIA list role, and each row below uses listitem, so
        // assistive technology announces the runners as one list whose accessible name is the
        // runners tab label.
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "sx-dcr-list");
        builder.AddAttribute(102, "role", "list");
        builder.AddAttribute(103, "aria-label", this.L["DeployCenterAdmin.Runners.Tabs.Runners"]);

        // Every loop iteration reuses the same sequence numbers. The diff therefore cannot tell
        // rows apart by sequence alone, which is why each row gets a key below.
        foreach (var runner in model.Runners)
        {
            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "sx-dcr-row");
            builder.AddAttribute(106, "role", "listitem");
            // Keying on runner.Id makes the diff match rows by runner rather than by position.
            // When a runner is added or removed, the existing rows, their child components and
            // their captured element references stay with the right runner. Ids must be unique in
            // model.Runners, because Blazor throws on duplicate keys among siblings.
            builder.SetKey(runner.Id);

            builder.OpenElement(107, "button");
            builder.AddAttribute(108, "type", "button");
            builder.AddAttribute(109, "class", "sx-dcr-rowmain");
            builder.AddAttribute(110, "aria-label", runner.Name);
            // In C# a foreach variable is scoped to each iteration, so this lambda captures its
            // own runner and the click opens that row's runner, not the last one in the list.
            builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOpenRunner(model, runner.Id)));
            // Each render stores this row's button element in _rowRefs under the runner id and
            // overwrites any earlier entry for that id. Other page code can then reach a specific
            // row's element by id.
            builder.AddElementReferenceCapture(112, __value => _rowRefs[runner.Id] = __value);

            builder.OpenElement(113, "span");
            builder.AddAttribute(114, "class", "sx-dcr-name");
            builder.AddContent(115, runner.Name);
            builder.CloseElement();

            // The two badges are checked independently, so a runner that is both embedded and a
            // provisioner shows both, in that order, before the status badge.
            if (DeployCenterRunnersPageModel.IsEmbedded(runner))
            {
                builder.OpenComponent<SxBadge>(116);
                builder.AddComponentParameter(117, nameof(SxBadge.Appearance), BadgeAppearance.Informative);
                builder.AddComponentParameter(118, nameof(SxBadge.Content), this.L["DeployCenterAdmin.Runners.Embedded"]);
                builder.CloseComponent();
            }

            if (DeployCenterRunnersPageModel.IsProvisioner(runner))
            {
                builder.OpenComponent<SxBadge>(119);
                builder.AddComponentParameter(120, nameof(SxBadge.Appearance), BadgeAppearance.Success);
                builder.AddComponentParameter(121, nameof(SxBadge.Content), this.L["DeployCenterAdmin.Runners.Provisioner"]);
                builder.CloseComponent();
            }

            // The status badge sits inside the main button, so the name, badges and status
            // together form the clickable area that opens the detail panel.
            builder.AddContent(122, StatusBadge(runner));
            builder.CloseElement();

            // These markup calls emit literal whitespace text nodes between elements. They match
            // inline spacing in markup and carry no content.
            builder.AddMarkupContent(123, "\n                                                        ");

            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "sx-dcr-meta");
            // The meta block holds the facts: capability chips, slot usage, optional performance,
            // optional version, last seen and the access badge, in that order.
            builder.AddContent(126, CapabilityChips(runner));

            builder.AddMarkupContent(127, "\n                                                            ");
            builder.OpenElement(128, "span");
            builder.AddAttribute(129, "class", "sx-dcr-fact");
            builder.OpenElement(130, "span");
            builder.AddAttribute(131, "class", "sx-dcr-fact-label");
            builder.AddContent(132, this.L["DeployCenterAdmin.Runners.Slots"]);
            builder.CloseElement();
            builder.AddMarkupContent(133, "\n                                                                ");
            builder.OpenElement(134, "span");
            builder.AddAttribute(135, "class", "sx-dcr-mono");
            // Slot usage is written as three content frames: the active job count, a slash, then
            // the slot capacity. For example, 2 entries in ActiveJobs and Slots of 4 render as
            // "2/4".
            builder.AddContent(136, runner.ActiveJobs.Count);
            builder.AddContent(137, "/");
            builder.AddContent(138, runner.Slots);
            builder.CloseElement();
            builder.CloseElement();

            // The property pattern binds a non-null Performance to performance, so the three
            // workload facts (CPU percent, working set, free disk) render only when the runner
            // reported a snapshot. If it did not, none of them appear.
            if (runner.Performance is { } performance)
            {
                builder.OpenElement(139, "span");
                builder.AddAttribute(140, "class", "sx-dcr-fact");
                builder.OpenElement(141, "span");
                builder.AddAttribute(142, "class", "sx-dcr-fact-label");
                builder.AddContent(143, this.L["DeployCenterAdmin.Runners.Performance.WorkloadCpu"]);
                builder.CloseElement();
                builder.AddMarkupContent(144, "\n                                                                    ");
                builder.OpenElement(145, "span");
                builder.AddAttribute(146, "class", "sx-dcr-mono");
                // Raw numbers pass through FormatPercent and FormatBytes, so the text shown
                // depends on those helpers rather than on the stored values.
                builder.AddContent(147, FormatPercent(performance.ProcessCpuPercent));
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(148, "\n                                                                ");
                builder.OpenElement(149, "span");
                builder.AddAttribute(150, "class", "sx-dcr-fact");
                builder.OpenElement(151, "span");
                builder.AddAttribute(152, "class", "sx-dcr-fact-label");
                builder.AddContent(153, this.L["DeployCenterAdmin.Runners.Performance.WorkloadMemory"]);
                builder.CloseElement();
                builder.AddMarkupContent(154, "\n                                                                    ");
                builder.OpenElement(155, "span");
                builder.AddAttribute(156, "class", "sx-dcr-mono");
                builder.AddContent(157, FormatBytes(performance.WorkingSetBytes));
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(158, "\n                                                                ");
                builder.OpenElement(159, "span");
                builder.AddAttribute(160, "class", "sx-dcr-fact");
                builder.OpenElement(161, "span");
                builder.AddAttribute(162, "class", "sx-dcr-fact-label");
                builder.AddContent(163, this.L["DeployCenterAdmin.Runners.Performance.Disk"]);
                builder.CloseElement();
                builder.AddMarkupContent(164, "\n                                                                    ");
                builder.OpenElement(165, "span");
                builder.AddAttribute(166, "class", "sx-dcr-mono");
                // Free disk space is followed by a space and the localized "free" word inside the
                // same mono span.
                builder.AddContent(167, FormatBytes(performance.DiskFreeBytes));
                builder.AddContent(168, " ");
                builder.AddContent(169, this.L["DeployCenterAdmin.Runners.Performance.Free"]);
                builder.CloseElement();
                builder.CloseElement();
            }

            // A null or empty Version skips the whole fact, label included, rather than showing an
            // empty value.
            if (!string.IsNullOrEmpty(runner.Version))
            {
                builder.OpenElement(170, "span");
                builder.AddAttribute(171, "class", "sx-dcr-fact");
                builder.OpenElement(172, "span");
                builder.AddAttribute(173, "class", "sx-dcr-fact-label");
                builder.AddContent(174, this.L["DeployCenterAdmin.Runners.Version"]);
                builder.CloseElement();
                builder.AddMarkupContent(175, "\n                                                                    ");
                builder.OpenElement(176, "span");
                builder.AddAttribute(177, "class", "sx-dcr-mono");
                builder.AddContent(178, runner.Version);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(179, "span");
            builder.AddAttribute(180, "class", "sx-dcr-fact");
            builder.OpenElement(181, "span");
            builder.AddAttribute(182, "class", "sx-dcr-fact-label");
            builder.AddContent(183, this.L["DeployCenterAdmin.Runners.LastSeen"]);
            builder.CloseElement();
            builder.AddMarkupContent(184, "\n                                                                ");
            // Last seen is always shown and is delegated to SxFriendlyTime with the runner's
            // LastSeenAt value.
            builder.OpenComponent<SxFriendlyTime>(185);
            builder.AddComponentParameter(186, nameof(SxFriendlyTime.Value), runner.LastSeenAt);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(187, "\n                                                            ");
            builder.AddContent(188, AclBadge(runner));
            builder.CloseElement();

            builder.AddMarkupContent(189, "\n                                                        ");
            builder.OpenElement(190, "div");
            builder.AddAttribute(191, "class", "sx-dcr-actions");

            // Enabled runners get a disable button and disabled runners an enable button. The two
            // branches use separate sequence ranges (192 and 200), so switching state replaces the
            // button component instead of updating its parameters. Disabling does not call the
            // model: it only stores the runner in _pendingDisable for other page code to act on.
            // Enabling calls the model at once.
            if (runner.IsEnabled)
            {
                builder.OpenComponent<SxButton>(192);
                builder.AddComponentParameter(193, nameof(SxButton.Appearance), ButtonAppearance.Outline);
                builder.AddComponentParameter(194, nameof(SxButton.IconStart), "power-off");
                builder.AddComponentParameter(195, nameof(SxButton.IconOnly), true);
                builder.AddComponentParameter(196, nameof(SxButton.Title), this.L["DeployCenterAdmin.Runners.Detail.Disable"]);
                builder.AddComponentParameter(197, nameof(SxButton.AriaLabel), this.L["DeployCenterAdmin.Runners.Detail.Disable"]);
                builder.AddComponentParameter(198, nameof(SxButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => _pendingDisable = runner));
                builder.AddComponentParameter(199, nameof(SxButton.AgentLabel), "Disable runner " + runner.Name);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SxButton>(200);
                builder.AddComponentParameter(201, nameof(SxButton.Appearance), ButtonAppearance.Outline);
                builder.AddComponentParameter(202, nameof(SxButton.IconStart), "play");
                builder.AddComponentParameter(203, nameof(SxButton.IconOnly), true);
                builder.AddComponentParameter(204, nameof(SxButton.Title), this.L["DeployCenterAdmin.Runners.Detail.Enable"]);
                builder.AddComponentParameter(205, nameof(SxButton.AriaLabel), this.L["DeployCenterAdmin.Runners.Detail.Enable"]);
                // Because the callback's receiver is this component, the page re-renders after the
                // awaited EnableRunnerAsync task completes.
                builder.AddComponentParameter(206, nameof(SxButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, async () => await model.EnableRunnerAsync(runner.Id)));
                builder.AddComponentParameter(207, nameof(SxButton.AgentLabel), "Enable runner " + runner.Name);
                builder.CloseComponent();
            }

            // Embedded runners get no delete button at all. Other runners always see it, but it is
            // disabled when CanDelete returns false, and DeleteTitle supplies the tooltip for both
            // cases.
            if (!DeployCenterRunnersPageModel.IsEmbedded(runner))
            {
                builder.OpenComponent<SxButton>(208);
                builder.AddComponentParameter(209, nameof(SxButton.Appearance), ButtonAppearance.Outline);
                builder.AddComponentParameter(210, nameof(SxButton.IconStart), "trash");
                builder.AddComponentParameter(211, nameof(SxButton.IconOnly), true);
                builder.AddComponentParameter(212, nameof(SxButton.Disabled), !DeployCenterRunnersPageModel.CanDelete(runner));
                builder.AddComponentParameter(213, nameof(SxButton.Title), DeleteTitle(runner));
                builder.AddComponentParameter(214, nameof(SxButton.AriaLabel), this.L["DeployCenterAdmin.Runners.Detail.Delete"]);
                // Like disable, delete only records the runner in _pendingDelete. No model call
                // happens from this click.
                builder.AddComponentParameter(215, nameof(SxButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => _pendingDelete = runner));
                builder.AddComponentParameter(216, nameof(SxButton.AgentLabel), "Delete runner " + runner.Name);
                builder.CloseComponent();
            }

            // The first close ends the actions block and the second ends the row element opened
            // for this runner. The final close after the loop ends the list container.
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    };

    #endregion

    #region Tokens panel

    /// <summary>The runner tokens panel — the toolbar, an error bar when loading failed, and
    /// either the token list or its empty state.</summary>
    private RenderFragment TokensPanel(DeployCenterRunnersPageModel model) => builder =>
    {
        // The tokens panel is a vertical stack with large gaps whose children fill the width. All
        // content is supplied through a nested ChildContent fragment.
        builder.OpenComponent<SxStack>(223);
        builder.AddComponentParameter(224, nameof(SxStack.Orientation), StackOrientation.Vertical);
        builder.AddComponentParameter(225, nameof(SxStack.Gap), ControlSize.Large);
        builder.AddComponentParameter(226, nameof(SxStack.HorizontalAlignment), HorizontalAlignment.Fill);
        builder.AddAttribute(227, "ChildContent", (RenderFragment)(builder2 =>
        {
            builder2.OpenElement(228, "div");
            builder2.AddAttribute(229, "class", "sx-dcr-toolbar");
            builder2.AddAttribute(230, "role", "toolbar");
            builder2.AddAttribute(231, "aria-label", L["DeployCenterAdmin.Runners.Tabs.Tokens"]);

            // The primary toolbar button starts token creation through BeginCreateToken, and its
            // text comes from TokensAddTokenLabel.
            builder2.OpenComponent<SxButton>(232);
            builder2.AddComponentParameter(233, nameof(SxButton.Importance), ButtonImportance.Primary);
            builder2.AddComponentParameter(234, nameof(SxButton.IconStart), "plus");
            builder2.AddComponentParameter(235, nameof(SxButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => model.BeginCreateToken()));
            builder2.AddComponentParameter(236, nameof(SxButton.AgentLabel), "Open the create registration token dialog");
            builder2.AddAttribute(237, "ChildContent", (RenderFragment)(builder3 => builder3.AddContent(238, TokensAddTokenLabel)));
            builder2.CloseComponent();

            builder2.AddMarkupContent(239, "\n                                        ");
            builder2.OpenElement(240, "div");
            builder2.AddAttribute(241, "class", "sx-dcr-toolbar-end");

            // The switch shows ShowRevokedTokens and reports changes through SetShowRevokedTokens,
            // so the model owns the flag and the switch never holds it. Both label and aria-label
            // pass RevokedTokenCount into the localized text.
            builder2.OpenComponent<SxSwitch>(242);
            builder2.AddComponentParameter(243, nameof(SxSwitch.Value), model.ShowRevokedTokens);
            builder2.AddComponentParameter(244, nameof(SxSwitch.ValueChanged), EventCallback.Factory.Create<bool>(this, v => model.SetShowRevokedTokens(v)));
            builder2.AddComponentParameter(245, nameof(SxSwitch.Label), L["DeployCenterAdmin.Runners.Tokens.ShowRevoked", model.RevokedTokenCount]);
            builder2.AddComponentParameter(246, nameof(SxSwitch.AriaLabel), L["DeployCenterAdmin.Runners.Tokens.ShowRevoked", model.RevokedTokenCount]);
            builder2.CloseComponent();

            // The progress ring appears at the end of the toolbar while Loading is true. It does
            // not replace the content below, so the list or empty state still renders during a
            // load.
            if (model.Loading)
            {
                builder2.OpenComponent<SxProgressRing>(247);
                builder2.AddComponentParameter(248, nameof(SxProgressRing.Size), "ControlSize.Small");
                builder2.CloseComponent();
            }

            builder2.CloseElement();
            builder2.CloseElement();

            // The error fragment is built on every render, but the message bar that uses it is
            // added only when Error is not null.
            RenderFragment error = builder3 => builder3.AddContent(252, model.Error);
            if (model.Error is not null)
            {
                builder2.OpenComponent<SxMessageBar>(249);
                builder2.AddComponentParameter(250, nameof(SxMessageBar.Intent), MessageIntent.Error);
                builder2.AddAttribute(251,
                    nameof(SxMessageBar.ChildContent), error);
                builder2.CloseComponent();
            }

            // Three exclusive states follow. An empty Tokens shows the empty-state card. A
            // non-empty Tokens with an empty VisibleTokens shows a short message with the revoked
            // count. Otherwise the token list renders. For example, 3 tokens with none visible
            // produce the AllRevoked text formatted with RevokedTokenCount, not the empty state.
            if (model.Tokens.Count == 0)
            {
                // The empty state is built as a local fragment and handed to a flat card: a
                // centered stack with a key icon, a title, and a secondary button.
                RenderFragment emptyChildContent = builder3 =>
                {
                    builder3.OpenComponent<SxStack>(256);
                    builder3.AddComponentParameter(257, nameof(SxStack.Orientation), StackOrientation.Vertical);
                    builder3.AddComponentParameter(258, nameof(SxStack.Gap), ControlSize.Medium);
                    builder3.AddComponentParameter(259, nameof(SxStack.HorizontalAlignment), HorizontalAlignment.Center);
                    builder3.AddComponentParameter(260, nameof(SxStack.Style), "padding: var(--sx-spacing-xl);");
                    builder3.AddAttribute(261, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenComponent<SxIcon>(262);
                        builder4.AddComponentParameter(263, nameof(SxIcon.Name), "key");
                        builder4.AddComponentParameter(264, nameof(SxIcon.Style), "font-size: 2rem; color: var(--sx-colorNeutralForeground3);");
                        builder4.CloseComponent();

                        builder4.AddMarkupContent(265, "\n                                                ");
                        builder4.OpenComponent<SxTypography>(266);
                        builder4.AddComponentParameter(267, nameof(SxTypography.Variant), TypographyVariant.Subtitle2);
                        builder4.AddAttribute(268, "ChildContent", (RenderFragment)(builder5 => builder5.AddContent(269, L["DeployCenterAdmin.Runners.Tokens.EmptyTitle"])));
                        builder4.CloseComponent();

                        builder4.AddMarkupContent(270, "\n                                                ");
                        builder4.OpenComponent<SxButton>(271);
                        builder4.AddComponentParameter(272, nameof(SxButton.Importance), ButtonImportance.Secondary);
                        builder4.AddComponentParameter(273, nameof(SxButton.IconStart), "plus");
                        // The empty state repeats the create action with the same callback and
                        // label as the toolbar button, so a first token can be created from either
                        // place.
                        builder4.AddComponentParameter(274, nameof(SxButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => model.BeginCreateToken()));
                        builder4.AddComponentParameter(275, nameof(SxButton.AgentLabel), "Open the create registration token dialog");
                        builder4.AddAttribute(276, "ChildContent", (RenderFragment)(builder5 => builder5.AddContent(277, TokensAddTokenLabel)));
                        builder4.CloseComponent();
                    }));
                    builder3.CloseComponent();
                };

                builder2.OpenComponent<SxCard>(253);
                builder2.AddComponentParameter(254, nameof(SxCard.Flat), true);
                builder2.AddAttribute(255, "ChildContent", emptyChildContent);
                builder2.CloseComponent();
            }
            else if (model.VisibleTokens.Count == 0)
            {
                // This card carries only the localized all-revoked message, with no add button.
                builder2.OpenComponent<SxCard>(278);
                builder2.AddComponentParameter(279, nameof(SxCard.Flat), true);
                builder2.AddAttribute(280, "ChildContent", (RenderFragment)(builder3 => builder3.AddContent(281,
                    L["DeployCenterAdmin.Runners.Tokens.AllRevoked", model.RevokedTokenCount])));
                builder2.CloseComponent();
            }
            else
            {
                // The token list goes into a flat card with NoPadding set. Its content comes
                // entirely from TokenList, which receives the same model.
                builder2.OpenComponent<SxCard>(295);
                builder2.AddComponentParameter(296, nameof(SxCard.Flat), true);
                builder2.AddComponentParameter(297, nameof(SxCard.NoPadding), true);
                builder2.AddAttribute(298, "ChildContent", TokenList(model));
                builder2.CloseComponent();
            }
        }));
        builder.CloseComponent();
    };

    /// <summary>A vertical stack around the content of the following panel.</summary>
    private RenderFragment SecondPanel(DeployCenterRunnersPageModel model) => builder =>
    {
        // SecondPanel uses the same vertical, large-gap, fill-width stack as the tokens panel and
        // takes its content from SecondPanelContent for the same model.
        builder.OpenComponent<SxStack>(371);
        builder.AddComponentParameter(372, nameof(SxStack.Orientation), StackOrientation.Vertical);
        builder.AddComponentParameter(373, nameof(SxStack.Gap), ControlSize.Large);
        builder.AddComponentParameter(374, nameof(SxStack.HorizontalAlignment), HorizontalAlignment.Fill);
        builder.AddAttribute(375, "ChildContent", SecondPanelContent(model));
        builder.CloseComponent();
    };
    #endregion
}
