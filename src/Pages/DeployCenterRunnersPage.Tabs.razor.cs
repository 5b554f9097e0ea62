/*
 * Builds the runner page's three tab panels (runners, tokens and provisioning) as Blazor
 * render-tree code inside a nested scope object that reads the page's localizer and a shared page
 * model. Each panel's content is a cached render fragment, so building the runners panel walks
 * BuildRunnersTab, then BuildRunnersTabContent, then one of a spinner, an empty state or the grid.
 * Buttons and message bars route their clicks to small handler methods that call into the model,
 * with the page as event receiver. The model's Loading, Error, SelectedRunnerMissing and Runners
 * values decide which branches appear.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// Runner management page inside DeployCenter, with the runners, tokens and
/// provisioning tab panels.
/// </summary>
public partial class DeployCenterRunnersPage : LocalizedComponentBase
{

    /// <summary>
    /// Declared with null! and dereferenced directly by every builder below, so it has to be
    /// assigned before the first render or these methods throw.
    /// </summary>
    private DeployCenterRunnersPageModel model = null!;

    private sealed partial class PageRenderScope
    {
        /// <summary>
        /// Emits the three panels in a fixed order with fixed sequence numbers; the numbers let the
        /// renderer's diff match each call site across renders, so they must stay constant for a
        /// given position. Each ChildContent fragment is created once with ??= and then reused
        /// rather than reallocated on every render.
        /// </summary>
        internal void BuildPageBoxContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SxTabPanel>(25);
            builder.AddComponentParameter(26, "Id", "runners");
            builder.AddComponentParameter(27, "Label", page.L["DeployCenterAdmin.Runners.Tabs.Runners"]);
            builder.AddComponentParameter(28, "Icon", "microchip");
            builder.AddAttribute(29, "ChildContent", runnersTab ??= new RenderFragment(BuildRunnersTab));
            builder.CloseComponent();
            builder.AddMarkupContent(217, "\n\n                            ");

            builder.OpenComponent<SxTabPanel>(218);
            builder.AddComponentParameter(219, "Id", "tokens");
            builder.AddComponentParameter(220, "Label", page.L["DeployCenterAdmin.Runners.Tabs.Tokens"]);
            builder.AddComponentParameter(221, "Icon", "key");
            builder.AddAttribute(222, "ChildContent", tokensPanel ??= new RenderFragment(BuildTokensPanel));
            builder.CloseComponent();
            builder.AddMarkupContent(365, "\n\n                            ");

            builder.OpenComponent<SxTabPanel>(366);
            // The panel ids double as tab keys; ShowTokensTab sets the model's ActiveTab to the
            // same "tokens" string used for the second panel.
            builder.AddComponentParameter(367, "Id", "provisioning");
            builder.AddComponentParameter(368, "Label", page.L["DeployCenterAdmin.Runners.Tabs.Provisioning"]);
            builder.AddComponentParameter(369, "Icon", "server");
            builder.AddAttribute(370, "ChildContent", secondPanel ??= new RenderFragment(BuildSecondPanel));
            builder.CloseComponent();
        }

        internal void BuildRunnersTab(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SxStack>(30);
            builder.AddComponentParameter(31, "Orientation", StackOrientation.Vertical);
            builder.AddComponentParameter(32, "Gap", ControlSize.Large);
            builder.AddComponentParameter(33, "HorizontalAlignment", HorizontalAlignment.Stretch);
            builder.AddAttribute(34, "ChildContent", runnersTabContent ??= new RenderFragment(BuildRunnersTabContent));
            builder.CloseComponent();
        }

        /// <summary>
        /// The toolbar always renders first, then any error and missing-runner bars, and finally
        /// exactly one body: a spinner, an empty card or the grid, chosen by the early returns
        /// below.
        /// </summary>
        internal void BuildRunnersTabContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "sx-dcr-toolbar");
            builder.AddAttribute(37, "role", "toolbar");
            builder.AddAttribute(38, "aria-label", page.L["DeployCenterAdmin.Runners.Tabs.Runners"]);

            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "sx-dcr-summary");
            // The localized summary takes the online count and the total runner count as format
            // arguments, for example 3 and 5 when three of five runners are online.
            builder.AddContent(41, page.L["DeployCenterAdmin.Runners.Summary", model.OnlineCount, model.Runners.Count]);
            builder.CloseElement();
            builder.AddMarkupContent(42, "\n                                        ");

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "sx-dcr-toolbar-end");
            // The small ring only signals a load in progress; the reload button beside it stays in
            // the tree and is merely disabled.
            if (model.Loading)
            {
                builder.OpenComponent<SxProgressRing>(45);
                builder.AddComponentParameter(46, "Size", "ControlSize.Small");
                builder.CloseComponent();
            }
            builder.OpenComponent<SxButton>(47);
            builder.AddComponentParameter(48, "Importance", ButtonImportance.Secondary);
            builder.AddComponentParameter(49, "IconStart", "arrows-rotate");
            // Disabling during Loading keeps this button from starting a second reload while one
            // is still running.
            builder.AddComponentParameter(50, "Disabled", model.Loading);
            builder.AddComponentParameter(51, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(page, reloadHandler ??= new Func<Task>(ReloadAsync)));
            builder.AddComponentParameter(52, "AgentLabel", "Reload the runner and registration token lists");
            builder.AddAttribute(53, "ChildContent", new RenderFragment(page.BuildRefreshLabel));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            if (model.Error != null)
            {
                builder.OpenComponent<SxMessageBar>(55);
                builder.AddComponentParameter(56, "Intent", MessageIntent.Error);
                builder.AddAttribute(57, "ChildContent", errorContent ??= new RenderFragment(BuildError));
                builder.CloseComponent();
            }

            // Only shown while the model flags the selected runner as missing; dismissing it calls
            // DismissRunnerMissing, which hands off to the model.
            if (model.SelectedRunnerMissing)
            {
                builder.OpenComponent<SxMessageBar>(59);
                builder.AddComponentParameter(60, "Intent", MessageIntent.Warning);
                builder.AddComponentParameter(61, "OnDismiss",
                    EventCallback.Factory.Create(page, dismissRunnerMissingHandler ??= new Action(DismissRunnerMissing)));
                builder.AddAttribute(62, "ChildContent", new RenderFragment(page.BuildRunnerMissingLabel));
                builder.CloseComponent();
            }

            // A full-size spinner replaces the list only when nothing is loaded yet. Tracing the
            // cases: Loading with 0 runners shows the spinner, not Loading with 0 runners shows
            // the empty card, and Loading with 5 runners still shows the grid, with only the
            // toolbar ring marking the refresh.
            if (model.Loading && model.Runners.Count == 0)
            {
                builder.OpenComponent<SxStack>(64);
                builder.AddComponentParameter(65, "Orientation", StackOrientation.Vertical);
                builder.AddComponentParameter(66, "Gap", ControlSize.Small);
                builder.AddComponentParameter(67, "HorizontalAlignment", HorizontalAlignment.Center);
                builder.AddComponentParameter(68, "Style", "padding: var(--sx-spacing-xl);");
                builder.AddAttribute(69, "ChildContent", Lambdas.progressRingFragment ??= new RenderFragment(Lambdas.Instance.BuildProgressRing));
                builder.CloseComponent();
                // Returning here skips the empty-state and grid branches, so at most one body
                // element is emitted.
                return;
            }

            if (model.Runners.Count == 0)
            {
                builder.OpenComponent<SxCard>(71);
                builder.AddComponentParameter(72, "Flat", true);
                builder.AddAttribute(73, "ChildContent", emptyState ??= new RenderFragment(BuildEmptyState));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<SxCard>(96);
            builder.AddComponentParameter(97, "Flat", true);
            builder.AddComponentParameter(98, "NoPadding", true);
            builder.AddAttribute(99, "ChildContent", runnersGrid ??= new RenderFragment(BuildRunnersGrid));
            builder.CloseComponent();
        }

        /// <summary>
        /// Awaits the model's load so the event callback completes only after the runner and token
        /// lists have been refetched.
        /// </summary>
        internal async Task ReloadAsync()
        {
            await model.LoadAsync();
        }

        internal void BuildError(RenderTreeBuilder builder)
        {
            // Called only when Error is non-null, because the message bar that holds this fragment
            // is rendered only in that case.
            builder.AddContent(58, model.Error);
        }

        internal void DismissRunnerMissing()
        {
            model.DismissRunnerMissing();
        }

        /// <summary>
        /// Centers the icon, text and button with the same padding as the loading spinner, so the
        /// empty and loading states take a similar shape.
        /// </summary>
        internal void BuildEmptyState(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SxStack>(74);
            builder.AddComponentParameter(75, "Orientation", StackOrientation.Vertical);
            builder.AddComponentParameter(76, "Gap", ControlSize.Small);
            builder.AddComponentParameter(77, "HorizontalAlignment", HorizontalAlignment.Center);
            builder.AddComponentParameter(78, "Style", "padding: var(--sx-spacing-xl);");
            builder.AddAttribute(79, "ChildContent", emptyStateContent ??= new RenderFragment(BuildEmptyStateContent));
            builder.CloseComponent();
        }

        internal void BuildEmptyStateContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SxIcon>(80);
            builder.AddComponentParameter(81, "Name", "microchip");
            builder.AddComponentParameter(82, "Style", "font-size: 2rem; color: var(--sx-colorNeutralForeground3);");
            builder.CloseComponent();
            builder.AddMarkupContent(83, "\n                                                ");

            builder.OpenComponent<SxTypography>(84);
            builder.AddComponentParameter(85, "Variant", TypographyVariant.Body);
            builder.AddAttribute(86, "ChildContent", new RenderFragment(page.BuildEmptyLabel));
            builder.CloseComponent();
            builder.AddMarkupContent(88, "\n                                                ");

            // With no runners registered, this button points the user to the tokens tab, where
            // registration tokens are handled.
            builder.OpenComponent<SxButton>(89);
            builder.AddComponentParameter(90, "Importance", ButtonImportance.Secondary);
            builder.AddComponentParameter(91, "IconStart", "key");
            builder.AddComponentParameter(92, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(page, showTokensTabHandler ??= new Action(ShowTokensTab)));
            builder.AddComponentParameter(93, "AgentLabel", "Switch to the registration tokens tab");
            builder.AddAttribute(94, "ChildContent", new RenderFragment(page.BuildTokensTabLabel));
            builder.CloseComponent();
        }

        /// <summary>
        /// Only changes the model's ActiveTab value; the tab actually switches only if the tab host
        /// reads that value on the next render.
        /// </summary>
        internal void ShowTokensTab()
        {
            model.ActiveTab = "tokens";
        }
    }
}
