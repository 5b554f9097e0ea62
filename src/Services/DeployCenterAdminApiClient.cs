using System.Net.Http.Json;
using System.Text.Json;
using BrinoRex.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// The module's client of the Deploy Center REST API (<c>api/deploycenter/</c> under the shell's
/// authorized client). It never throws to a page model: a failed or unreachable call is a failed
/// result whose <c>Error</c> carries the raw response body, or the exception message when no
/// response came. Each area's calls stand in a part of their own
/// (<c>DeployCenterAdminApiClient.Area.cs</c>).
/// </summary>
public sealed partial class DeployCenterAdminApiClient
{
    private const string Root = "api/deploycenter/";
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly HttpClient _http;

    /// <summary>Creates the client over the shell's authorized HTTP client.</summary>
    public DeployCenterAdminApiClient(AdminAuthorizedHttpClient http)
    {
        _http = http;
    }

    /// <summary>Lists the projects; archived ones only when asked.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterProject>>> ListProjectsAsync(bool includeArchived = false)
        => SendAsync<List<DeployCenterProject>>(HttpMethod.Get, $"projects?includeArchived={includeArchived}");

    /// <summary>Creates a project; the server assigns its id.</summary>
    public Task<DeployCenterApiResult<DeployCenterProject>> CreateProjectAsync(DeployCenterProject project)
        => SendAsync<DeployCenterProject>(HttpMethod.Post, "projects", project);

    /// <summary>Updates a project's name, key, type and description.</summary>
    public Task<DeployCenterApiResult<DeployCenterProject>> UpdateProjectAsync(Guid id, string name, string key, string projectType, string? description)
        => SendAsync<DeployCenterProject>(HttpMethod.Put, $"projects/{id}", new { name, key, projectType, description });

    /// <summary>Archives a project.</summary>
    public Task<DeployCenterApiResult> ArchiveProjectAsync(Guid id)
        => SendAsync(HttpMethod.Post, $"projects/{id}/archive");

    /// <summary>Reads one project; an unknown id answers 404.</summary>
    public Task<DeployCenterApiResult<DeployCenterProject>> GetProjectAsync(Guid id)
        => SendAsync<DeployCenterProject>(HttpMethod.Get, $"projects/{id}");

    /// <summary>Lists a project's environments.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterEnvironment>>> ListEnvironmentsAsync(Guid projectId)
        => SendAsync<List<DeployCenterEnvironment>>(HttpMethod.Get, $"projects/{projectId}/environments");

    /// <summary>Creates an environment in a project.</summary>
    public Task<DeployCenterApiResult<DeployCenterEnvironment>> CreateEnvironmentAsync(Guid projectId, DeployCenterEnvironment environment)
        => SendAsync<DeployCenterEnvironment>(HttpMethod.Post, $"projects/{projectId}/environments", environment);

    /// <summary>Updates an environment's name, key and settings.</summary>
    public Task<DeployCenterApiResult<DeployCenterEnvironment>> UpdateEnvironmentAsync(Guid projectId, Guid environmentId, DeployCenterEnvironment environment)
        => SendAsync<DeployCenterEnvironment>(HttpMethod.Put, $"projects/{projectId}/environments/{environmentId}", environment);

    /// <summary>Deletes an environment; refused while a pipeline targets it.</summary>
    public Task<DeployCenterApiResult> DeleteEnvironmentAsync(Guid projectId, Guid environmentId)
        => SendAsync(HttpMethod.Delete, $"projects/{projectId}/environments/{environmentId}");

    /// <summary>Lists the names and times of an environment's secrets; values never come back.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterEnvironmentSecret>>> ListEnvironmentSecretsAsync(Guid environmentId)
        => SendAsync<List<DeployCenterEnvironmentSecret>>(HttpMethod.Get, $"environments/{environmentId}/secrets");

    /// <summary>Creates or overwrites a secret of an environment.</summary>
    public Task<DeployCenterApiResult> SetEnvironmentSecretAsync(Guid environmentId, string name, string value)
        => SendAsync(HttpMethod.Put, $"environments/{environmentId}/secrets/{Uri.EscapeDataString(name)}", new { value });

