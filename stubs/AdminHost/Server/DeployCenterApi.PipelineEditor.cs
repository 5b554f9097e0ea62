// Stand-in Deploy Center server: a pipeline's basic info, steps and job graph, and their YAML form.
using System.Text.Json;
using System.Text.RegularExpressions;
using BrinoRex.DeployCenter.Admin.Services;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace AdminHost.Server;

public static partial class DeployCenterApi
{
    private static readonly Regex JobKey = new("^[a-z0-9][a-z0-9_-]{0,62}$");
    private static readonly string[] RequirementOps = ["equals", "notEquals", "in", "exists"];

    static partial void MapPipelineEditor(RouteGroupBuilder api)
    {
        api.MapGet("pipelines/{id:guid}", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                return s.Pipelines.FirstOrDefault(p => p.Id == id) is { } pipeline ? Results.Ok(pipeline) : Results.NotFound();
            }
        });

        api.MapPut("projects/{projectId:guid}/pipelines/{id:guid}", (DeployCenterServerState s, Guid projectId, Guid id, DeployCenterPipeline body) =>
        {
            lock (s.Gate)
            {
                int index = s.Pipelines.FindIndex(p => p.Id == id && p.ProjectId == projectId);
                if (index < 0)
                {
                    return Results.NotFound();
                }

                if (Required(("Name", body.Name), ("Key", body.Key)) is { } problem)
                {
                    return problem;
                }

                if (s.Pipelines.Any(p => p.ProjectId == projectId && p.Id != id && string.Equals(p.Key, body.Key.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    return Invalid("Key", $"A pipeline with the key '{body.Key.Trim()}' already exists in this project.");
                }

                if (!s.Environments.Any(e => e.Id == body.TargetEnvironmentId && e.ProjectId == projectId))
                {
                    return Invalid("TargetEnvironmentId", "The target environment is not an environment of this project.");
                }

                s.Pipelines[index] = body with { Id = id, ProjectId = projectId, Name = body.Name.Trim(), Key = body.Key.Trim() };
                return Results.Ok(s.Pipelines[index]);
            }
        });

        api.MapGet("pipelines/{id:guid}/steps", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                return s.Pipelines.Any(p => p.Id == id)
                    ? Results.Ok(s.PipelineSteps.Where(x => x.PipelineId == id).OrderBy(x => x.Order).ToList())
                    : Results.NotFound();
            }
        });

        api.MapPost("pipelines/{id:guid}/steps", (DeployCenterServerState s, Guid id, DeployCenterPipelineStep body) =>
        {
            lock (s.Gate)
            {
                if (!s.Pipelines.Any(p => p.Id == id))
                {
                    return Results.NotFound();
                }

                if (ValidateStep(body) is { } problem)
                {
                    return problem;
                }

                var step = body with { Id = Guid.NewGuid(), PipelineId = id };
                s.PipelineSteps.Add(step);
                return Results.Created($"/api/deploycenter/pipelines/{id}/steps/{step.Id}", step);
            }
        });

        api.MapPut("pipelines/{id:guid}/steps/{stepId:guid}", (DeployCenterServerState s, Guid id, Guid stepId, DeployCenterPipelineStep body) =>
        {
            lock (s.Gate)
            {
                int index = s.PipelineSteps.FindIndex(x => x.Id == stepId && x.PipelineId == id);
                if (index < 0)
                {
                    return Results.NotFound();
                }

                if (ValidateStep(body) is { } problem)
                {
                    return problem;
                }

                s.PipelineSteps[index] = body with { Id = stepId, PipelineId = id };
                return Results.Ok(s.PipelineSteps[index]);
            }
        });

        api.MapDelete("pipelines/{id:guid}/steps/{stepId:guid}", (DeployCenterServerState s, Guid id, Guid stepId) =>
        {
            lock (s.Gate)
            {
                return s.PipelineSteps.RemoveAll(x => x.Id == stepId && x.PipelineId == id) > 0 ? Results.NoContent() : Results.NotFound();
            }
        });

        api.MapGet("pipelines/{id:guid}/graph", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                return s.Pipelines.Any(p => p.Id == id)
                    ? Results.Ok(s.PipelineGraphs.GetValueOrDefault(id) ?? new DeployCenterPipelineGraph([]))
                    : Results.NotFound();
            }
        });

        api.MapPut("pipelines/{id:guid}/graph", (DeployCenterServerState s, Guid id, DeployCenterPipelineGraph body) =>
        {
            lock (s.Gate)
            {
                if (!s.Pipelines.Any(p => p.Id == id))
                {
                    return Results.NotFound();
                }

                var errors = ValidateGraph(body.Jobs);
                if (errors.Count > 0)
                {
                    return Results.ValidationProblem(errors.ToDictionary(e => e.Key, e => e.Value.ToArray()));
                }

                s.PipelineGraphs[id] = body;
                return Results.Ok(body);
            }
        });

        api.MapGet("pipelines/{id:guid}/yaml", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                if (s.Pipelines.FirstOrDefault(p => p.Id == id) is not { } pipeline)
                {
                    return Results.NotFound();
                }

                var steps = s.PipelineSteps.Where(x => x.PipelineId == id).OrderBy(x => x.Order).ToList();
                var document = new YamlPipeline
                {
                    Pipeline = pipeline.Key,
                    Jobs = (s.PipelineGraphs.GetValueOrDefault(id)?.Jobs ?? []).Select(j => new YamlJob
                    {
                        Key = j.Key, Name = j.Name, DependsOn = [.. j.DependsOn], TimeoutMinutes = j.TimeoutMinutes, RetryOnRunnerLoss = j.RetryOnRunnerLoss,
                        Priority = j.Priority, PreferredLabels = [.. j.PreferredLabels],
                        Requirements = j.Requirements.Select(r => new YamlRequirement { Key = r.Key, Op = r.Op, Value = r.Value }).ToList(),
                        ArtifactInputs = j.ArtifactInputs.Select(a => new YamlArtifactInput { FromJob = a.FromJob, Name = a.Name }).ToList(),
                        Steps = steps.Where(x => x.JobKey == j.Key).Select(x => new YamlStep
                        {
                            Name = x.Name, Handler = x.HandlerType, Config = x.HandlerConfigJson, Assertions = x.AssertionsJson,
                            TimeoutMinutes = x.TimeoutMinutes, TemplateId = x.TemplateId, TemplateVersionId = x.TemplateVersionId,
                        }).ToList(),
                    }).ToList(),
                };
                return Results.Ok(new SerializerBuilder().WithNamingConvention(CamelCaseNamingConvention.Instance)
                    .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull).Build().Serialize(document));
            }
        });

        api.MapPost("pipelines/{id:guid}/yaml", (DeployCenterServerState s, Guid id, YamlImport body) =>
        {
            lock (s.Gate)
            {
                if (!s.Pipelines.Any(p => p.Id == id))
                {
                    return Results.NotFound();
                }

                var (jobs, steps, errors) = ReadYaml(body.Yaml ?? "", id);
                if (errors.Count > 0)
                {
                    return Results.Ok(new DeployCenterYamlImportResult(false, "The YAML was not imported.", errors.ToDictionary(e => e.Key, e => e.Value.ToArray())));
                }

                s.PipelineGraphs[id] = new DeployCenterPipelineGraph(jobs);
                s.PipelineSteps.RemoveAll(x => x.PipelineId == id);
                s.PipelineSteps.AddRange(steps);
                return Results.Ok(new DeployCenterYamlImportResult(true, $"Imported {jobs.Count} jobs and {steps.Count} steps.", new Dictionary<string, string[]>()));
            }
        });
    }

    /// <summary>A step needs a name and a handler, and its configuration and assertions must be JSON.</summary>
    private static IResult? ValidateStep(DeployCenterPipelineStep step)
    {
        if (Required(("Name", step.Name), ("HandlerType", step.HandlerType)) is { } problem)
        {
            return problem;
        }

        return !IsJson(step.HandlerConfigJson) ? Invalid("HandlerConfigJson", "Handler config must be valid JSON.")
            : !IsJson(step.AssertionsJson) ? Invalid("AssertionsJson", "Assertions must be valid JSON.")
            : null;
    }

    /// <summary>The errors of a job graph, by job key.</summary>
    private static Dictionary<string, List<string>> ValidateGraph(IReadOnlyList<DeployCenterGraphJob> jobs)
    {
        var errors = new Dictionary<string, List<string>>();
        void Add(string key, string message) => (errors.TryGetValue(key, out var list) ? list : errors[key] = []).Add(message);
        var byKey = jobs.GroupBy(j => j.Key).ToDictionary(g => g.Key, g => g.First());
        foreach (var job in jobs)
        {
            if (!JobKey.IsMatch(job.Key ?? ""))
            {
                Add(job.Key ?? "", "Key must be lower-case letters, digits, '-' or '_'.");
            }

            if (jobs.Count(j => j.Key == job.Key) > 1)
            {
                Add(job.Key ?? "", "Duplicate job key.");
            }

            if (string.IsNullOrWhiteSpace(job.Name))
            {
                Add(job.Key ?? "", "Name is required.");
            }

            foreach (string dependency in job.DependsOn.Where(d => !byKey.ContainsKey(d)))
            {
                Add(job.Key ?? "", $"Depends on the unknown job '{dependency}'.");
            }

            var upstream = Upstream(byKey, job.Key ?? "");
            if (upstream.Contains(job.Key ?? ""))
            {
                Add(job.Key ?? "", "Depends on itself through a dependency cycle.");
            }

            foreach (var requirement in job.Requirements)
            {
                if (string.IsNullOrWhiteSpace(requirement.Key) || !RequirementOps.Contains(requirement.Op)
                    || (requirement.Op != "exists" && string.IsNullOrWhiteSpace(requirement.Value)))
                {
                    Add(job.Key ?? "", $"Requirement '{requirement.Key} {requirement.Op} {requirement.Value}' needs a key, a known operator and a value.");
                }
            }

            foreach (var input in job.ArtifactInputs.Where(a => !upstream.Contains(a.FromJob)))
            {
                Add(job.Key ?? "", $"Artifact input from '{input.FromJob}', which is not upstream of this job.");
            }

            if (job.TimeoutMinutes < 1)
            {
                Add(job.Key ?? "", "Timeout must be at least 1 minute.");
            }
        }

        return errors;
    }

    private static HashSet<string> Upstream(Dictionary<string, DeployCenterGraphJob> jobs, string key)
    {
        var seen = new HashSet<string>();
        var pending = new Stack<string>([key]);
        while (pending.TryPop(out string? current))
        {
            foreach (string dependency in jobs.GetValueOrDefault(current)?.DependsOn ?? [])
            {
                if (seen.Add(dependency))
                {
                    pending.Push(dependency);
                }
            }
        }

        return seen;
    }

    /// <summary>Reads jobs and steps from YAML; errors by key ("yaml" for the text itself, else the job key).</summary>
    private static (List<DeployCenterGraphJob> Jobs, List<DeployCenterPipelineStep> Steps, Dictionary<string, List<string>> Errors) ReadYaml(string yaml, Guid pipelineId)
    {
        YamlPipeline? document;
        try
        {
            document = new DeserializerBuilder().WithNamingConvention(CamelCaseNamingConvention.Instance).Build().Deserialize<YamlPipeline>(yaml);
        }
        catch (YamlException ex)
        {
            return ([], [], new() { ["yaml"] = [$"Line {ex.Start.Line}, column {ex.Start.Column}: {(ex.InnerException ?? ex).Message}"] });
        }

        var jobs = (document?.Jobs ?? []).Select(j => new DeployCenterGraphJob(
            j.Key ?? "", j.Name ?? j.Key ?? "", j.DependsOn ?? [],
            (j.Requirements ?? []).Select(r => new DeployCenterGraphRequirement(r.Key ?? "", r.Op ?? "equals", r.Value ?? "")).ToList(),
            (j.ArtifactInputs ?? []).Select(a => new DeployCenterGraphArtifactInput(a.FromJob ?? "", a.Name ?? "*")).ToList(),
            j.TimeoutMinutes, j.RetryOnRunnerLoss, j.Priority, j.PreferredLabels ?? [])).ToList();
        var errors = ValidateGraph(jobs);
        if (jobs.Count == 0)
        {
            errors["jobs"] = ["At least one job is required."];
        }

        var steps = new List<DeployCenterPipelineStep>();
        foreach (var job in document?.Jobs ?? [])
        {
            foreach (var (step, index) in (job.Steps ?? []).Select((x, i) => (x, i)))
            {
                var created = new DeployCenterPipelineStep(Guid.NewGuid(), pipelineId, steps.Count + 1, step.Name ?? "", step.Handler ?? "",
                    step.Config ?? "{}", step.Assertions ?? "[]", step.TemplateId, step.TemplateVersionId, step.TimeoutMinutes, job.Key);
                if (string.IsNullOrWhiteSpace(created.Name) || string.IsNullOrWhiteSpace(created.HandlerType) || !IsJson(created.HandlerConfigJson) || !IsJson(created.AssertionsJson))
                {
                    errors[$"{job.Key}.steps[{index}]"] = ["A step needs a name, a handler, and JSON config and assertions."];
                }

                steps.Add(created);
            }
        }

        return (jobs, steps, errors);
    }

    private static bool IsJson(string? text)
    {
        try
        {
            using var _ = JsonDocument.Parse(text ?? "");
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }

    private sealed record YamlImport(string? Yaml);

    private sealed class YamlPipeline
    {
        public string? Pipeline { get; set; }
        public List<YamlJob>? Jobs { get; set; }
    }

    private sealed class YamlJob
    {
        public string? Key { get; set; }
        public string? Name { get; set; }
        public List<string>? DependsOn { get; set; }
        public List<YamlRequirement>? Requirements { get; set; }
        public List<YamlArtifactInput>? ArtifactInputs { get; set; }
        public int? TimeoutMinutes { get; set; }
        public bool RetryOnRunnerLoss { get; set; }
        public int Priority { get; set; }
        public List<string>? PreferredLabels { get; set; }
        public List<YamlStep>? Steps { get; set; }
    }

    private sealed class YamlRequirement
    {
        public string? Key { get; set; }
        public string? Op { get; set; }
        public string? Value { get; set; }
    }

    private sealed class YamlArtifactInput
    {
        public string? FromJob { get; set; }
        public string? Name { get; set; }
    }

    private sealed class YamlStep
    {
        public string? Name { get; set; }
        public string? Handler { get; set; }
        public string? Config { get; set; }
        public string? Assertions { get; set; }
        public int? TimeoutMinutes { get; set; }
        public Guid? TemplateId { get; set; }
        public Guid? TemplateVersionId { get; set; }
    }
}
