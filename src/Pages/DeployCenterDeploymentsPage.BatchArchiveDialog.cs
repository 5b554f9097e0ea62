/*
 * Builds the batch-archive confirmation dialog for the deployments page as a hand-written render
 * tree. The dialog's open state is two-way bound to _confirmBatchArchive. The dialog body shows
 * how many ids are selected. Cancel only clears that flag, while Confirm clears it and then
 * archives the selected ids through the page model. The file also declares the page's injected JS
 * and navigation services and the records that describe a runner-lane layout of job bars and time
 * ticks.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using BrinoRex.DeployCenter.Admin.Components;
using BrinoRex.DeployCenter.Admin.Services;
using BrinoRex.Blazor.Components;

namespace BrinoRex.DeployCenter.Admin.Pages;

public partial class DeployCenterDeploymentsPage : LocalizedComponentBase
{
    private RenderFragment BatchArchiveConfirmDialog(DeployCenterDeploymentsPageModel model) => dialog =>
    {
        // Each nested RenderFragment gets its own builder, so its sequence numbers restart at 0.
        // Within one builder they must stay unique and fixed, because the diff pairs frames by
        // them.
        dialog.OpenComponent<SxDialog>(0);
        dialog.AddComponentParameter(1, "Open", (bool?)_confirmBatchArchive);
        // Writing back through OpenChanged keeps the flag in step when SxDialog closes itself, so
        // the next render does not reopen it.
        dialog.AddComponentParameter(2, "OpenChanged", EventCallback.Factory.Create<bool>(this, open => _confirmBatchArchive = open));
        dialog.AddComponentParameter(3, "Title", L["DeployCenterAdmin.Deployments.BatchArchive.Title"]);
        dialog.AddComponentParameter(4, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenComponent<SxStack>(0);
            body.AddComponentParameter(1, "Orientation", StackOrientation.Vertical);
            body.AddComponentParameter(2, "Gap", ControlSize.Medium);
            body.AddComponentParameter(3, "Style", "min-width: 22rem;");
            body.AddComponentParameter(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<SxTypography>(0);
                content.AddComponentParameter(1, "Variant", TypographyVariant.Body);
                content.AddComponentParameter(2, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(0, L["DeployCenterAdmin.Deployments.BatchArchive.Body", model.SelectedIds.Count])));
                content.CloseComponent();

                // Sequence numbers continue from the previous sibling (3 after 0–2), so both
                // children of this stack stay distinct.
                content.OpenComponent<SxStack>(3);
                content.AddComponentParameter(4, "Orientation", StackOrientation.Horizontal);
                content.AddComponentParameter(5, "Gap", ControlSize.Medium);
                content.AddComponentParameter(6, "HorizontalAlignment", HorizontalAlignment.Right);
                content.AddComponentParameter(7, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<SxButton>(0);
                    buttons.AddComponentParameter(1, "Appearance", ButtonAppearance.Secondary);
                    buttons.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _confirmBatchArchive = false));
                    buttons.AddComponentParameter(3, "AgentLabel", "Close the batch archive confirmation");
                    buttons.AddComponentParameter(4, "ChildContent", (RenderFragment)(label =>
                        label.AddContent(0, L["DeployCenterAdmin.Deployments.Trigger.Cancel"])));
                    buttons.CloseComponent();

                    buttons.OpenComponent<SxButton>(5);
                    buttons.AddComponentParameter(6, "Importance", ButtonImportance.Primary);
                    buttons.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                    {
                        // The flag is cleared before the await, so the dialog hides when the
                        // handler first yields rather than after archiving ends.
                        _confirmBatchArchive = false;
                        // ToArray copies the current selection, so changes to SelectedIds during
                        // the awaited call do not alter the ids being archived.
                        await model.BatchArchiveAsync(model.SelectedIds.ToArray());
                    }));
                    buttons.AddComponentParameter(8, "AgentLabel", "Confirm archiving the checked executions");
                    buttons.AddComponentParameter(9, "ChildContent", (RenderFragment)(label =>
                        label.AddContent(0, L["DeployCenterAdmin.Deployments.BatchArchive.Confirm"])));
                    buttons.CloseComponent();
                }));
                content.CloseComponent();
            }));
            body.CloseComponent();
        }));
        dialog.CloseComponent();
    };
    private readonly Dictionary<Guid, bool> _stepExpandOverrides = [];

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Holds one job execution together with the position and size of its bar in the lane drawing.
    /// </summary>
    private sealed record LaneBar(DeployCenterJobExecution Job, double X, double Y, double Width, double Height);

    /// <summary>
    /// Holds one time tick as an X position, its label text and an anchor string.
    /// </summary>
    private sealed record LaneTick(double X, string Label, string Anchor);

    /// <summary>
    /// Holds the complete lane layout: runner names, bars, ticks, overall integer width and height,
    /// and an optional X for the current time.
    /// </summary>
    private sealed record LaneModel(
        IReadOnlyList<string> Runners,
        IReadOnlyList<LaneBar> Bars,
        IReadOnlyList<LaneTick> Ticks,
        int Width,
        int Height,
        double? NowX);
}
