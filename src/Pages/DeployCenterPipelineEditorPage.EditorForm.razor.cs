/*
 * Builds the step editor for the pipeline editor's right panel as a RenderFragment over a page
 * model. It shows either a hint when no step is selected, or a vertical form bound to the selected
 * step's edit buffer. Each input writes its new value straight into a model property through a
 * ValueChanged EventCallback whose receiver is this component, so the page re-renders after every
 * edit. On that render the dirty marker, the invalid-JSON notes, the applied-template badge and
 * each button's enabled state are worked out again from the model. Applying a template, saving and
 * discarding are all handed to methods on the model, and the form keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages
{
    /// <summary>
    /// Deploy Center Admin — Pipeline Editor.
    /// The right panel holds the per-step editor form: name, handler, step template,
    /// handler config and assertions as raw JSON in SxJsonEditor controls (validated
    /// before save), and the step timeout.
    /// </summary>
    public partial class DeployCenterPipelineEditorPage : LocalizedComponentBase
    {
        #region Markup

        /// <summary>
        /// Returns a delegate, not rendered output: the lambda captures the model and reads its
        /// properties only when Blazor runs the fragment. Values such as IsDirty or Saving
        /// therefore reflect the model at render time, not at the moment EditorForm was called.
        /// </summary>
        private RenderFragment EditorForm(DeployCenterPipelineEditorPageModel model)
        {
            return builder =>
            {
                // The root div is opened in both branches and closed once at the end, so the panel
                // keeps its container class whether or not a step is selected.
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "dcpe-editor");
                // The two branches use different sequence numbers (2–5 for the hint, 6–10 for the
                // form), so the renderer's diff treats them as separate subtrees. Switching from
                // no selection to a selected step replaces the hint rather than patching it.
                if (model.SelectedStep == null)
                {
                    // Nothing selected: a hint in the right panel.
                    builder.OpenComponent<SxTypography>(2);
                    builder.AddComponentParameter(3, "Variant", TypographyVariant.Body1);
                    builder.AddComponentParameter(4, "Style", "color: var(--sx-colorNeutralForeground3);");
                    // Child content is a nested RenderFragment with its own builder, and that
                    // builder's sequence numbers start again at 0. This is why the same small
                    // numbers repeat inside every nested section below.
                    builder.AddAttribute(5, "ChildContent", (RenderFragment)(text =>
                        text.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.NoSelection"])));
                    builder.CloseComponent();
                }
                else
                {
                    // Step editor
                    builder.OpenComponent<SxStack>(6);
                    builder.AddComponentParameter(7, "Orientation", StackOrientation.Vertical);
                    builder.AddComponentParameter(8, "Gap", ControlSize.Medium);
                    builder.AddComponentParameter(9, "HorizontalAlignment", HorizontalAlignment.Stretch);
                    // Everything in the form is rendered through the builder named form, whose
                    // sequence numbers run from 0 to 56 across the header, the sections and the
                    // action row.
                    builder.AddAttribute(10, "ChildContent", (RenderFragment)(form =>
                    {
                        form.OpenComponent<SxStack>(0);
                        form.AddComponentParameter(1, "Orientation", StackOrientation.Horizontal);
                        form.AddComponentParameter(2, "Gap", ControlSize.Small);
                        form.AddComponentParameter(3, "VerticalAlignment", VerticalAlignment.Center);
                        form.AddAttribute(4, "ChildContent", (RenderFragment)(header =>
                        {
                            header.OpenComponent<SxTypography>(0);
                            header.AddComponentParameter(1, "Variant", TypographyVariant.Subtitle2);
                            header.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
                                text.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.Title"])));
                            header.CloseComponent();
                            // The dot and the caption are emitted only while the model reports
                            // unsaved changes. Both sit inside the header stack, so they appear
                            // next to the title.
                            if (model.IsDirty)
                            {
                                // The dot is marked aria-hidden because it carries no text. The
                                // caption that follows gives screen readers the unsaved state.
                                header.AddMarkupContent(3, "<span class=\"dcpe-dirty-dot\" aria-hidden=\"true\"></span>");
                                header.OpenComponent<SxTypography>(4);
                                header.AddComponentParameter(5, "Variant", TypographyVariant.Caption1);
                                header.AddComponentParameter(6, "Style", "color: var(--sx-colorNeutralForeground3);");
                                header.AddAttribute(7, "ChildContent", (RenderFragment)(text =>
                                    text.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.Unsaved"])));
                                header.CloseComponent();
                            }
                        }));
                        form.CloseComponent();

                        // Step metadata
                        form.OpenComponent<SxInput>(5);
                        form.AddComponentParameter(6, "Label", L["DeployCenterAdmin.PipelineEditor.Editor.Name"]);
                        form.AddComponentParameter(7, "Required", true);
                        form.AddComponentParameter(8, "Value", model.StepName);
                        // A null from the input is turned into an empty string, so StepName is
                        // never set to null from this field.
                        form.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { model.StepName = v ?? ""; }));
                        form.AddComponentParameter(10, "Immediate", true);
                        form.AddComponentParameter(11, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Editor.Name"]);
                        form.CloseComponent();

                        form.OpenComponent<SxStack>(12);
                        form.AddComponentParameter(13, "Orientation", StackOrientation.Vertical);
                        form.AddComponentParameter(14, "Gap", ControlSize.Small);
                        form.AddComponentParameter(15, "HorizontalAlignment", HorizontalAlignment.Stretch);
                        form.AddAttribute(16, "ChildContent", (RenderFragment)(section =>
                        {
                            section.OpenComponent<SxTypography>(0);
                            section.AddComponentParameter(1, "Variant", TypographyVariant.Caption1);
                            section.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
                                text.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.Handler"])));
                            section.CloseComponent();
                            section.OpenComponent<SxSelect<string>>(3);
                            section.AddComponentParameter(4, "Options", DeployCenterPipelineEditorPageModel.HandlerTypeCatalog);
                            section.AddComponentParameter(5, "Value", model.HandlerType);
                            // If the select reports null, the handler falls back to "mock".
                            // AllowClear is false just below, but the fallback still covers any
                            // null the component sends.
                            section.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { model.HandlerType = v ?? "mock"; }));
                            section.AddComponentParameter(7, "LabelSelector", new Func<string, string>(HandlerLabel));
                            section.AddComponentParameter(8, "AllowClear", false);
                            // Only the "manual.approval" key is ever disabled, and only while
                            // model.SelectedJobHasOtherSteps is true. For example, if the selected
                            // job also holds another step, that option is greyed out and every
                            // other handler stays selectable.
                            section.AddComponentParameter(9, "DisabledOptionSelector", new Func<string, bool>(t => t == "manual.approval" && model.SelectedJobHasOtherSteps));
                            // The option template is built from the same model, so how each
                            // handler option renders can depend on the current model state.
                            section.AddComponentParameter(10, "OptionTemplate", HandlerOption(model));
                            section.AddComponentParameter(11, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Editor.Handler"]);
                            section.CloseComponent();
                        }));
                        form.CloseComponent();

                        // "From Template" actions, for the loaded step
                        form.OpenElement(17, "div");
                        form.AddAttribute(18, "class", "sx-dcp-template-row");
                        form.OpenComponent<SxSelect<string>>(19);
                        // The options are a deferred LINQ projection of the keys in
                        // model.Templates. The select enumerates it whenever it needs the list,
                        // and TemplateLabel turns each key into display text.
                        form.AddComponentParameter(20, "Options", model.Templates.Select(t => t.Key));
                        form.AddComponentParameter(21, "Class", "sx-dcp-template-select");
                        form.AddComponentParameter(22, "LabelSelector", new Func<string, string>(key => TemplateLabel(model, key)));
                        form.AddComponentParameter(23, "Value", model.SelectedTemplateKey);
                        // Unlike the name and handler fields, there is no fallback here. A null
                        // selection stays null, and that is what keeps the apply button disabled.
                        form.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { model.SelectedTemplateKey = v; }));
                        form.AddComponentParameter(25, "Placeholder", L["DeployCenterAdmin.PipelineEditor.Editor.TemplatePlaceholder"]);
                        form.AddComponentParameter(26, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Editor.Template"]);
                        form.CloseComponent();
                        form.OpenComponent<SxButton>(27);
                        form.AddComponentParameter(28, "Appearance", ButtonAppearance.Outline);
                        form.AddComponentParameter(29, "Importance", ButtonImportance.Secondary);
                        // The apply button is disabled when the key is null, empty or only
                        // whitespace, or while a save is running. For example, a key of "  "
                        // disables it just as null does.
                        form.AddComponentParameter(30, "Disabled", string.IsNullOrWhiteSpace(model.SelectedTemplateKey) || model.Saving);
                        // The async handler is awaited inside the EventCallback, so Blazor
                        // re-renders this component after ApplyStepTemplateAsync finishes. That
                        // render shows the updated buffer fields and the version badge.
                        form.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await model.ApplyStepTemplateAsync()));
                        // The AgentLabel strings are fixed English text, while the visible button
                        // text comes from the localizer.
                        form.AddComponentParameter(32, "AgentLabel", "Apply the latest version of the selected step template into the edit buffer");
                        form.AddAttribute(33, "ChildContent", (RenderFragment)(text =>
                            text.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.ApplyLatest"])));
                        form.CloseComponent();
                        // The badge renders only when AppliedTemplateVersion has a value. With 3,
                        // for instance, the localized AppliedVersion string is formatted with 3 as
                        // its argument.
                        if (model.AppliedTemplateVersion is int appliedTemplateVersion)
                        {
                            form.OpenComponent<SxBadge>(34);
                            form.AddComponentParameter(35, "Content", L["DeployCenterAdmin.PipelineEditor.Editor.AppliedVersion", appliedTemplateVersion]);
                            form.AddComponentParameter(36, "Appearance", BadgeAppearance.Tint);
                            form.CloseComponent();
                        }
                        // The row div closes after the optional badge, so the badge appears in the
                        // same row as the picker and the button.
                        form.CloseElement();

                        // Handler config
                        form.OpenComponent<SxStack>(37);
                        form.AddComponentParameter(38, "Orientation", StackOrientation.Vertical);
                        form.AddComponentParameter(39, "Gap", ControlSize.Small);
                        form.AddComponentParameter(40, "HorizontalAlignment", HorizontalAlignment.Stretch);
                        form.AddAttribute(41, "ChildContent", (RenderFragment)(section =>
                        {
                            section.OpenComponent<SxTypography>(0);
                            section.AddComponentParameter(1, "Variant", TypographyVariant.Caption1);
                            section.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
                                text.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.Config"])));
                            section.CloseComponent();
                            // The handler config is edited as raw text. The callback stores
                            // whatever string the editor reports, and validity is read from
                            // model.HandlerConfigJsonValid, which this form never sets.
                            section.OpenComponent<SxJsonEditor>(3);
                            section.AddComponentParameter(4, "Value", model.HandlerConfigJson);
                            section.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { model.HandlerConfigJson = v; }));
                            section.AddComponentParameter(6, "Class", "dcpe-json-editor");
                            section.AddComponentParameter(7, "aria-label", L["DeployCenterAdmin.PipelineEditor.Editor.Config"]);
                            section.CloseComponent();
                            // When the flag is false, the invalid-JSON note appears under the
                            // editor while the text itself stays in the buffer for correction.
                            if (!model.HandlerConfigJsonValid)
                            {
                                section.OpenComponent<SxTypography>(8);
                                section.AddComponentParameter(9, "Variant", TypographyVariant.Caption1);
                                section.AddComponentParameter(10, "Class", "dcpe-json-invalid");
                                section.AddAttribute(11, "ChildContent", (RenderFragment)(text =>
                                    text.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.InvalidJson"])));
                                section.CloseComponent();
                            }
                        }));
                        form.CloseComponent();

                        // Assertions (on-success conditions)
                        form.OpenComponent<SxStack>(42);
                        form.AddComponentParameter(43, "Orientation", StackOrientation.Vertical);
                        form.AddComponentParameter(44, "Gap", ControlSize.Small);
                        form.AddComponentParameter(45, "HorizontalAlignment", HorizontalAlignment.Stretch);
                        form.AddAttribute(46, "ChildContent", (RenderFragment)(section =>
                        {
                            section.OpenComponent<SxTypography>(0);
                            section.AddComponentParameter(1, "Variant", TypographyVariant.Caption1);
                            section.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
                                text.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.Assertions"])));
                            section.CloseComponent();
                            // Assertions follow the same pattern as the handler config, with the
                            // same CSS class and the same invalid-JSON message key. Only the bound
                            // text property and the validity flag differ.
                            section.OpenComponent<SxJsonEditor>(3);
                            section.AddComponentParameter(4, "Value", model.AssertionsJson);
                            section.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { model.AssertionsJson = v; }));
                            section.AddComponentParameter(6, "Class", "dcpe-json-editor");
                            section.AddComponentParameter(7, "aria-label", L["DeployCenterAdmin.PipelineEditor.Editor.Assertions"]);
                            section.CloseComponent();
                            if (!model.AssertionsJsonValid)
                            {
                                section.OpenComponent<SxTypography>(8);
                                section.AddComponentParameter(9, "Variant", TypographyVariant.Caption1);
                                section.AddComponentParameter(10, "Class", "dcpe-json-invalid");
                                section.AddAttribute(11, "ChildContent", (RenderFragment)(text =>
                                    text.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.InvalidJson"])));
                                section.CloseComponent();
                            }
                        }));
                        form.CloseComponent();

                        // Timeout
                        form.OpenComponent<SxStack>(47);
                        form.AddComponentParameter(48, "Orientation", StackOrientation.Vertical);
                        form.AddComponentParameter(49, "Gap", ControlSize.Small);
                        form.AddComponentParameter(50, "HorizontalAlignment", HorizontalAlignment.Stretch);
                        form.AddAttribute(51, "ChildContent", (RenderFragment)(section =>
                        {
                            section.OpenComponent<SxTypography>(0);
                            section.AddComponentParameter(1, "Variant", TypographyVariant.Caption1);
                            section.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
                                text.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.Timeout"])));
                            section.CloseComponent();
                            // The input is typed as int?, so an empty field yields null and the
                            // placeholder shows instead of a number.
                            section.OpenComponent<SxNumberInput<int?>>(3);
                            section.AddComponentParameter(4, "Value", model.TimeoutMinutes);
                            // The callback stores the reported value unchanged, null included. Min
                            // is passed to the input as the string "1", and the callback does no
                            // range check of its own.
                            section.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<int?>(this, v => { model.TimeoutMinutes = v; }));
                            section.AddComponentParameter(6, "Min", "1");
                            section.AddComponentParameter(7, "Placeholder", L["DeployCenterAdmin.PipelineEditor.Editor.TimeoutPlaceholder"]);
                            section.AddComponentParameter(8, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Editor.Timeout"]);
                            section.CloseComponent();
                        }));
                        form.CloseComponent();

                        // Save (persists ALL dirty steps) / discard buttons
                        form.OpenComponent<SxStack>(52);
                        form.AddComponentParameter(53, "Orientation", StackOrientation.Horizontal);
                        form.AddComponentParameter(54, "Gap", ControlSize.Medium);
                        form.AddComponentParameter(55, "VerticalAlignment", VerticalAlignment.Center);
                        form.AddAttribute(56, "ChildContent", (RenderFragment)(actions =>
                        {
                            actions.OpenComponent<SxButton>(0);
                            actions.AddComponentParameter(1, "Appearance", ButtonAppearance.Primary);
                            actions.AddComponentParameter(2, "Importance", ButtonImportance.Primary);
                            actions.AddComponentParameter(3, "IconStart", "floppy-disk");
                            // Save is enabled only when model.CanSaveStep is true and no save is
                            // running. For example, CanSaveStep true with Saving true still leaves
                            // the button disabled, which stops a second save from being started
                            // here while one is in progress.
                            actions.AddComponentParameter(4, "Disabled", !model.CanSaveStep || model.Saving);
                            // Awaiting SaveStepAsync inside the EventCallback makes Blazor
                            // re-render once it completes, so Saving, IsDirty and the button
                            // states refresh afterwards.
                            actions.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await model.SaveStepAsync()));
                            actions.AddComponentParameter(6, "AgentLabel", "Save the selected pipeline step");
                            actions.AddAttribute(7, "ChildContent", (RenderFragment)(text =>
                                text.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.Save"])));
                            actions.CloseComponent();
                            actions.OpenComponent<SxButton>(8);
                            actions.AddComponentParameter(9, "Appearance", ButtonAppearance.Outline);
                            actions.AddComponentParameter(10, "Importance", ButtonImportance.Secondary);
                            // Discard needs unsaved changes and no save running. A clean buffer,
                            // or one in the middle of saving, leaves it disabled.
                            actions.AddComponentParameter(11, "Disabled", !model.IsDirty || model.Saving);
                            // DiscardStepChanges is called synchronously. The EventCallback still
                            // triggers a re-render afterwards, so the restored field values and
                            // the cleared dirty marker appear at once.
                            actions.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => model.DiscardStepChanges()));
                            actions.AddComponentParameter(13, "AgentLabel", "Discard unsaved step changes");
                            actions.AddAttribute(14, "ChildContent", (RenderFragment)(text =>
                                text.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.Discard"])));
                            actions.CloseComponent();
                        }));
                        form.CloseComponent();
                    }));
                    // Closes the outer vertical stack opened for the selected-step branch. Every
                    // Open call in each builder is matched by a Close in reverse order, which the
                    // render tree builder needs in order to keep the frame tree consistent.
                    builder.CloseComponent();
                }
                builder.CloseElement();
            };
        }

        #endregion
    }
}