    /// <summary>Deletes a secret of an environment.</summary>
    public Task<DeployCenterApiResult> DeleteEnvironmentSecretAsync(Guid environmentId, string name)
        => SendAsync(HttpMethod.Delete, $"environments/{environmentId}/secrets/{Uri.EscapeDataString(name)}");

    /// <summary>Lists a project's pipelines.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterPipeline>>> ListPipelinesAsync(Guid projectId)
        => SendAsync<List<DeployCenterPipeline>>(HttpMethod.Get, $"projects/{projectId}/pipelines");

    /// <summary>Creates a pipeline in a project.</summary>
    public Task<DeployCenterApiResult<DeployCenterPipeline>> CreatePipelineAsync(Guid projectId, DeployCenterPipeline pipeline)
        => SendAsync<DeployCenterPipeline>(HttpMethod.Post, $"projects/{projectId}/pipelines", pipeline);

    /// <summary>Deletes a pipeline; refused once it has executions.</summary>
    public Task<DeployCenterApiResult> DeletePipelineAsync(Guid projectId, Guid pipelineId)
        => SendAsync(HttpMethod.Delete, $"projects/{projectId}/pipelines/{pipelineId}");

    /// <summary>Reads the engine's dashboard summary; a failure is an unavailable probe, never an exception.</summary>
    public async Task<DeployCenterDashboardSummaryProbe> ReadDashboardSummaryAsync()
    {
        var result = await SendAsync<DeployCenterDashboardSummary>(HttpMethod.Get, "dashboard/summary").ConfigureAwait(false);
        return new DeployCenterDashboardSummaryProbe(result.Success, result.StatusCode, result.Value, result.Error);
    }

    /// <summary>Lists the latest executions of all pipelines, newest first.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterExecution>>> ListRecentExecutionsAsync(int limit, bool includeArchived)
        => SendAsync<List<DeployCenterExecution>>(HttpMethod.Get, $"executions?limit={limit}&includeArchived={includeArchived}");

    /// <summary>Lists the step templates.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterStepTemplate>>> ListStepTemplatesAsync()
        => SendAsync<List<DeployCenterStepTemplate>>(HttpMethod.Get, "step-templates");

    /// <summary>Reads the latest version of a step template; 404 when it has none.</summary>
    public Task<DeployCenterApiResult<DeployCenterStepTemplateVersion>> GetLatestStepTemplateVersionAsync(Guid templateId)
        => SendAsync<DeployCenterStepTemplateVersion>(HttpMethod.Get, $"step-templates/{templateId}/versions/latest");

    /// <summary>Sends a request whose answer carries a JSON body.</summary>
    private async Task<DeployCenterApiResult<T>> SendAsync<T>(HttpMethod method, string path, object? body = null)
    {
        try
        {
            using HttpResponseMessage response = await SendCoreAsync(method, path, body).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return DeployCenterApiResult<T>.Fail(response.StatusCode, await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }

            T? value = await response.Content.ReadFromJsonAsync<T>(Json).ConfigureAwait(false);
            return DeployCenterApiResult<T>.Ok(value!, response.StatusCode);
        }
        catch (Exception ex)
        {
            return DeployCenterApiResult<T>.Fail(null, ex.Message);
        }
    }

    /// <summary>Sends a command whose answer carries no value.</summary>
    private async Task<DeployCenterApiResult> SendAsync(HttpMethod method, string path, object? body = null)
    {
        try
        {
            using HttpResponseMessage response = await SendCoreAsync(method, path, body).ConfigureAwait(false);
            return response.IsSuccessStatusCode
                ? new DeployCenterApiResult(true, response.StatusCode, null)
                : new DeployCenterApiResult(false, response.StatusCode, await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return new DeployCenterApiResult(false, null, ex.Message);
        }
    }

    private Task<HttpResponseMessage> SendCoreAsync(HttpMethod method, string path, object? body)
    {
        var request = new HttpRequestMessage(method, Root + path);
        if (body is not null)
        {
            request.Content = JsonContent.Create(body, body.GetType(), options: Json);
        }

        return _http.SendAsync(request);
    }
}
