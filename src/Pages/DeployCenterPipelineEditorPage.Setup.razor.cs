/*
 * Supplies the pipeline editor page with injected JS and navigation services, its job template
 * keys with their localized labels, and cleanup of the location lock when disposed.
 */
namespace BrinoRex.DeployCenter.Admin.Pages;

using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;

public partial class DeployCenterPipelineEditorPage : LocalizedComponentBase
{
    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    private DeployCenterPipelineEditorPageModel model => PageModel;

    private static readonly IReadOnlyList<string> JobTemplates = new[] { "blank", "fanin" };

    /// <summary>
    /// Only "fanin" gets the fan-in label; every other value, including unknown keys, falls back to
    /// the blank template label.
    /// </summary>
    private string JobTemplateName(string template) =>
        template == "fanin"
            ? L["DeployCenterAdmin.PipelineEditor.Jobs.TemplateFanIn"]
            : L["DeployCenterAdmin.PipelineEditor.Jobs.TemplateBlank"];

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The null-conditional call skips a lock that was never set, and clearing the field
            // makes a repeated Dispose a no-op for it.
            _locationLock?.Dispose();
            _locationLock = null;
        }

        base.Dispose(disposing);
    }
}
