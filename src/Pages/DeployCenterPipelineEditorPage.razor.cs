/*
 * Code-behind for the pipeline editor page. It builds the page model from the service provider and
 * seeds it with the route's pipeline id and a projectId read from the query string. When the page
 * initializes, it registers a navigation handler that blocks leaving while the model reports
 * unsaved edits. The blocked target URL waits in _pendingLeaveTarget until the user discards,
 * which then navigates there, or keeps editing, which clears it. Other helpers format environment
 * and template labels and send the exported YAML to the clipboard or to a file download through
 * JavaScript interop.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>Deploy pipeline editor workspace.</summary>
public partial class DeployCenterPipelineEditorPage
{
    private DeployCenterPipelineEditorPageModel? _model;
    /// <summary>
    /// Registration handle for the navigation guard, assigned in OnInitialized.
    /// </summary>
    private IDisposable? _locationLock;
    private string? _pendingLeaveTarget;

    [Parameter] public Guid PipelineId { get; set; }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        _locationLock = Navigation.RegisterLocationChangingHandler(OnLocationChanging);
    }

    private ValueTask OnLocationChanging(LocationChangingContext context)
    {
        DeployCenterPipelineEditorPageModel? model = _model;
        // _model stays null until CreateModel runs, so navigation is never blocked before then;
        // after that, either dirty flag blocks it.
        if (model is not null && (model.IsDirty || model.GraphDirty))
        {
            _pendingLeaveTarget = context.TargetLocation;
            context.PreventNavigation();
            model.RequestLeaveGuard();
            // Re-renders through InvokeAsync so the leave prompt requested from the model appears.
            _ = InvokeAsync(StateHasChanged);
        }

        return ValueTask.CompletedTask;
    }

    private void HandleDiscardPending(DeployCenterPipelineEditorPageModel model)
    {
        // Only a prompt raised by a blocked navigation carries a target; when PendingLeave is
        // false the discard is confirmed without navigating.
        string? target = model.PendingLeave ? _pendingLeaveTarget : null;
        _pendingLeaveTarget = null;
        model.ConfirmDiscardPending();
        if (target is not null)
        {
            // This navigation passes through OnLocationChanging again, so it proceeds only if the
            // model no longer reports either dirty flag.
            Navigation.NavigateTo(target);
        }
    }

    private void HandleKeepEditing(DeployCenterPipelineEditorPageModel model)
    {
        _pendingLeaveTarget = null;
        model.CancelPending();
    }

    private DeployCenterPipelineEditorPageModel CreateModel(IServiceProvider services)
    {
        DeployCenterPipelineEditorPageModel model = ActivatorUtilities.CreateInstance<DeployCenterPipelineEditorPageModel>(services);
        model.PipelineId = PipelineId;
        model.ProjectIdHint = ReadProjectIdFromQuery();
        _model = model;
        return model;
    }

    private Guid? ReadProjectIdFromQuery()
    {
        // For a query like ?tab=steps&projectId=<guid>, the tab pair is skipped and the first
        // projectId pair whose unescaped value parses as a Guid is returned; the key match ignores
        // case.
        string query = Navigation.ToAbsoluteUri(Navigation.Uri).Query;
        if (string.IsNullOrEmpty(query))
        {
            return null;
        }

        foreach (string pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            // eq > 0 rejects pairs with no '=' or with an empty key.
            if (eq > 0
                && string.Equals(pair[..eq], "projectId", StringComparison.OrdinalIgnoreCase)
                && Guid.TryParse(Uri.UnescapeDataString(pair[(eq + 1)..]), out Guid projectId))
            {
                return projectId;
            }
        }

        return null;
    }

    private string EnvironmentLabel(DeployCenterPipelineEditorPageModel model, Guid? environmentId)
        => model.Environments.FirstOrDefault(e => e.Id == environmentId)?.EnvironmentName ?? L["DeployCenterAdmin.PipelineEditor.PipelineDialog.NoEnvironment"];

    private string TemplateLabel(DeployCenterPipelineEditorPageModel model, string key)
    {
        DeployCenterStepTemplate? template = model.Templates.FirstOrDefault(t => t.Key == key);
        // Unknown keys show as the raw key; known ones render as "Name (key)".
        return template is null ? key : $"{template.Name} ({template.Key})";
    }

    private async Task CopyYamlAsync(string? yaml)
    {
        if (string.IsNullOrEmpty(yaml))
        {
            return;
        }

        // Base64 keeps quotes and newlines in the YAML from breaking the JavaScript string
        // literal; the browser turns it back into UTF-8 text with atob and TextDecoder.
        string b64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(yaml));
        try
        {
            await JS.InvokeVoidAsync("eval",
                $"navigator.clipboard.writeText(new TextDecoder().decode(" +
                $"Uint8Array.from(atob('{b64}'), c => c.charCodeAt(0))))");
        }
        catch
        {
        }
    }

    private async Task DownloadYamlAsync(DeployCenterPipelineEditorPageModel model)
    {
        if (string.IsNullOrEmpty(model.ExportedYaml))
        {
            return;
        }

        string b64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(model.ExportedYaml));
        string fileName = Slug(model.Pipeline?.Key ?? "pipeline") + ".yaml";
        try
        {
            // Wraps the bytes in a Blob, clicks a temporary anchor to start the download, then
            // removes the anchor and revokes the object URL.
            await JS.InvokeVoidAsync("eval",
                $"(function(b64,name){{const bytes=Uint8Array.from(atob(b64),c=>c.charCodeAt(0));" +
                $"const blob=new Blob([bytes],{{type:'text/yaml'}});const url=URL.createObjectURL(blob);" +
                $"const a=document.createElement('a');a.href=url;a.download=name;document.body.appendChild(a);" +
                $"a.click();a.remove();URL.revokeObjectURL(url);}})('{b64}','{fileName}')");
        }
        catch
        {
        }
    }

    private static string Slug(string value)
    {
        // Example: "  My Pipeline_v2 " trims and lowercases to "my pipeline_v2", then the space
        // and underscore become dashes, giving "my-pipeline-v2".
        string text = new(value.Trim().ToLowerInvariant()
            .Select(c => char.IsLetterOrDigit(c) ? c : '-')
            .ToArray());
        // Collapses runs of dashes, so "a---b" ends up as "a-b".
        while (text.Contains("--", StringComparison.Ordinal))
        {
            text = text.Replace("--", "-", StringComparison.Ordinal);
        }

        // A value made only of separators leaves an empty slug, which falls back to "pipeline".
        return text.Trim('-') is { Length: > 0 } slug ? slug : "pipeline";
    }
}
