using Microsoft.AspNetCore.Components.Rendering;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>The editor's small members: the model the host built, labels, and the texts its dialogs render.</summary>
public partial class DeployCenterPipelineEditorPage
{
    /// <summary>The model the host built through <see cref="CreateModel"/>.</summary>
    private DeployCenterPipelineEditorPageModel PageModel => _model!;

    /// <summary>The job form beside a selected job without a selected step, else the step form.</summary>
    private RenderFragment ContextPane(DeployCenterPipelineEditorPageModel model)
        => model.SelectedStep is null && model.SelectedJobKey is not null ? JobSettings(model) : EditorForm(model);

    /// <summary>Localized name of a step handler type.</summary>
    private string HandlerLabel(string handlerType) => L[$"DeployCenterAdmin.PipelineEditor.Handler.{handlerType}"];

    /// <summary>The producing jobs a row may name: the upstream jobs and the row's current value.</summary>
    private static IReadOnlyList<string> InputFromJobOptions(DeployCenterPipelineEditorPageModel model, string fromJob)
        => model.ArtifactInputCandidates.Contains(fromJob) ? [.. model.ArtifactInputCandidates] : [fromJob, .. model.ArtifactInputCandidates];

    private void BuildDeleteJobConfirmBody(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Jobs.DeleteConfirmBody"]);
    private void BuildCancelLabel(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Cancel"]);
    private void BuildDeleteJobConfirmLabel(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Jobs.DeleteConfirm"]);
    private void BuildDeleteStepConfirmBody(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Steps.DeleteConfirmBody"]);
    private void BuildDeleteStepConfirmLabel(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Steps.DeleteConfirm"]);
    private void BuildUnsavedEditorBody(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.UnsavedBody"]);
    private void BuildUnsavedGraphBody(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Graph.UnsavedBody"]);
    private void BuildDiscardLabel(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.UnsavedDiscard"]);
    private void BuildKeepEditingLabel(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.UnsavedKeepEditing"]);
    private void BuildYamlImportHint(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Yaml.ImportHint"]);

    private void BuildYamlExporting(RenderTreeBuilder b)
    {
        b.OpenComponent<SxProgressRing>(0);
        b.AddComponentParameter(1, "Size", "ControlSize.Small");
        b.CloseComponent();
        b.AddContent(2, L["DeployCenterAdmin.PipelineEditor.Yaml.Exporting"]);
    }

    /// <summary>The page and model the dialog bodies render with, and their YAML parts.</summary>
    private sealed partial class EditorDialogs
    {
        internal DeployCenterPipelineEditorPage page = null!;
        internal DeployCenterPipelineEditorPageModel model = null!;

        private void BuildYamlImportErrors(RenderTreeBuilder b) => page.RenderYamlImportErrors(model)(b);
        private void BuildYamlImportFooter(RenderTreeBuilder b) => page.YamlImportFooter(model)(b);
        private void BuildYamlExportFooter(RenderTreeBuilder b) => page.YamlExportFooter(model)(b);
    }
}
