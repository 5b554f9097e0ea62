/*
 * Builds the bodies and button rows of the pipeline editor's confirmation and YAML dialogs as
 * render-tree fragments. It also turns a dialog being closed into the matching cancel or
 * keep-editing action. Each Render method opens components with literal sequence numbers and
 * passes nested content on as RenderFragment delegates that point to sibling methods or page
 * builders, so each dialog is built in layers: content stack, body, then action row. Button
 * callbacks use page as the receiver and act on model, which holds the editor state. The
 * open-changed handlers ignore opening and act only when a dialog reports it closed.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.AI.Abstractions;
using BrinoRex.AI.Agents;
using BrinoRex.Blazor.Components;
using BrinoRex.Blazor.WebIDE.Services;
using BrinoRex.DeployCenter.Admin.Services;
using BrinoRex.PageResult;

namespace BrinoRex.DeployCenter.Admin.Pages;

public partial class DeployCenterPipelineEditorPage : BrinoRex.Blazor.Components.LocalizedComponentBase
{
    private sealed partial class EditorDialogs
    {
        /// <summary>
        /// Lays out the delete-job dialog as the confirmation text followed by a right-aligned
        /// horizontal row of buttons. The row's content comes from RenderDeleteJobDialogActions,
        /// which runs only when the stack renders its ChildContent. The sequence numbers are
        /// literals so the renderer's diff can match each frame across renders. They must stay
        /// unique within the method and must not be computed at runtime.
        /// </summary>
        internal void RenderDeleteJobDialogBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SxTypography>(278);
            builder.AddComponentParameter(279, "Variant", TypographyVariant.Body1);
            builder.AddAttribute(280, "ChildContent", new RenderFragment(page.BuildDeleteJobConfirmBody));
            builder.CloseComponent();
            builder.AddMarkupContent(282, "\n                                ");
            builder.OpenComponent<SxStack>(283);
            builder.AddComponentParameter(284, "Orientation", StackOrientation.Horizontal);
            builder.AddComponentParameter(285, "Gap", ControlSize.Medium);
            builder.AddComponentParameter(286, "HorizontalAlignment", HorizontalAlignment.End);
            builder.AddAttribute(287, "ChildContent", new RenderFragment(RenderDeleteJobDialogActions));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders Cancel and Confirm for removing a job. ConfirmDeleteJob is called synchronously,
        /// unlike the awaited confirm in the step dialog.
        /// </summary>
        internal void RenderDeleteJobDialogActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SxButton>(288);
            builder.AddComponentParameter(289, "Appearance", ButtonAppearance.Subtle);
            // The callback is created against the page component, so the page re-renders
            // after the click, not this nested class.
            builder.AddComponentParameter(290, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(page, () => model.CancelDeleteJob()));
            builder.AddComponentParameter(291, "AgentLabel", "Cancel deleting the job");
            builder.AddAttribute(292, "ChildContent", new RenderFragment(page.BuildCancelLabel));
            builder.CloseComponent();
            builder.AddMarkupContent(294, "\n                                    ");
            builder.OpenComponent<SxButton>(295);
            builder.AddComponentParameter(296, "Class", "dcpe-danger-btn");
            builder.AddComponentParameter(297, "IconStart", "trash");
            // Confirm is disabled while model.Saving is true, so a second delete cannot start
            // during a save that is still running. The Cancel button stays enabled either way.
            builder.AddComponentParameter(298, "Disabled", model.Saving);
            builder.AddComponentParameter(299, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(page, () => model.ConfirmDeleteJob()));
            builder.AddComponentParameter(300, "AgentLabel", "Confirm removing the job and its steps from the graph");
            builder.AddAttribute(301, "ChildContent", new RenderFragment(page.BuildDeleteJobConfirmLabel));
            builder.CloseComponent();
        }

        /// <summary>
        /// Only a false value acts. Any close that reports open as false is treated like the Cancel
        /// button, and the pending step deletion is cleared through CancelDeleteStep. Opening does
        /// nothing here.
        /// </summary>
        internal void OnDeleteStepDialogOpenChanged(bool open)
        {
            if (!open)
            {
                model.CancelDeleteStep();
            }
        }

        /// <summary>
        /// Wraps the step dialog body in a vertical stack with a 20rem minimum width, the same
        /// wrapper the leave dialog uses.
        /// </summary>
        internal void RenderDeleteStepDialogContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SxStack>(309);
            builder.AddComponentParameter(310, "Orientation", StackOrientation.Vertical);
            builder.AddComponentParameter(311, "Gap", ControlSize.Medium);
            builder.AddComponentParameter(312, "Style", "min-width: 20rem;");
            builder.AddAttribute(313, "ChildContent", new RenderFragment(RenderDeleteStepDialogBody));
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses the same layout as the job dialog body and differs only in the confirmation text
        /// builder and the action row it delegates to.
        /// </summary>
        internal void RenderDeleteStepDialogBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SxTypography>(314);
            builder.AddComponentParameter(315, "Variant", TypographyVariant.Body1);
            builder.AddAttribute(316, "ChildContent", new RenderFragment(page.BuildDeleteStepConfirmBody));
            builder.CloseComponent();
            builder.AddMarkupContent(318, "\n                                ");
            builder.OpenComponent<SxStack>(319);
            builder.AddComponentParameter(320, "Orientation", StackOrientation.Horizontal);
            builder.AddComponentParameter(321, "Gap", ControlSize.Medium);
            builder.AddComponentParameter(322, "HorizontalAlignment", HorizontalAlignment.End);
            builder.AddAttribute(323, "ChildContent", new RenderFragment(RenderDeleteStepDialogActions));
            builder.CloseComponent();
        }

        internal void RenderDeleteStepDialogActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SxButton>(324);
            builder.AddComponentParameter(325, "Appearance", ButtonAppearance.Subtle);
            builder.AddComponentParameter(326, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(page, () => model.CancelDeleteStep()));
            builder.AddComponentParameter(327, "AgentLabel", "Cancel deleting the pipeline step");
            builder.AddAttribute(328, "ChildContent", new RenderFragment(page.BuildCancelLabel));
            builder.CloseComponent();
            builder.AddMarkupContent(330, "\n                                    ");
            builder.OpenComponent<SxButton>(331);
            builder.AddComponentParameter(332, "Class", "dcpe-danger-btn");
            builder.AddComponentParameter(333, "IconStart", "trash");
            // The disabled state is read from model.Saving at render time, so it only reflects a
            // save once the page renders again.
            builder.AddComponentParameter(334, "Disabled", model.Saving);
            // The lambda awaits the task, so the callback does not finish until
            // ConfirmDeleteStepAsync completes.
            builder.AddComponentParameter(335, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(page, async () => await model.ConfirmDeleteStepAsync()));
            builder.AddComponentParameter(336, "AgentLabel", "Confirm deleting the pipeline step");
            builder.AddAttribute(337, "ChildContent", new RenderFragment(page.BuildDeleteStepConfirmLabel));
            builder.CloseComponent();
        }

        /// <summary>
        /// Closing the leave dialog without choosing takes the same path as the Keep editing button
        /// rather than the discard one. The model is passed so the page handler works on this
        /// editor's state.
        /// </summary>
        internal void OnLeaveDialogOpenChanged(bool open)
        {
            if (!open)
            {
                page.HandleKeepEditing(model);
            }
        }

        internal void RenderLeaveDialogContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SxStack>(345);
            builder.AddComponentParameter(346, "Orientation", StackOrientation.Vertical);
            builder.AddComponentParameter(347, "Gap", ControlSize.Medium);
            builder.AddComponentParameter(348, "Style", "min-width: 20rem;");
            builder.AddAttribute(349, "ChildContent", new RenderFragment(RenderLeaveDialogBody));
            builder.CloseComponent();
        }

        /// <summary>
        /// Places the warnings in a tight vertical stack above the right-aligned action row. The
        /// warnings stack is rendered even when RenderLeaveDialogWarnings adds nothing to it.
        /// </summary>
        internal void RenderLeaveDialogBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SxStack>(350);
            builder.AddComponentParameter(351, "Orientation", StackOrientation.Vertical);
            builder.AddComponentParameter(352, "Gap", ControlSize.Small);
            builder.AddAttribute(353, "ChildContent", new RenderFragment(RenderLeaveDialogWarnings));
            builder.CloseComponent();
            builder.AddMarkupContent(364, "\n                                ");
            builder.OpenComponent<SxStack>(365);
            builder.AddComponentParameter(366, "Orientation", StackOrientation.Horizontal);
            builder.AddComponentParameter(367, "Gap", ControlSize.Medium);
            builder.AddComponentParameter(368, "HorizontalAlignment", HorizontalAlignment.End);
            builder.AddAttribute(369, "ChildContent", new RenderFragment(RenderLeaveDialogActions));
            builder.CloseComponent();
        }

        /// <summary>
        /// Each warning is decided on its own, so zero, one or both can show. For example, IsDirty
        /// true, PendingLeave true and GraphDirty false shows only the unsaved-editor text. IsDirty
        /// false with both graph flags true shows only the graph text.
        /// </summary>
        internal void RenderLeaveDialogWarnings(RenderTreeBuilder builder)
        {
            if (model.IsDirty)
            {
                builder.OpenComponent<SxTypography>(354);
                builder.AddComponentParameter(355, "Variant", TypographyVariant.Body1);
                builder.AddComponentParameter(356, "Class", "sx-dcp-unsaved-step");
                builder.AddAttribute(357, "ChildContent", new RenderFragment(page.BuildUnsavedEditorBody));
                builder.CloseComponent();
            }
            // The graph warning needs both flags, so a dirty graph alone shows nothing unless a
            // leave is also pending.
            if (model.PendingLeave && model.GraphDirty)
            {
                builder.OpenComponent<SxTypography>(359);
                builder.AddComponentParameter(360, "Variant", TypographyVariant.Body1);
                builder.AddComponentParameter(361, "Class", "sx-dcp-unsaved-graph");
                builder.AddAttribute(362, "ChildContent", new RenderFragment(page.BuildUnsavedGraphBody));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Discard uses an outline button and Keep editing uses the high-importance primary one,
        /// which makes the non-destructive choice the prominent action. Neither button changes
        /// model here; both hand model to page handlers.
        /// </summary>
        internal void RenderLeaveDialogActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SxButton>(370);
            builder.AddComponentParameter(371, "Appearance", ButtonAppearance.Outline);
            builder.AddComponentParameter(372, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(page, () => page.HandleDiscardPending(model)));
            builder.AddComponentParameter(373, "AgentLabel", "Discard the unsaved changes and continue");
            builder.AddAttribute(374, "ChildContent", new RenderFragment(page.BuildDiscardLabel));
            builder.CloseComponent();
            builder.AddMarkupContent(376, "\n                                    ");
            builder.OpenComponent<SxButton>(377);
            builder.AddComponentParameter(378, "Appearance", ButtonAppearance.Primary);
            builder.AddComponentParameter(379, "Importance", ButtonImportance.High);
            builder.AddComponentParameter(380, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(page, () => page.HandleKeepEditing(model)));
            builder.AddComponentParameter(381, "AgentLabel", "Keep editing");
            builder.AddAttribute(382, "ChildContent", new RenderFragment(page.BuildKeepEditingLabel));
            builder.CloseComponent();
        }

        /// <summary>
        /// Like the delete dialogs, this handler acts only on close, and CloseYamlDialog runs
        /// whether the dialog was in import or export mode.
        /// </summary>
        internal void OnYamlDialogOpenChanged(bool open)
        {
            if (!open)
            {
                model.CloseYamlDialog();
            }
        }

        /// <summary>
        /// The YAML dialog is wider than the confirmation dialogs, between 32rem and 44rem, to fit
        /// the 14-row text area.
        /// </summary>
        internal void RenderYamlDialogContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SxStack>(390);
            builder.AddComponentParameter(391, "Orientation", StackOrientation.Vertical);
            builder.AddComponentParameter(392, "Gap", ControlSize.Medium);
            builder.AddComponentParameter(393, "Style", "min-width: 32rem; max-width: 44rem;");
            builder.AddAttribute(394, "ChildContent", new RenderFragment(RenderYamlDialogBody));
            builder.CloseComponent();
        }

        /// <summary>
        /// Picks one of three states, checked in order: the import editor, export in progress, or
        /// the read-only export result. Import mode wins outright, so Saving and ExportedYaml are
        /// ignored while importing.
        /// </summary>
        internal void RenderYamlDialogBody(RenderTreeBuilder builder)
        {
            if (model.YamlDialogImportMode)
            {
                builder.OpenComponent<SxTypography>(395);
                builder.AddComponentParameter(396, "Variant", TypographyVariant.Caption1);
                builder.AddComponentParameter(397, "Style", "color: var(--sx-colorNeutralForeground3);");
                builder.AddAttribute(398, "ChildContent", new RenderFragment(page.BuildYamlImportHint));
                builder.CloseComponent();
                builder.AddMarkupContent(400, "\n                                    ");
                builder.OpenComponent<SxTextArea>(401);
                builder.AddComponentParameter(402, "Value", model.YamlImportText);
                // A null value from the text area is stored as an empty string, so YamlImportText
                // never becomes null through this input. The callback is bound to page, so each
                // update re-renders the page with the new text.
                builder.AddComponentParameter(403, "ValueChanged", EventCallback.Factory.Create<string>(page, (string v) => { model.YamlImportText = v ?? ""; }));
                builder.AddComponentParameter(404, "Immediate", true);
                builder.AddComponentParameter(405, "Rows", (int?)14);
                builder.AddComponentParameter(406, "AiAssistEnabled", false);
                builder.AddComponentParameter(407, "Spellcheck", (bool?)false);
                builder.AddComponentParameter(408, "Resize", TextAreaResize.Vertical);
                builder.AddComponentParameter(409, "Class", "sx-dcp-yaml-editor");
                builder.AddComponentParameter(410, "Placeholder", page.L["DeployCenterAdmin.PipelineEditor.Yaml.ImportPlaceholder"]);
                builder.AddComponentParameter(411, "AriaLabel", page.L["DeployCenterAdmin.PipelineEditor.Yaml.ImportAria"]);
                builder.CloseComponent();
                // The error bar appears only when at least one import error is recorded. An empty
                // list renders nothing between the text area and the footer, and the bar's
                // sequence numbers stay distinct from the footer's so the diff can track the bar
                // coming and going.
                if (model.YamlImportErrors.Count > 0)
                {
                    builder.OpenComponent<SxMessageBar>(412);
                    builder.AddComponentParameter(413, "Intent", MessageIntent.Error);
                    builder.AddComponentParameter(414, "Class", "sx-dcp-yaml-errors");
                    builder.AddAttribute(415, "ChildContent", new RenderFragment(BuildYamlImportErrors));
                    builder.CloseComponent();
                }
                builder.OpenComponent<SxStack>(430);
                builder.AddComponentParameter(431, "Orientation", StackOrientation.Horizontal);
                builder.AddComponentParameter(432, "Gap", ControlSize.Medium);
                builder.AddComponentParameter(433, "HorizontalAlignment", HorizontalAlignment.End);
                builder.AddAttribute(434, "ChildContent", new RenderFragment(BuildYamlImportFooter));
                builder.CloseComponent();
                // Returning here keeps every export frame out of the tree while in import mode.
                return;
            }
            // Shows the exporting indicator only while a save runs and no YAML has arrived yet.
            // For example, Saving true with ExportedYaml set still shows the existing text. Saving
            // false with ExportedYaml null falls through to an empty read-only area.
            if (model.Saving && model.ExportedYaml == null)
            {
                builder.OpenComponent<SxStack>(451);
                builder.AddComponentParameter(452, "Orientation", StackOrientation.Horizontal);
                builder.AddComponentParameter(453, "Gap", ControlSize.Small);
                builder.AddComponentParameter(454, "VerticalAlignment", VerticalAlignment.Center);
                builder.AddAttribute(455, "ChildContent", new RenderFragment(page.BuildYamlExporting));
                builder.CloseComponent();
                return;
            }
            builder.OpenComponent<SxTextArea>(463);
            // A null export is shown as an empty read-only box instead of being passed on as null.
            builder.AddComponentParameter(464, "Value", model.ExportedYaml ?? "");
            builder.AddComponentParameter(465, "ReadOnly", true);
            builder.AddComponentParameter(466, "Rows", (int?)14);
            builder.AddComponentParameter(467, "AiAssistEnabled", false);
            builder.AddComponentParameter(468, "Spellcheck", (bool?)false);
            builder.AddComponentParameter(469, "Resize", TextAreaResize.Vertical);
            builder.AddComponentParameter(470, "Class", "sx-dcp-yaml-editor");
            builder.AddComponentParameter(471, "AriaLabel", page.L["DeployCenterAdmin.PipelineEditor.Yaml.ExportAria"]);
            builder.CloseComponent();
            builder.AddMarkupContent(472, "\n                                    ");
            builder.OpenComponent<SxStack>(473);
            builder.AddComponentParameter(474, "Orientation", StackOrientation.Horizontal);
            builder.AddComponentParameter(475, "Gap", ControlSize.Medium);
            builder.AddComponentParameter(476, "HorizontalAlignment", HorizontalAlignment.End);
            builder.AddAttribute(477, "ChildContent", new RenderFragment(BuildYamlExportFooter));
            builder.CloseComponent();
        }
    }
}
