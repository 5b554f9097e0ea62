/*
 * Builds the pipeline editor page's Blazor render fragments by hand with RenderTreeBuilder: the
 * YAML import error list, the footers of the import and export dialogs, the pipeline header badges
 * with their edit button, and the job key error text. Most fragments take the page model and read
 * its state each time they render. Their buttons call back into the model (CloseYamlDialog,
 * ImportYamlAsync, OpenPipelineDialog) or into the page's CopyYamlAsync and DownloadYamlAsync.
 * Visible text comes from the localizer L, while the AgentLabel strings are fixed English.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

public partial class DeployCenterPipelineEditorPage : LocalizedComponentBase
{
    /// <summary>
    /// Lists the per-field errors reported for a failed YAML import, one line per field
    /// with its messages joined by spaces.
    /// </summary>
    private RenderFragment RenderYamlImportErrors(DeployCenterPipelineEditorPageModel model) => builder =>
    {
        // The stack holds a heading line followed by one Typography per entry. Sequence numbers 8
        // to 13 repeat on every loop pass, so Blazor's diffing matches the error lines by their
        // position.
        builder.OpenComponent<SxStack>(0);
        builder.AddComponentParameter(1, "Orientation", StackOrientation.Vertical);
        builder.AddComponentParameter(2, "Gap", ControlSize.Medium);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<SxTypography>(4);
            stack.AddComponentParameter(5, "Variant", TypographyVariant.Body);
            stack.AddAttribute(6, "ChildContent", (RenderFragment)(text =>
                text.AddContent(7, L["DeployCenterAdmin.PipelineEditor.YamlImport.ServerErrors"])));
            stack.CloseComponent();
            // An entry keyed "Name" with the messages "Required." and "Too long." renders as
            // "Name: Required. Too long.". If there are no entries, only the heading is shown.
            foreach (var fieldError in model.YamlImportErrors)
            {
                stack.OpenComponent<SxTypography>(8);
                stack.AddComponentParameter(9, "Variant", TypographyVariant.Body);
                stack.AddAttribute(10, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(11, fieldError.Key);
                    text.AddContent(12, ": ");
                    text.AddContent(13, string.Join(" ", fieldError.Value));
                }));
                stack.CloseComponent();
            }
        }));
        builder.CloseComponent();
    };

    private RenderFragment YamlImportFooter(DeployCenterPipelineEditorPageModel model) => builder =>
    {
        builder.OpenComponent<SxButton>(0);
        builder.AddComponentParameter(1, "Appearance", ButtonAppearance.Outline);
        builder.AddComponentParameter(2, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => model.CloseYamlDialog()));
        builder.AddComponentParameter(3, "AgentLabel", "Cancel importing YAML");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(text =>
            text.AddContent(5, L["Common.Cancel"])));
        builder.CloseComponent();
        // The newline text node separates the two buttons, as whitespace between them would in
        // markup.
        builder.AddMarkupContent(6, "\n");
        // Replace: disabled while the pasted document is empty or whitespace-only, or while a save is running.
        builder.OpenComponent<SxButton>(7);
        builder.AddComponentParameter(8, "Appearance", ButtonAppearance.Primary);
        builder.AddComponentParameter(9, "Importance", ButtonImportance.Primary);
        builder.AddComponentParameter(10, "IconStart", "file-import");
        builder.AddComponentParameter(11, "Disabled",
            string.IsNullOrWhiteSpace(model.YamlImportText) || model.Saving);
        builder.AddComponentParameter(12, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, async () => await model.ImportYamlAsync(model.YamlImportText)));
        builder.AddComponentParameter(13, "AgentLabel", "Replace the whole pipeline definition from the pasted YAML");
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(text =>
            text.AddContent(15, L["DeployCenterAdmin.PipelineEditor.YamlImport.Replace"])));
        builder.CloseComponent();
    };

    private RenderFragment YamlExportFooter(DeployCenterPipelineEditorPageModel model) => builder =>
    {
        builder.OpenComponent<SxButton>(0);
        builder.AddComponentParameter(1, "Appearance", ButtonAppearance.Secondary);
        builder.AddComponentParameter(2, "Importance", ButtonImportance.Secondary);
        builder.AddComponentParameter(3, "IconStart", "copy");
        // Copy and Download are disabled only when the text is null or empty. Unlike the import
        // check, whitespace-only export text still enables them.
        builder.AddComponentParameter(4, "Disabled", string.IsNullOrEmpty(model.ExportedYaml));
        builder.AddComponentParameter(5, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, async () => await CopyYamlAsync(model.ExportedYaml)));
        builder.AddComponentParameter(6, "AgentLabel", "Copy the exported YAML to the clipboard");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(text =>
            text.AddContent(8, L["Common.Copy"])));
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\n");
        builder.OpenComponent<SxButton>(10);
        builder.AddComponentParameter(11, "Appearance", ButtonAppearance.Primary);
        builder.AddComponentParameter(12, "Importance", ButtonImportance.Primary);
        builder.AddComponentParameter(13, "IconStart", "download");
        builder.AddComponentParameter(14, "Disabled", string.IsNullOrEmpty(model.ExportedYaml));
        builder.AddComponentParameter(15, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, async () => await DownloadYamlAsync(model)));
        builder.AddComponentParameter(16, "AgentLabel", "Download the exported YAML as a file");
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(text =>
            text.AddContent(18, L["Common.Download"])));
        builder.CloseComponent();
    };

    /*
     * The pipeline's identity header: key + target-environment + enabled badges and an Edit
     * pencil button that opens the per-pipeline dialog.
     */
    private RenderFragment PipelineIdentityBadges(DeployCenterPipeline pipeline, DeployCenterPipelineEditorPageModel model) => builder =>
    {
        builder.OpenComponent<SxBadge>(0);
        builder.AddComponentParameter(1, "Content", pipeline.Key);
        builder.AddComponentParameter(2, "Appearance", BadgeAppearance.Outline);
        builder.CloseComponent();

        // The name is read once so the check and the badge use the same value. When the name is
        // null or empty, frames 3 to 5 are left out, and the enabled badge keeps its fixed numbers
        // from 6 onward.
        var targetEnvironmentName = model.TargetEnvironmentName;
        if (!string.IsNullOrEmpty(targetEnvironmentName))
        {
            builder.OpenComponent<SxBadge>(3);
            builder.AddComponentParameter(4, "Content", targetEnvironmentName);
            builder.AddComponentParameter(5, "Appearance", BadgeAppearance.Tint);
            builder.CloseComponent();
        }

        // IsEnabled sets both the text and the style of the badge: an enabled pipeline gets a
        // filled "Enabled" badge, a disabled one an outlined "Disabled" badge.
        string enabledText = pipeline.IsEnabled
            ? L["DeployCenterAdmin.PipelineEditor.Badge.Enabled"]
            : L["DeployCenterAdmin.PipelineEditor.Badge.Disabled"];
        builder.OpenComponent<SxBadge>(6);
        builder.AddComponentParameter(7, "Content", enabledText);
        builder.AddComponentParameter(8, "Appearance",
            pipeline.IsEnabled ? BadgeAppearance.Filled : BadgeAppearance.Outline);
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\n");

        string editLabel = L["DeployCenterAdmin.PipelineEditor.EditPipeline"];
        builder.OpenComponent<SxButton>(10);
        builder.AddComponentParameter(11, "Appearance", ButtonAppearance.Neutral);
        // This icon-only button has no visible text, so the localized editLabel passed as
        // AriaLabel is its accessible name.
        builder.AddComponentParameter(12, "IconOnly", true);
        builder.AddComponentParameter(13, "IconStart", "pen-to-square");
        builder.AddComponentParameter(14, "Size", ControlSize.Medium);
        builder.AddComponentParameter(15, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => model.OpenPipelineDialog()));
        builder.AddComponentParameter(16, "AriaLabel", editLabel);
        builder.AddComponentParameter(17, "AgentLabel", "Edit the pipeline's basic info (name, key, target environment, enabled)");
        builder.CloseComponent();
    };

    /// <summary>Message shown when the job key field fails validation.</summary>
    private RenderFragment NewKeyError(string newKeyError) => builder =>
    {
        // Only the exact string "duplicate" selects the duplicate-key message. Any other value,
        // including an empty string or null, shows the invalid-key message.
        builder.AddContent(0, newKeyError == "duplicate"
            ? L["DeployCenterAdmin.PipelineEditor.Jobs.KeyDuplicate"]
            : L["DeployCenterAdmin.PipelineEditor.Jobs.KeyInvalid"]);
    };
}
