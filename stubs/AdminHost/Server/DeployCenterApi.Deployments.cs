// Stand-in Deploy Center server: executions with their jobs, steps and artifacts, and the actions on them (trigger, cancel,
// approve / reject, retries, archive). Nothing runs here: a new execution waits as Pending until it is cancelled.
using BrinoRex.DeployCenter.Admin.Services;

namespace AdminHost.Server;

public static partial class DeployCenterApi
{
    static partial void MapDeployments(RouteGroupBuilder api)
    {
        api.MapGet("executions/{id:guid}", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                return s.Executions.FirstOrDefault(e => e.Id == id) is { } execution
                    ? Results.Ok(ExecutionDetails(s, execution))
                    : Results.NotFound();
            }
        });

        api.MapPost("executions", (DeployCenterServerState s, DeployCenterTriggerRequest body) =>
        {
            lock (s.Gate)
            {
                if (Required(("TriggeredBy", body.TriggeredBy)) is { } problem)
                {
                    return problem;
                }

                if (s.Pipelines.FirstOrDefault(p => p.Id == body.PipelineId) is not { } pipeline)
                {
                    return Refused("The pipeline does not exist.", StatusCodes.Status400BadRequest);
                }

                if (!pipeline.IsEnabled)
                {
                    return Refused($"The pipeline '{pipeline.Name}' is disabled.", StatusCodes.Status400BadRequest);
                }

                var execution = new DeployCenterExecution(Guid.NewGuid(), pipeline.Id, DateTimeOffset.UtcNow, null, null, "Pending",
                    body.TriggeredBy.Trim(), string.IsNullOrWhiteSpace(body.Note) ? null : body.Note.Trim(), false, null, null, null, "manual");
                s.Executions.Add(execution);
                return CreatedExecution(execution);
            }
        });

        api.MapPost("executions/{id:guid}/cancel", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                int index = s.Executions.FindIndex(e => e.Id == id);
                if (index < 0)
                {
                    return Results.NotFound();
                }

                if (!Is(s.Executions[index].Status, "Pending") && !Is(s.Executions[index].Status, "Running"))
                {
                    return Refused("Only a pending or running execution can be cancelled.");
                }

                var now = DateTimeOffset.UtcNow;
                s.Executions[index] = s.Executions[index] with { Status = "Cancelled", FinishedAt = now };
                ChangeJobs(s, id, job => IsEnded(job.Status) ? job : job with
                {
                    Status = "Cancelled",
                    FinishedAt = job.StartedAt is null ? null : now,
                    Steps = [.. job.Steps.Select(step => IsEnded(step.Status) ? step : step with { Status = "Cancelled", FinishedAt = step.StartedAt is null ? null : now })],
                });
                return Results.NoContent();
            }
        });

        api.MapPost("executions/{id:guid}/approve", (DeployCenterServerState s, Guid id, ApprovalDecision body) => Decide(s, id, body, approve: true));
        api.MapPost("executions/{id:guid}/reject", (DeployCenterServerState s, Guid id, ApprovalDecision body) => Decide(s, id, body, approve: false));

        api.MapPost("executions/{id:guid}/retry", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                if (s.Executions.FirstOrDefault(e => e.Id == id) is not { } source)
                {
                    return Results.NotFound();
                }

                return !IsFinished(source.Status)
                    ? Refused("Only a finished execution can be retried.")
                    : CreatedExecution(NewAttempt(s, source, null, reuseSucceeded: false));
            }
        });

        api.MapPost("executions/{id:guid}/retry-from-step", (DeployCenterServerState s, Guid id, StepOrder body) =>
        {
            lock (s.Gate)
            {
                if (s.Executions.FirstOrDefault(e => e.Id == id) is not { } source)
                {
                    return Results.NotFound();
                }

                var jobs = JobsOf(s, id);
                if (!IsFinished(source.Status))
                {
                    return Refused("Only a finished execution can be retried.");
                }

                if (IsJobGraph(jobs))
                {
                    return Refused("This execution runs a job graph; retry its failed jobs instead of retrying from a step.");
                }

                return !jobs.SelectMany(job => job.Steps).Any(step => step.Order == body.Order)
                    ? Refused($"The execution has no step {body.Order}.", StatusCodes.Status400BadRequest)
                    : CreatedExecution(NewAttempt(s, source, body.Order, reuseSucceeded: false));
            }
        });

        api.MapPost("executions/{id:guid}/retry-failed-jobs", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                if (s.Executions.FirstOrDefault(e => e.Id == id) is not { } source)
                {
                    return Results.NotFound();
                }

                var jobs = JobsOf(s, id);
                if (!IsFinished(source.Status))
                {
                    return Refused("Only a finished execution can be retried.");
                }

                if (!IsJobGraph(jobs))
                {
                    return Refused("This execution runs no job graph; retry it instead.");
                }

                return jobs.All(job => Is(job.Status, "Succeeded"))
                    ? Refused("Every job of this execution succeeded.")
                    : CreatedExecution(NewAttempt(s, source, null, reuseSucceeded: true));
            }
        });

        api.MapGet("executions/{id:guid}/artifacts", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                return s.Executions.Any(e => e.Id == id)
                    ? Results.Ok(s.ExecutionArtifacts.Where(a => a.ExecutionId == id).Select(a => a.Artifact).ToList())
                    : Results.NotFound();
            }
        });

        api.MapPost("executions/{id:guid}/archive", (DeployCenterServerState s, Guid id) => SetArchived(s, id, true));
        api.MapPost("executions/{id:guid}/unarchive", (DeployCenterServerState s, Guid id) => SetArchived(s, id, false));

        api.MapPost("executions/archive", (DeployCenterServerState s, BatchArchive body) =>
        {
            lock (s.Gate)
            {
                var ids = (body.Ids ?? []).Distinct().ToList();
                int archived = 0;
                foreach (var id in ids)
                {
                    int index = s.Executions.FindIndex(e => e.Id == id);
                    if (index >= 0 && !s.Executions[index].IsArchived)
                    {
                        s.Executions[index] = s.Executions[index] with { IsArchived = true };
                        archived++;
                    }
                }

                return Results.Ok(new DeployCenterBatchArchiveResult(ids.Count, archived));
            }
        });
    }

    /// <summary>A refused action, as readable text (the page shows the body as it comes).</summary>
    private static IResult Refused(string message, int statusCode = StatusCodes.Status409Conflict)
        => Results.Text(message, "text/plain", statusCode: statusCode);

    private static IResult CreatedExecution(DeployCenterExecution execution)
        => Results.Created($"/api/deploycenter/executions/{execution.Id}", execution);

    private static bool Is(string? status, string value) => string.Equals(status, value, StringComparison.OrdinalIgnoreCase);

    /// <summary>An execution that takes no further transition.</summary>
    private static bool IsFinished(string status) => Is(status, "Succeeded") || Is(status, "Failed") || Is(status, "Cancelled");

    /// <summary>A job or step that takes no further transition.</summary>
    private static bool IsEnded(string status) => IsFinished(status) || Is(status, "Skipped");

    /// <summary>Named jobs or more than one: a single job keyed "default" is a plain step list.</summary>
    private static bool IsJobGraph(List<DeployCenterJobExecution> jobs)
        => jobs.Count > 1 || (jobs.Count == 1 && jobs[0].JobKey != "default");

    private static List<DeployCenterJobExecution> JobsOf(DeployCenterServerState s, Guid executionId)
        => [.. s.ExecutionJobs.Where(j => j.ExecutionId == executionId).Select(j => j.Job).OrderBy(job => job.Order)];

    private static void ChangeJobs(DeployCenterServerState s, Guid executionId, Func<DeployCenterJobExecution, DeployCenterJobExecution> change)
    {
        for (int i = 0; i < s.ExecutionJobs.Count; i++)
        {
            if (s.ExecutionJobs[i].ExecutionId == executionId)
            {
                s.ExecutionJobs[i] = s.ExecutionJobs[i] with { Job = change(s.ExecutionJobs[i].Job) };
            }
        }
    }

    /// <summary>The execution with its steps in job order, its jobs, and its retry chain when it has one.</summary>
    private static DeployCenterExecutionDetails ExecutionDetails(DeployCenterServerState s, DeployCenterExecution execution)
    {
        var jobs = JobsOf(s, execution.Id);
        Guid root = execution.RootExecutionId ?? execution.Id;
        var chain = s.Executions.Where(e => e.Id == root || e.RootExecutionId == root).OrderBy(e => e.CreatedAt).ToList();
        return new DeployCenterExecutionDetails(execution, [.. jobs.SelectMany(job => job.Steps.OrderBy(step => step.Order))],
            chain.Count > 1 ? chain : [], jobs);
    }

    /// <summary>
    /// Resolves the manual gate: the waiting job and step succeed (approve) or fail (reject, and the
    /// jobs still to run are skipped); the decision and comment go into the gate step's log. An
    /// approved execution runs on; a rejected one has failed.
    /// </summary>
    private static IResult Decide(DeployCenterServerState s, Guid id, ApprovalDecision body, bool approve)
    {
        lock (s.Gate)
        {
            if (Required(("Actor", body.Actor)) is { } problem)
            {
                return problem;
            }

            int index = s.Executions.FindIndex(e => e.Id == id);
            if (index < 0)
            {
                return Results.NotFound();
            }

            if (!Is(s.Executions[index].Status, "WaitingApproval"))
            {
                return Refused("The execution is not waiting for approval.");
            }

            var now = DateTimeOffset.UtcNow;
            string actor = body.Actor!.Trim();
            string line = $"{(approve ? "Approved" : "Rejected")} by {actor}" + (string.IsNullOrWhiteSpace(body.Comment) ? "." : $": {body.Comment.Trim()}");
            string outcome = approve ? "Succeeded" : "Failed";
            ChangeJobs(s, id, job => Is(job.Status, "WaitingApproval")
                ? job with
                {
                    Status = outcome,
                    FinishedAt = now,
                    Error = approve ? job.Error : line,
                    Steps = [.. job.Steps.Select(step => Is(step.Status, "WaitingApproval")
                        ? step with { Status = outcome, FinishedAt = now, Log = string.IsNullOrEmpty(step.Log) ? line : step.Log + "\n" + line }
                        : step)],
                }
                : approve || IsEnded(job.Status)
                    ? job
                    : job with { Status = "Skipped", Steps = [.. job.Steps.Select(step => IsEnded(step.Status) ? step : step with { Status = "Skipped" })] });
            s.Executions[index] = approve
                ? s.Executions[index] with { Status = "Running", StartedAt = s.Executions[index].StartedAt ?? now }
                : s.Executions[index] with { Status = "Failed", FinishedAt = now };
            return Results.Ok(new DeployCenterApprovalResult(id, s.Executions[index].Status, actor, now));
        }
    }

    /// <summary>
    /// A new attempt of a finished execution, in the same retry chain: its jobs and steps wait to run
    /// again; steps before <paramref name="fromStep"/> are skipped, and with
    /// <paramref name="reuseSucceeded"/> the succeeded jobs keep their results.
    /// </summary>
    private static DeployCenterExecution NewAttempt(DeployCenterServerState s, DeployCenterExecution source, int? fromStep, bool reuseSucceeded)
    {
        var now = DateTimeOffset.UtcNow;
        var attempt = source with
        {
            Id = Guid.NewGuid(), CreatedAt = now, StartedAt = null, FinishedAt = null, Status = "Pending", IsArchived = false,
            StartFromStepOrder = fromStep, RootExecutionId = source.RootExecutionId ?? source.Id, ParentExecutionId = source.Id, TriggerKind = "retry",
        };
        s.Executions.Add(attempt);
        foreach (var job in JobsOf(s, source.Id))
        {
            var copy = reuseSucceeded && Is(job.Status, "Succeeded")
                ? job with { Steps = [.. job.Steps.Select(step => step with { Id = Guid.NewGuid() })] }
                : job with
                {
                    Status = "Pending", RunnerId = null, RunnerName = "", Attempt = job.Attempt + 1, QueuedAt = now, StartedAt = null, FinishedAt = null, Error = "",
                    Steps = [.. job.Steps.Select(step => step with
                    {
                        Id = Guid.NewGuid(), Status = step.Order < fromStep ? "Skipped" : "Pending", StartedAt = null, FinishedAt = null, Log = null,
                    })],
                };
            s.ExecutionJobs.Add(new DeployCenterServerState.StoredJob(attempt.Id, copy with { Id = Guid.NewGuid() }));
        }

        return attempt;
    }

    private static IResult SetArchived(DeployCenterServerState s, Guid id, bool archived)
    {
        lock (s.Gate)
        {
            int index = s.Executions.FindIndex(e => e.Id == id);
            if (index < 0)
            {
                return Results.NotFound();
            }

            s.Executions[index] = s.Executions[index] with { IsArchived = archived };
            return Results.NoContent();
        }
    }

    private sealed record ApprovalDecision(string? Actor, string? Comment);

    private sealed record StepOrder(int Order);

    private sealed record BatchArchive(List<Guid>? Ids);
}
