namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>The Deployments page's calls: executions, their actions and artifacts.</summary>
public sealed partial class DeployCenterAdminApiClient
{
    /// <summary>
    /// Reads an execution with its steps (with logs), retry chain and jobs; an unknown id answers 404.
    /// The request runs to its end even when <paramref name="cancellationToken"/> is cancelled: the
    /// client never throws, and the poll loop drops a reply for a selection that moved on.
    /// </summary>
    public Task<DeployCenterApiResult<DeployCenterExecutionDetails>> GetExecutionDetailsAsync(Guid executionId, CancellationToken cancellationToken)
        => SendAsync<DeployCenterExecutionDetails>(HttpMethod.Get, $"executions/{executionId}");

    /// <summary>Starts a new execution of a pipeline.</summary>
    public Task<DeployCenterApiResult<DeployCenterExecution>> TriggerDeploymentAsync(DeployCenterTriggerRequest request)
        => SendAsync<DeployCenterExecution>(HttpMethod.Post, "executions", request);

    /// <summary>Cancels a pending or running execution.</summary>
    public Task<DeployCenterApiResult> CancelExecutionAsync(Guid id)
        => SendAsync(HttpMethod.Post, $"executions/{id}/cancel");

    /// <summary>Approves an execution waiting at a manual gate; it resumes.</summary>
    public Task<DeployCenterApiResult<DeployCenterApprovalResult>> ApproveExecutionAsync(Guid id, string actor, string? comment)
        => SendAsync<DeployCenterApprovalResult>(HttpMethod.Post, $"executions/{id}/approve", new { actor, comment });

    /// <summary>Rejects an execution waiting at a manual gate; the gate and the execution fail.</summary>
    public Task<DeployCenterApiResult<DeployCenterApprovalResult>> RejectExecutionAsync(Guid id, string actor, string? comment)
        => SendAsync<DeployCenterApprovalResult>(HttpMethod.Post, $"executions/{id}/reject", new { actor, comment });

    /// <summary>Runs a finished execution again from the start as a new execution.</summary>
    public Task<DeployCenterApiResult<DeployCenterExecution>> RetryExecutionAsync(Guid executionId)
        => SendAsync<DeployCenterExecution>(HttpMethod.Post, $"executions/{executionId}/retry");

    /// <summary>Runs a finished single-job execution again from a step (1-based order) as a new execution.</summary>
    public Task<DeployCenterApiResult<DeployCenterExecution>> RetryExecutionFromStepAsync(Guid executionId, int order)
        => SendAsync<DeployCenterExecution>(HttpMethod.Post, $"executions/{executionId}/retry-from-step", new { order });

    /// <summary>Runs the jobs of a finished execution that did not succeed again, reusing the succeeded ones.</summary>
    public Task<DeployCenterApiResult<DeployCenterExecution>> RetryFailedJobsAsync(Guid executionId)
        => SendAsync<DeployCenterExecution>(HttpMethod.Post, $"executions/{executionId}/retry-failed-jobs");

    /// <summary>Lists the artifacts an execution's jobs left.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterArtifact>>> ListArtifactsAsync(Guid executionId)
        => SendAsync<List<DeployCenterArtifact>>(HttpMethod.Get, $"executions/{executionId}/artifacts");

    /// <summary>Hides an execution from the default list.</summary>
    public Task<DeployCenterApiResult> ArchiveExecutionAsync(Guid id)
        => SendAsync(HttpMethod.Post, $"executions/{id}/archive");

    /// <summary>Shows an archived execution in the default list again.</summary>
    public Task<DeployCenterApiResult> UnarchiveExecutionAsync(Guid id)
        => SendAsync(HttpMethod.Post, $"executions/{id}/unarchive");

    /// <summary>Archives several executions; the answer counts the requested and the newly archived ones.</summary>
    public Task<DeployCenterApiResult<DeployCenterBatchArchiveResult>> BatchArchiveExecutionsAsync(IReadOnlyCollection<Guid> ids)
        => SendAsync<DeployCenterBatchArchiveResult>(HttpMethod.Post, "executions/archive", new { ids });
}
