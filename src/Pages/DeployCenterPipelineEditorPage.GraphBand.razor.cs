/*
 * Builds the pipeline editor's dependency-graph band by hand with a RenderTreeBuilder. The band
 * has a header with a job-count badge, YAML export and import buttons and a collapse toggle. Below
 * it come optional warning bars for a refused edge and for a cycle, then the job graph while the
 * preview is expanded. All state is read from the page model, and clicks, node selection and edge
 * drags call back into it. The next render then rebuilds the band from the model's new values,
 * using GraphNodes for the graph nodes and GraphBandBodyClass for the body's CSS class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Components;

using System;
using System.Collections.Generic;
using System.Linq;

namespace BrinoRex.DeployCenter.Admin.Pages;

public partial class DeployCenterPipelineEditorPage : BrinoRex.Blazor.Components.LocalizedComponentBase
{
    /// <summary>
    /// Sequence numbers are constant literals that rise through the code, which Blazor's diff uses
    /// to match frames between renders. Each conditional block below keeps its own numbers, so
    /// adding or dropping one block does not shift the others.
    /// </summary>
    private Microsoft.AspNetCore.Components.RenderFragment GraphBand(DeployCenterPipelineEditorPageModel model)
 => builder =>
 {
 builder.OpenElement(0, "div");
 builder.AddAttribute(1, "class", "sx-dcp-graphband");

 builder.OpenElement(2, "div");
 builder.AddAttribute(3, "class", "sx-dcp-graphband-head");

 builder.OpenElement(4, "span");
 builder.AddAttribute(5, "class", "sx-dcp-graphband-identity");
 builder.OpenComponent<SxIcon>(6);
 builder.AddComponentParameter(7, "Name", "diagram-project");
 builder.CloseComponent();
 builder.AddMarkupContent(8, " ");
 builder.OpenComponent<SxTypography>(9);
 builder.AddComponentParameter(10, "Variant", TypographyVariant.BodyHighlight);
 builder.AddAttribute(11, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Graph.Title"])));
 builder.CloseComponent();
 builder.AddMarkupContent(12, " ");
 builder.OpenComponent<SxBadge>(13);
 // The badge shows the number of jobs in the model, so three jobs render as "3".
 builder.AddComponentParameter(14, "Content", model.Jobs.Count.ToString());
 builder.AddComponentParameter(15, "Appearance", BadgeAppearance.Soft);
 builder.CloseComponent();
 builder.CloseElement();

 builder.AddMarkupContent(16, " <span class=\"sx-dcp-graphband-spacer\"></span> ");

 builder.OpenElement(17, "span");
 builder.AddAttribute(18, "class", "sx-dcp-graphband-actions");

 builder.OpenComponent<SxButton>(19);
 builder.AddComponentParameter(20, "Appearance", ButtonAppearance.Outline);
 builder.AddComponentParameter(21, "Importance", ButtonImportance.Secondary);
 builder.AddComponentParameter(22, "IconStart", "file-export");
 builder.AddComponentParameter(23, "Size", ControlSize.Small);
 builder.AddComponentParameter(24, "Class", "sx-dcp-yaml-export");
 // Both YAML buttons are disabled while model.Saving is true, so neither panel can be opened
 // during a save.
 builder.AddComponentParameter(25, "Disabled", model.Saving);
 // The export call is awaited inside the callback, so the EventCallback waits for the task to
 // finish before its follow-up render.
 builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await model.OpenExportYamlDialogAsync()));
 builder.AddComponentParameter(27, "AgentLabel", "Open the pipeline YAML export panel");
 builder.AddAttribute(28, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Yaml.Export"])));
 builder.CloseComponent();
 builder.AddMarkupContent(29, " ");

 builder.OpenComponent<SxButton>(30);
 builder.AddComponentParameter(31, "Appearance", ButtonAppearance.Outline);
 builder.AddComponentParameter(32, "Importance", ButtonImportance.Secondary);
 builder.AddComponentParameter(33, "IconStart", "file-import");
 builder.AddComponentParameter(34, "Size", ControlSize.Small);
 builder.AddComponentParameter(35, "Class", "sx-dcp-yaml-import");
 builder.AddComponentParameter(36, "Disabled", model.Saving);
 builder.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => model.OpenImportYamlDialog()));
 builder.AddComponentParameter(38, "AgentLabel", "Open the pipeline YAML import panel");
 builder.AddAttribute(39, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Yaml.Import"])));
 builder.CloseComponent();
 builder.AddMarkupContent(40, " ");

 builder.OpenComponent<SxButton>(41);
 builder.AddComponentParameter(42, "Appearance", ButtonAppearance.Subtle);
 builder.AddComponentParameter(43, "IconOnly", true);
 // The icon points down while the preview is collapsed and up while it is expanded, and the
 // AriaLabel below switches between the expand and collapse texts in the same way.
 builder.AddComponentParameter(44, "IconStart", model.GraphPreviewCollapsed ? "chevron-down" : "chevron-up");
 builder.AddComponentParameter(45, "Size", ControlSize.Small);
 builder.AddComponentParameter(46, "Class", "sx-dcp-graphband-toggle");
 builder.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => model.ToggleGraphPreview()));
 builder.AddComponentParameter(48, "AriaLabel", model.GraphPreviewCollapsed ? L["DeployCenterAdmin.PipelineEditor.Graph.Expand"] : L["DeployCenterAdmin.PipelineEditor.Graph.Collapse"]);
 builder.AddComponentParameter(49, "AgentLabel", "Toggle the dependency-graph preview band");
 builder.CloseComponent();

 builder.CloseElement();
 builder.CloseElement();

 // The notice is copied to a local that the ChildContent lambda captures, so the bar shows the
 // value read in this render.
 string? edge = model.EdgeNotice;
 if (edge != null)
 {
 builder.OpenComponent<SxMessageBar>(50);
 builder.AddComponentParameter(51, "Intent", MessageIntent.Warning);
 builder.AddComponentParameter(52, "Class", "sx-dcp-edge-notice");
 // This bar can be dismissed through the model, unlike the cycle bar below, which has no OnDismiss
 // and renders whenever CycleError is non-null.
 builder.AddComponentParameter(53, "OnDismiss", EventCallback.Factory.Create(this, () => model.DismissEdgeNotice()));
 builder.AddAttribute(54, "ChildContent", (RenderFragment)(content =>
 {
 content.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Graph.EdgeCycleRefused"]);
 content.AddContent(1, " ");
 content.AddContent(2, edge);
 }));
 builder.CloseComponent();
 }

 string? cycle = model.CycleError;
 if (cycle != null)
 {
 builder.OpenComponent<SxMessageBar>(55);
 builder.AddComponentParameter(56, "Intent", MessageIntent.Warning);
 builder.AddComponentParameter(57, "Class", "sx-dcp-cycle-bar");
 builder.AddAttribute(58, "ChildContent", (RenderFragment)(content =>
 {
 content.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Graph.CycleError"]);
 content.AddContent(1, " ");
 content.AddContent(2, cycle);
 }));
 builder.CloseComponent();
 }

 // While the preview is collapsed, DcJobGraph is left out of the render tree entirely rather than
 // hidden.
 if (!model.GraphPreviewCollapsed)
 {
 builder.OpenElement(59, "div");
 builder.AddAttribute(60, "class", GraphBandBodyClass(model));
 builder.OpenComponent<DcJobGraph>(61);
 // A new node list is built from model.Jobs on every render of the band.
 builder.AddComponentParameter(62, "Nodes", GraphNodes(model));
 builder.AddComponentParameter(63, "SelectedKey", model.SelectedJobKey);
 builder.AddComponentParameter(64, "CycleKeys", model.CycleKeys);
 builder.AddComponentParameter(65, "OnNodeSelected", EventCallback.Factory.Create<string>(this, key => model.SelectJobByKey(key)));
 // The graph reports a new edge as a tuple whose items go to TryAddDependencyEdge as its first and
 // second arguments, and the model decides whether to add it.
 builder.AddComponentParameter(66, "OnEdgeAdded", EventCallback.Factory.Create<(string, string)>(this, e => model.TryAddDependencyEdge(e.Item1, e.Item2)));
 builder.AddComponentParameter(67, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Graph.Title"]);
 builder.CloseComponent();
 builder.CloseElement();
 }

 builder.CloseElement();
 };

 /// <summary>
 /// Until the user has toggled the preview, an extra modifier class is added so the stylesheet can
 /// apply a responsive default. After a toggle, only the base class is used.
 /// </summary>
 private static string GraphBandBodyClass(DeployCenterPipelineEditorPageModel model)
 => model.GraphPreviewUserToggled ? "sx-dcp-graphband-body" : "sx-dcp-graphband-body sx-dcp-graphband-body--responsive-default";

 /// <summary>
 /// Maps each job to one graph node in job order, with the key as identity and the name as label.
 /// The third argument is the key only when it differs from the name under an ordinal comparison:
 /// key "build" with name "Build" passes "build", while name "build" passes null. The requirement
 /// badge is localized with the count and is null when the count is zero.
 /// </summary>
 private IReadOnlyList<DcJobGraphNode> GraphNodes(DeployCenterPipelineEditorPageModel model)
 {
 var nodes = new List<DcJobGraphNode>();
 nodes.AddRange(model.Jobs.Select(job => new DcJobGraphNode(
 job.Key,
 job.Name,
 string.Equals(job.Name, job.Key, StringComparison.Ordinal) ? null : job.Key,
 job.DependsOn,
 null,
 job.RequirementCount > 0 ? L["DeployCenterAdmin.PipelineEditor.Graph.RequirementBadge", job.RequirementCount] : null,
 false)));
 return nodes;
 }

}
