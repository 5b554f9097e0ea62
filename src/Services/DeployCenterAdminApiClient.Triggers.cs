namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>The client's calls of the Triggers page: webhook and schedule triggers of pipelines.</summary>
public sealed partial class DeployCenterAdminApiClient
{
    /// <summary>Lists a pipeline's triggers.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterPipelineTrigger>>> ListPipelineTriggersAsync(Guid pipelineId)
        => SendAsync<List<DeployCenterPipelineTrigger>>(HttpMethod.Get, $"pipelines/{pipelineId}/triggers");

    /// <summary>Creates a trigger ("webhook" or "schedule"); the answer carries the token and hook URL once.</summary>
    public Task<DeployCenterApiResult<DeployCenterTriggerCreation>> CreateTriggerAsync(Guid pipelineId, string kind, string? description, string? secret, string? cronExpression)
        => SendAsync<DeployCenterTriggerCreation>(HttpMethod.Post, $"pipelines/{pipelineId}/triggers", new { kind, description, secret, cronExpression });

    /// <summary>Changes the given fields of a trigger; a null leaves its field unchanged (a null secret keeps the stored one).</summary>
    public Task<DeployCenterApiResult<DeployCenterPipelineTrigger>> UpdateTriggerAsync(Guid id, string? description, bool? enabled, string? cronExpression, string? secret)
        => SendAsync<DeployCenterPipelineTrigger>(HttpMethod.Patch, $"triggers/{id}", new { description, enabled, cronExpression, secret });

    /// <summary>Deletes a trigger.</summary>
    public Task<DeployCenterApiResult> DeleteTriggerAsync(Guid id)
        => SendAsync(HttpMethod.Delete, $"triggers/{id}");

    /// <summary>Gives a webhook trigger a new token; the answer carries it and the hook URL once.</summary>
    public Task<DeployCenterApiResult<DeployCenterTriggerTokenRotation>> RotateTriggerTokenAsync(Guid id)
        => SendAsync<DeployCenterTriggerTokenRotation>(HttpMethod.Post, $"triggers/{id}/rotate-token");

    /// <summary>Registers a webhook trigger with its source-control provider; starts no deployment.</summary>
    public Task<DeployCenterApiResult<DeployCenterProviderWebhookSync>> SynchronizeProviderWebhookAsync(Guid id)
        => SendAsync<DeployCenterProviderWebhookSync>(HttpMethod.Post, $"triggers/{id}/provider-webhook/sync");
}
