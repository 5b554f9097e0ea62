/*
 * Builds the pipeline editor's job-settings panel as a hand-written render tree. It reads every
 * field from the given page model and writes edits straight back into it. Each control takes its
 * current value from a model property and gets a ValueChanged or OnClick callback bound to this
 * component, so an edit changes the model and the panel is then drawn again from the new state.
 * The requirement and artifact-input lists draw one row per model entry, and each row's callbacks
 * reach the model by row index through its Set, Add and Remove methods. Validation text is not
 * worked out here: it appears only when the model already holds a GraphFieldErrors entry or a
 * JobKeyError.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

public partial class DeployCenterPipelineEditorPage
{
    /// <summary>
    /// Returns a deferred fragment rather than rendering at once, so the builder lambda reads model
    /// each time Blazor runs it, and every conditional section below shows the model state of that
    /// render. Sequence numbers are literal constants tied to their place in the source, which is
    /// how the diff pairs frames between renders; a new frame added between existing ones needs its
    /// own unused number, and the existing numbers should stay as they are.
    /// </summary>
    private RenderFragment JobSettings(DeployCenterPipelineEditorPageModel model) =>
        builder =>
        {
            // This div is the single root of the panel and is closed only by the final
            // CloseElement. Every Open call in between must be closed in the same nesting order,
            // or later frames end up inside the wrong parent.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sx-dcp-jobform");

            // Header row: the section title, followed by an unsaved marker only while the graph
            // has pending edits.
            builder.OpenComponent<SxStack>(2);
            builder.AddComponentParameter(3, "Orientation", StackOrientation.Horizontal);
            builder.AddComponentParameter(4, "Gap", ControlSize.Small);
            builder.AddComponentParameter(5, "VerticalAlignment", VerticalAlignment.Center);
            // The lambda is cast to RenderFragment because AddAttribute takes an object, and a
            // lambda has no delegate type to convert from without the cast.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<SxTypography>(7);
                stack.AddComponentParameter(8, "Variant", TypographyVariant.Subtitle2);
                stack.AddAttribute(9, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(10, L["DeployCenterAdmin.PipelineEditor.Jobs.SettingsTitle"]);
                }));
                stack.CloseComponent();
                // GraphDirty is checked only when the panel renders, so the dot and caption appear
                // on the first render after the model sets the flag and disappear on the first
                // render after it is cleared.
                if (model.GraphDirty)
                {
                    // The dot is raw markup marked aria-hidden, so screen readers skip it and get
                    // the same information from the caption text that follows.
                    stack.AddMarkupContent(11, "<span class=\"dcpe-dirty-dot\" aria-hidden=\"true\"></span>");
                    stack.OpenComponent<SxTypography>(12);
                    stack.AddComponentParameter(13, "Variant", TypographyVariant.Caption1);
                    stack.AddComponentParameter(14, "Style", "color: var(--sx-colorNeutralForeground3);");
                    stack.AddAttribute(15, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(16, L["DeployCenterAdmin.PipelineEditor.Graph.Unsaved"]);
                    }));
                    stack.CloseComponent();
                }
            }));
            builder.CloseComponent();

            // The error is looked up by the job's current key, so the lookup follows the typed
            // value while the key field is edited. For example, an error stored under "build"
            // disappears as soon as the key reads "build2" and returns if the user types "build"
            // again.
            if (model.GraphFieldErrors.TryGetValue(model.JobKey, out var jobFieldError))
            {
                builder.OpenComponent<SxTypography>(17);
                builder.AddComponentParameter(18, "Variant", TypographyVariant.Caption1);
                builder.AddComponentParameter(19, "Class", "sx-dcp-field-error sx-dcp-job-field-error");
                builder.AddAttribute(20, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(21, jobFieldError);
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<SxInput>(22);
            builder.AddComponentParameter(23, "Label", L["DeployCenterAdmin.PipelineEditor.Jobs.Name"]);
            builder.AddComponentParameter(24, "Required", true);
            builder.AddComponentParameter(25, "Value", model.JobName);
            // Create(this, ...) makes this component the receiver, so Blazor re-renders it after
            // the handler runs. A null from the input is stored as an empty string, so clearing
            // the field leaves JobName as "" rather than null.
            builder.AddComponentParameter(26, "ValueChanged",
                EventCallback.Factory.Create<string>(this, v => { model.JobName = v ?? ""; }));
            builder.AddComponentParameter(27, "Immediate", true);
            builder.AddComponentParameter(28, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Jobs.Name"]);
            builder.CloseComponent();

            // The key input and its validation message share one vertical stack, so the message
            // renders directly under the field.
            builder.OpenComponent<SxStack>(29);
            builder.AddComponentParameter(30, "Orientation", StackOrientation.Vertical);
            builder.AddComponentParameter(31, "Gap", ControlSize.Small);
            builder.AddComponentParameter(32, "HorizontalAlignment", HorizontalAlignment.Stretch);
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<SxInput>(34);
                stack.AddComponentParameter(35, "Label", L["DeployCenterAdmin.PipelineEditor.Jobs.Key"]);
                stack.AddComponentParameter(36, "Required", true);
                stack.AddComponentParameter(37, "Value", model.JobKey);
                // Same null-to-empty rule as the name. Changing the key also changes which
                // GraphFieldErrors entry the section above shows.
                stack.AddComponentParameter(38, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, v => { model.JobKey = v ?? ""; }));
                stack.AddComponentParameter(39, "Immediate", true);
                stack.AddComponentParameter(40, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Jobs.Key"]);
                stack.CloseComponent();
                // JobKeyError holds a code rather than display text. The property pattern binds it
                // only when it is non-null, so a null code draws no message at all.
                if (model.JobKeyError is { } keyError)
                {
                    stack.OpenComponent<SxTypography>(41);
                    stack.AddComponentParameter(42, "Variant", TypographyVariant.Caption1);
                    stack.AddComponentParameter(43, "Class", "sx-dcp-field-error sx-dcp-key-error");
                    stack.AddAttribute(44, "ChildContent", (RenderFragment)(text =>
                    {
                        // Only the exact code "duplicate" selects the duplicate-key message. Every
                        // other non-null code, including ones this panel does not know, falls
                        // through to the generic invalid-key message.
                        text.AddContent(45, keyError == "duplicate"
                            ? L["DeployCenterAdmin.PipelineEditor.Jobs.KeyDuplicate"]
                            : L["DeployCenterAdmin.PipelineEditor.Jobs.KeyInvalid"]);
                    }));
                    stack.CloseComponent();
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<SxStack>(46);
            builder.AddComponentParameter(47, "Orientation", StackOrientation.Vertical);
            builder.AddComponentParameter(48, "Gap", ControlSize.Small);
            builder.AddComponentParameter(49, "HorizontalAlignment", HorizontalAlignment.Stretch);
            builder.AddAttribute(50, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<SxTypography>(51);
                stack.AddComponentParameter(52, "Variant", TypographyVariant.Caption1);
                stack.AddAttribute(53, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(54, L["DeployCenterAdmin.PipelineEditor.Jobs.DependsOn"]);
                }));
                stack.CloseComponent();
                // Multi-select of upstream jobs: the items come from DependsOnCandidates and the
                // current selection from JobDependsOn.
                stack.OpenComponent<SxListbox<string>>(55);
                stack.AddComponentParameter(56, "Multiple", true);
                stack.AddComponentParameter(57, "Class", "sx-dcp-depends");
                stack.AddComponentParameter(58, "Items", model.DependsOnCandidates);
                stack.AddComponentParameter(59, "SelectedOptions", model.JobDependsOn);
                // The complete new selection is passed to SetJobDependsOn as one sequence, not as
                // separate add or remove events, so that method decides how the list is stored.
                stack.AddComponentParameter(60, "SelectedOptionsChanged",
                    EventCallback.Factory.Create<IEnumerable<string>>(this, e => { model.SetJobDependsOn(e); }));
                // Each option is drawn by the DependsOnOption template, which is built from the
                // same model as the list itself.
                stack.AddComponentParameter(61, "OptionTemplate", DependsOnOption(model));
                stack.AddComponentParameter(62, "Height", "9rem");
                stack.AddComponentParameter(63, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Jobs.DependsOn"]);
                stack.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<SxStack>(64);
            builder.AddComponentParameter(65, "Orientation", StackOrientation.Vertical);
            builder.AddComponentParameter(66, "Gap", ControlSize.Small);
            builder.AddComponentParameter(67, "HorizontalAlignment", HorizontalAlignment.Stretch);
            builder.AddAttribute(68, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<SxTypography>(69);
                stack.AddComponentParameter(70, "Variant", TypographyVariant.Caption1);
                stack.AddAttribute(71, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(72, L["DeployCenterAdmin.PipelineEditor.Jobs.Requirements"]);
                }));
                stack.CloseComponent();
                // The group role and section label let assistive technology announce the row
                // inputs as one labelled set.
                stack.OpenElement(73, "div");
                stack.AddAttribute(74, "class", "sx-dcp-rows sx-dcp-requirements");
                stack.AddAttribute(75, "role", "group");
                stack.AddAttribute(76, "aria-label", L["DeployCenterAdmin.PipelineEditor.Jobs.Requirements"]);
                // Draws one row per entry in JobRequirements; an empty list renders only the add
                // button. Rows reuse the same sequence numbers on every pass and set no key, so
                // rows are matched by position between renders. After row 1 of 3 is removed, the
                // frames that showed row 2 are reused for what is now row 1.
                for (var i = 0; i < model.JobRequirements.Count; i++)
                {
                    // The index is copied on each pass because a for-loop variable is one variable
                    // shared by all passes. If i were captured directly, every row's callbacks
                    // would see its final value, which equals Count, and would address a row that
                    // does not exist.
                    var index = i;
                    // The requirement is read only to fill the controls. The callbacks below go
                    // through the index, so they act on whatever entry sits at that position when
                    // the event fires.
                    var requirement = model.JobRequirements[index];
                    stack.OpenElement(77, "div");
                    stack.AddAttribute(78, "class", "sx-dcp-row");

                    stack.OpenComponent<SxInput>(79);
                    stack.AddComponentParameter(80, "Class", "sx-dcp-row-key");
                    stack.AddComponentParameter(81, "Value", requirement.Key);
                    stack.AddComponentParameter(82, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, v => { model.SetRequirementKey(index, v); }));
                    stack.AddComponentParameter(83, "Immediate", true);
                    stack.AddComponentParameter(84, "Placeholder", L["DeployCenterAdmin.PipelineEditor.Jobs.RequirementKey"]);
                    stack.AddComponentParameter(85, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Jobs.RequirementKey"]);
                    stack.CloseComponent();

                    // The operator is chosen from the static RequirementOps list, and AllowClear
                    // is false so the user cannot blank it from this control.
                    stack.OpenComponent<SxSelect<string>>(86);
                    stack.AddComponentParameter(87, "Class", "sx-dcp-row-op");
                    stack.AddComponentParameter(88, "Options", DeployCenterPipelineEditorPageModel.RequirementOps);
                    stack.AddComponentParameter(89, "Value", requirement.Op);
                    stack.AddComponentParameter(90, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, v => { model.SetRequirementOp(index, v); }));
                    stack.AddComponentParameter(91, "AllowClear", false);
                    stack.AddComponentParameter(92, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Jobs.RequirementOp"]);
                    stack.CloseComponent();

                    stack.OpenComponent<SxInput>(93);
                    stack.AddComponentParameter(94, "Class", "sx-dcp-row-value");
                    // A null requirement value shows as an empty box; the model keeps whatever
                    // SetRequirementValue stores.
                    stack.AddComponentParameter(95, "Value", requirement.Value ?? "");
                    stack.AddComponentParameter(96, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, v => { model.SetRequirementValue(index, v); }));
                    stack.AddComponentParameter(97, "Immediate", true);
                    // The value box is disabled exactly when the operator is the string "exists".
                    // Any other operator, including one missing from RequirementOps, leaves it
                    // enabled.
                    stack.AddComponentParameter(98, "Disabled", requirement.Op == "exists");
                    stack.AddComponentParameter(99, "Placeholder", L["DeployCenterAdmin.PipelineEditor.Jobs.RequirementValue"]);
                    stack.AddComponentParameter(100, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Jobs.RequirementValue"]);
                    stack.CloseComponent();

                    stack.OpenComponent<SxButton>(101);
                    stack.AddComponentParameter(102, "Appearance", ButtonAppearance.Subtle);
                    stack.AddComponentParameter(103, "IconOnly", true);
                    stack.AddComponentParameter(104, "IconStart", "trash");
                    stack.AddComponentParameter(105, "Size", ControlSize.Small);
                    stack.AddComponentParameter(106, "Class", "sx-dcp-row-remove");
                    stack.AddComponentParameter(107, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => { model.RemoveRequirementRow(index); }));
                    stack.AddComponentParameter(108, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Jobs.RemoveRow"]);
                    // AgentLabel values are fixed English text, unlike the visible and aria
                    // labels, which are looked up by key.
                    stack.AddComponentParameter(109, "AgentLabel", "Remove this requirement row");
                    stack.CloseComponent();

                    stack.CloseElement();
                }
                // The add button sits in its own div after the loop, so it lays out below the rows
                // rather than inside the last one.
                stack.OpenElement(110, "div");
                stack.OpenComponent<SxButton>(111);
                stack.AddComponentParameter(112, "Appearance", ButtonAppearance.Outline);
                stack.AddComponentParameter(113, "Importance", ButtonImportance.Accent);
                stack.AddComponentParameter(114, "IconStart", "plus");
                stack.AddComponentParameter(115, "Size", ControlSize.Small);
                stack.AddComponentParameter(116, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => { model.AddRequirementRow(); }));
                stack.AddComponentParameter(117, "AgentLabel", "Add a runner requirement row");
                stack.AddAttribute(118, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(119, L["DeployCenterAdmin.PipelineEditor.Jobs.AddRequirement"]);
                }));
                stack.CloseComponent();
                // This closes the button wrapper; the next line closes the requirements group div
                // opened before the loop. Both must stay after the loop so every row nests inside
                // the group.
                stack.CloseElement();
                stack.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<SxStack>(120);
            builder.AddComponentParameter(121, "Orientation", StackOrientation.Vertical);
            builder.AddComponentParameter(122, "Gap", ControlSize.Small);
            builder.AddComponentParameter(123, "HorizontalAlignment", HorizontalAlignment.Stretch);
            builder.AddAttribute(124, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<SxTypography>(125);
                stack.AddComponentParameter(126, "Variant", TypographyVariant.Caption1);
                stack.AddAttribute(127, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(128, L["DeployCenterAdmin.PipelineEditor.Jobs.ArtifactInputs"]);
                }));
                stack.CloseComponent();
                // The hint replaces the whole list only when there are no upstream candidates and
                // no existing inputs. With zero candidates but two entries in JobArtifactInputs,
                // the two rows are still drawn so they can be edited or removed, and only the add
                // button is disabled.
                if (model.ArtifactInputCandidates.Count == 0 && model.JobArtifactInputs.Count == 0)
                {
                    stack.OpenComponent<SxTypography>(129);
                    stack.AddComponentParameter(130, "Variant", TypographyVariant.Caption1);
                    stack.AddComponentParameter(131, "Style", "color: var(--sx-colorNeutralForeground3);");
                    stack.AddComponentParameter(132, "Class", "sx-dcp-no-upstream");
                    stack.AddAttribute(133, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(134, L["DeployCenterAdmin.PipelineEditor.Jobs.NoUpstreamHint"]);
                    }));
                    stack.CloseComponent();
                }
                else
                {
                    stack.OpenElement(135, "div");
                    stack.AddAttribute(136, "class", "sx-dcp-rows sx-dcp-inputs");
                    stack.AddAttribute(137, "role", "group");
                    stack.AddAttribute(138, "aria-label", L["DeployCenterAdmin.PipelineEditor.Jobs.ArtifactInputs"]);
                    // Same per-row index copy and position-based row matching as in the
                    // requirements loop.
                    for (var i = 0; i < model.JobArtifactInputs.Count; i++)
                    {
                        var index = i;
                        var input = model.JobArtifactInputs[index];
                        stack.OpenElement(139, "div");
                        stack.AddAttribute(140, "class", "sx-dcp-row");

                        stack.OpenComponent<SxSelect<string>>(141);
                        stack.AddComponentParameter(142, "Class", "sx-dcp-row-from");
                        // The option list is built separately for each row and receives that row's
                        // current FromJob, so different rows can get different option lists.
                        stack.AddComponentParameter(143, "Options", InputFromJobOptions(model, input.FromJob));
                        stack.AddComponentParameter(144, "Value", input.FromJob);
                        stack.AddComponentParameter(145, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, v => { model.SetArtifactInputFromJob(index, v); }));
                        stack.AddComponentParameter(146, "AllowClear", false);
                        stack.AddComponentParameter(147, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Jobs.FromJob"]);
                        stack.CloseComponent();

                        stack.OpenComponent<SxInput>(148);
                        stack.AddComponentParameter(149, "Class", "sx-dcp-row-name");
                        // A null name is shown as "*", the same as the placeholder. The model is
                        // untouched until the user edits the field, so a row can show "*" while
                        // its Name is still null.
                        stack.AddComponentParameter(150, "Value", input.Name ?? "*");
                        stack.AddComponentParameter(151, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, v => { model.SetArtifactInputName(index, v); }));
                        stack.AddComponentParameter(152, "Immediate", true);
                        stack.AddComponentParameter(153, "Placeholder", "*");
                        stack.AddComponentParameter(154, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Jobs.NamePattern"]);
                        stack.CloseComponent();

                        stack.OpenComponent<SxButton>(155);
                        stack.AddComponentParameter(156, "Appearance", ButtonAppearance.Subtle);
                        stack.AddComponentParameter(157, "IconOnly", true);
                        stack.AddComponentParameter(158, "IconStart", "trash");
                        stack.AddComponentParameter(159, "Size", ControlSize.Small);
                        stack.AddComponentParameter(160, "Class", "sx-dcp-row-remove");
                        stack.AddComponentParameter(161, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => { model.RemoveArtifactInputRow(index); }));
                        stack.AddComponentParameter(162, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Jobs.RemoveRow"]);
                        stack.AddComponentParameter(163, "AgentLabel", "Remove this artifact-input row");
                        stack.CloseComponent();

                        stack.CloseElement();
                    }
                    stack.OpenElement(164, "div");
                    stack.OpenComponent<SxButton>(165);
                    stack.AddComponentParameter(166, "Appearance", ButtonAppearance.Outline);
                    stack.AddComponentParameter(167, "Importance", ButtonImportance.Accent);
                    stack.AddComponentParameter(168, "IconStart", "plus");
                    stack.AddComponentParameter(169, "Size", ControlSize.Small);
                    // Adding is blocked when ArtifactInputCandidates is empty, even though the
                    // section stays visible because existing rows remain.
                    stack.AddComponentParameter(170, "Disabled", model.ArtifactInputCandidates.Count == 0);
                    stack.AddComponentParameter(171, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => { model.AddArtifactInputRow(); }));
                    stack.AddComponentParameter(172, "AgentLabel", "Add an artifact-input row");
                    stack.AddAttribute(173, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(174, L["DeployCenterAdmin.PipelineEditor.Jobs.AddInput"]);
                    }));
                    stack.CloseComponent();
                    stack.CloseElement();
                    // Closes the artifact-input group div opened before the loop; the line above
                    // closes the add-button wrapper.
                    stack.CloseElement();
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<SxStack>(175);
            builder.AddComponentParameter(176, "Orientation", StackOrientation.Vertical);
            builder.AddComponentParameter(177, "Gap", ControlSize.Small);
            builder.AddComponentParameter(178, "HorizontalAlignment", HorizontalAlignment.Stretch);
            builder.AddAttribute(179, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<SxTypography>(180);
                stack.AddComponentParameter(181, "Variant", TypographyVariant.Caption1);
                stack.AddAttribute(182, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(183, L["DeployCenterAdmin.PipelineEditor.Jobs.Timeout"]);
                }));
                stack.CloseComponent();
                // The timeout is a nullable int, so the field can be left empty; the callback
                // stores null unchanged, and the placeholder text shows in its place. The minimum
                // is passed as the string "1".
                stack.OpenComponent<SxNumberInput<int?>>(184);
                stack.AddComponentParameter(185, "Value", model.JobTimeoutMinutes);
                stack.AddComponentParameter(186, "ValueChanged",
                    EventCallback.Factory.Create<int?>(this, v => { model.JobTimeoutMinutes = v; }));
                stack.AddComponentParameter(187, "Min", "1");
                stack.AddComponentParameter(188, "Placeholder", L["DeployCenterAdmin.PipelineEditor.Jobs.TimeoutPlaceholder"]);
                stack.AddComponentParameter(189, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Jobs.Timeout"]);
                stack.CloseComponent();
            }));
            builder.CloseComponent();

            // The switch writes its bool straight to JobRetryOnRunnerLoss, with no further
            // handling here.
            builder.OpenComponent<SxSwitch>(190);
            builder.AddComponentParameter(191, "Value", model.JobRetryOnRunnerLoss);
            builder.AddComponentParameter(192, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, v => { model.JobRetryOnRunnerLoss = v; }));
            builder.AddComponentParameter(193, "Label", L["DeployCenterAdmin.PipelineEditor.Jobs.RetryOnRunnerLoss"]);
            builder.AddComponentParameter(194, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Jobs.RetryOnRunnerLoss"]);
            builder.CloseComponent();

            builder.OpenComponent<SxStack>(195);
            builder.AddComponentParameter(196, "Orientation", StackOrientation.Vertical);
            builder.AddComponentParameter(197, "Gap", ControlSize.Small);
            builder.AddComponentParameter(198, "HorizontalAlignment", HorizontalAlignment.Stretch);
            builder.AddAttribute(199, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<SxTypography>(200);
                stack.AddComponentParameter(201, "Variant", TypographyVariant.Caption1);
                stack.AddAttribute(202, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(203, L["DeployCenterAdmin.PipelineEditor.Jobs.Priority"]);
                }));
                stack.CloseComponent();
                // The priority is a non-nullable int, so unlike the timeout the model always holds
                // a number for it.
                stack.OpenComponent<SxNumberInput<int>>(204);
                stack.AddComponentParameter(205, "Value", model.JobPriority);
                stack.AddComponentParameter(206, "ValueChanged",
                    EventCallback.Factory.Create<int>(this, v => { model.JobPriority = v; }));
                stack.AddComponentParameter(207, "Class", "sx-dcp-priority");
                stack.AddComponentParameter(208, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Jobs.Priority"]);
                stack.CloseComponent();
                stack.OpenComponent<SxTypography>(209);
                stack.AddComponentParameter(210, "Variant", TypographyVariant.Caption1);
                stack.AddComponentParameter(211, "Class", "sx-dcp-priority-hint");
                stack.AddComponentParameter(212, "Style", "color: var(--sx-colorNeutralForeground3);");
                stack.AddAttribute(213, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(214, L["DeployCenterAdmin.PipelineEditor.Jobs.PriorityHint"]);
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<SxStack>(215);
            builder.AddComponentParameter(216, "Orientation", StackOrientation.Vertical);
            builder.AddComponentParameter(217, "Gap", ControlSize.Small);
            builder.AddComponentParameter(218, "HorizontalAlignment", HorizontalAlignment.Stretch);
            builder.AddAttribute(219, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<SxTypography>(220);
                stack.AddComponentParameter(221, "Variant", TypographyVariant.Caption1);
                stack.AddAttribute(222, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(223, L["DeployCenterAdmin.PipelineEditor.Jobs.PreferredLabels"]);
                }));
                stack.CloseComponent();
                // Preferred labels are edited as one free-text string in JobPreferredLabelsText,
                // with null stored as empty. This panel does not split or check the text.
                stack.OpenComponent<SxInput>(224);
                stack.AddComponentParameter(225, "Value", model.JobPreferredLabelsText);
                stack.AddComponentParameter(226, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, v => { model.JobPreferredLabelsText = v ?? ""; }));
                stack.AddComponentParameter(227, "Immediate", true);
                stack.AddComponentParameter(228, "Class", "sx-dcp-preferred-labels");
                stack.AddComponentParameter(229, "Placeholder", L["DeployCenterAdmin.PipelineEditor.Jobs.PreferredLabelsPlaceholder"]);
                stack.AddComponentParameter(230, "AriaLabel", L["DeployCenterAdmin.PipelineEditor.Jobs.PreferredLabels"]);
                stack.CloseComponent();
                stack.OpenComponent<SxTypography>(231);
                stack.AddComponentParameter(232, "Variant", TypographyVariant.Caption1);
                stack.AddComponentParameter(233, "Class", "sx-dcp-preferred-labels-hint");
                stack.AddComponentParameter(234, "Style", "color: var(--sx-colorNeutralForeground3);");
                stack.AddAttribute(235, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(236, L["DeployCenterAdmin.PipelineEditor.Jobs.PreferredLabelsHint"]);
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();

            // Closes the root div; it must stay the last call so every section above nests inside
            // it.
            builder.CloseElement();
        };
}
