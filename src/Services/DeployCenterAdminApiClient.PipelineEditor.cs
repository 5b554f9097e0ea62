namespace BrinoRex.DeployCenter.Admin.Services;

public sealed partial class DeployCenterAdminApiClient
{
    /// <summary>Reads one pipeline; an unknown id answers 404.</summary>
    public Task<DeployCenterApiResult<DeployCenterPipeline>> GetPipelineAsync(Guid pipelineId)
        => SendAsync<DeployCenterPipeline>(HttpMethod.Get, $"pipelines/{pipelineId}");

    /// <summary>Updates a pipeline's name, key, target environment and enabled flag.</summary>
    public Task<DeployCenterApiResult<DeployCenterPipeline>> UpdatePipelineAsync(Guid projectId, Guid pipelineId, DeployCenterPipeline pipeline)
        => SendAsync<DeployCenterPipeline>(HttpMethod.Put, $"projects/{projectId}/pipelines/{pipelineId}", pipeline);

    /// <summary>Lists a pipeline's steps in order.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterPipelineStep>>> ListPipelineStepsAsync(Guid pipelineId)
        => SendAsync<List<DeployCenterPipelineStep>>(HttpMethod.Get, $"pipelines/{pipelineId}/steps");

    /// <summary>Creates a step; the server assigns its id.</summary>
    public Task<DeployCenterApiResult<DeployCenterPipelineStep>> CreatePipelineStepAsync(Guid pipelineId, DeployCenterPipelineStep step)
        => SendAsync<DeployCenterPipelineStep>(HttpMethod.Post, $"pipelines/{pipelineId}/steps", step);

    /// <summary>Replaces a step.</summary>
    public Task<DeployCenterApiResult<DeployCenterPipelineStep>> UpdatePipelineStepAsync(Guid pipelineId, Guid stepId, DeployCenterPipelineStep step)
        => SendAsync<DeployCenterPipelineStep>(HttpMethod.Put, $"pipelines/{pipelineId}/steps/{stepId}", step);

    /// <summary>Deletes a step.</summary>
    public Task<DeployCenterApiResult> DeletePipelineStepAsync(Guid pipelineId, Guid stepId)
        => SendAsync(HttpMethod.Delete, $"pipelines/{pipelineId}/steps/{stepId}");

    /// <summary>Reads a pipeline's job graph.</summary>
    public Task<DeployCenterApiResult<DeployCenterPipelineGraph>> GetPipelineGraphAsync(Guid pipelineId)
        => SendAsync<DeployCenterPipelineGraph>(HttpMethod.Get, $"pipelines/{pipelineId}/graph");

    /// <summary>Replaces a pipeline's job graph; a 400 names the failing jobs by key.</summary>
    public Task<DeployCenterApiResult<DeployCenterPipelineGraph>> SavePipelineGraphAsync(Guid pipelineId, DeployCenterPipelineGraph graph)
        => SendAsync<DeployCenterPipelineGraph>(HttpMethod.Put, $"pipelines/{pipelineId}/graph", graph);

    /// <summary>Exports a pipeline's jobs and steps as YAML text.</summary>
    public Task<DeployCenterApiResult<string>> ExportPipelineYamlAsync(Guid pipelineId)
        => SendAsync<string>(HttpMethod.Get, $"pipelines/{pipelineId}/yaml");

    /// <summary>Replaces a pipeline's jobs and steps from YAML; the result lists the errors by key.</summary>
    public Task<DeployCenterApiResult<DeployCenterYamlImportResult>> ImportPipelineYamlAsync(Guid pipelineId, string yaml)
        => SendAsync<DeployCenterYamlImportResult>(HttpMethod.Post, $"pipelines/{pipelineId}/yaml", new { yaml });
}
