using System.Net;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.Blazor.Presentation;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// Read-only page object for the step template library: each template with its latest version.
/// </summary>
[SxAgentObject("Deploy Center Step Templates", Name = "deployCenterTemplates", Description = "Step template library with the latest version of each template.")]
[SxAgentRoute("/admin/deploycenter/templates", DisplayName = "Deploy Center Templates")]
public sealed class DeployCenterTemplatesPageModel : SxPageModel
{
    /// <summary>Capability domain id.</summary>
    private const string Domain = "deploycenter-admin";

    private readonly DeployCenterAdminApiClient _apiClient;

    /// <summary>Creates the page object.</summary>
    public DeployCenterTemplatesPageModel(DeployCenterAdminApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    /// <summary>The step templates.</summary>
    [SxAgentState("Step templates (key, name, handler type, description, creation time)")]
    public IReadOnlyList<DeployCenterStepTemplate> Templates { get; private set; } = [];

    /// <summary>The latest version of each template that has one, by template id.</summary>
    [SxAgentState("Latest version of each step template by template id (version number, default step name, handler config, assertions, timeout); templates without a version are absent")]
    public IReadOnlyDictionary<Guid, DeployCenterStepTemplateVersion> LatestVersions { get; private set; } = new Dictionary<Guid, DeployCenterStepTemplateVersion>();

    /// <summary>Whether a request is in flight.</summary>
    [SxAgentState("Whether a request is currently running")]
    public bool Loading { get; private set; }

    /// <summary>Error message of the last failed request, null when it succeeded.</summary>
    [SxAgentState("Error message of the last failed request, null when it succeeded")]
    public string? Error { get; private set; }

    /// <inheritdoc />
    protected override ValueTask OnInitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken)
    {
        _ = LoadAsync();
        return ValueTask.CompletedTask;
    }

    /// <summary>Reloads the templates and their latest versions.</summary>
    [SxAgentAction("Reload the step templates with their latest versions", Name = "load-templates", Domain = Domain, ReadOnly = true)]
    public async Task LoadAsync()
    {
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            var result = await _apiClient.ListStepTemplatesAsync().ConfigureAwait(false);
            if (!result.Success || result.Value is null)
            {
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return;
            }

            var versions = await Task.WhenAll(result.Value.Select(t => _apiClient.GetLatestStepTemplateVersionAsync(t.Id))).ConfigureAwait(false);
            var latest = new Dictionary<Guid, DeployCenterStepTemplateVersion>();
            string? error = null;
            for (int i = 0; i < versions.Length; i++)
            {
                if (versions[i].Success && versions[i].Value is { } version)
                {
                    latest[result.Value[i].Id] = version;
                }
                else if (versions[i].StatusCode != HttpStatusCode.NotFound)
                {
                    // A template without a version answers 404 and is no error; the first other failure is kept.
                    error ??= DeployCenterApiErrors.ToMessage(versions[i].Error, versions[i].StatusCode);
                }
            }

            Templates = result.Value;
            LatestVersions = latest;
            Error = error;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }
}
