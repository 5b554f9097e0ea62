using Microsoft.AspNetCore.Components.Rendering;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>The editor's small members: the model the host built, labels, and the texts the decompiled dialogs render.</summary>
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

    private void aqt(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Jobs.DeleteConfirmBody"]);
    private void aqu(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Cancel"]);
    private void aqv(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Jobs.DeleteConfirm"]);
    private void aqw(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Steps.DeleteConfirmBody"]);
    private void aqx(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Cancel"]);
    private void aqy(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Steps.DeleteConfirm"]);
    private void aqz(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.UnsavedBody"]);
    private void ara(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Graph.UnsavedBody"]);
    private void arb(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.UnsavedDiscard"]);
    private void arc(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Editor.UnsavedKeepEditing"]);
    private void ard(RenderTreeBuilder b) => b.AddContent(0, L["DeployCenterAdmin.PipelineEditor.Yaml.ImportHint"]);

    private void arh(RenderTreeBuilder b)
    {
        b.OpenComponent<SxProgressRing>(0);
        b.AddComponentParameter(1, "Size", "ControlSize.Small");
        b.CloseComponent();
        b.AddContent(2, L["DeployCenterAdmin.PipelineEditor.Yaml.Exporting"]);
    }

    /// <summary>The page and model the decompiled dialog bodies render with, and their YAML parts.</summary>
    private sealed partial class la
    {
        internal DeployCenterPipelineEditorPage dgy = null!;
        internal DeployCenterPipelineEditorPageModel model = null!;

        private void dlk(RenderTreeBuilder b) => dgy.RenderYamlImportErrors(model)(b);
        private void dlm(RenderTreeBuilder b) => dgy.YamlImportFooter(model)(b);
        private void dlp(RenderTreeBuilder b) => dgy.YamlExportFooter(model)(b);
    }
}
