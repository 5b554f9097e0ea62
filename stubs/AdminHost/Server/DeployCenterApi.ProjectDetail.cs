// Stand-in Deploy Center server: a project's environments, their write-only secrets, and its pipelines.
using System.Text.Json;
using System.Text.RegularExpressions;
using BrinoRex.DeployCenter.Admin.Services;

namespace AdminHost.Server;

public static partial class DeployCenterApi
{
    private static readonly Regex SecretName = new("^[A-Za-z0-9_.-]{1,100}$");

    private static void MapProjectDetail(RouteGroupBuilder api)
    {
        api.MapGet("projects/{projectId:guid}/environments", (DeployCenterServerState s, Guid projectId) =>
        {
            lock (s.Gate)
            {
                return s.Projects.Any(p => p.Id == projectId)
                    ? Results.Ok(s.Environments.Where(e => e.ProjectId == projectId).ToList())
                    : Results.NotFound();
            }
        });

        api.MapPost("projects/{projectId:guid}/environments", (DeployCenterServerState s, Guid projectId, DeployCenterEnvironment body) =>
        {
            lock (s.Gate)
            {
                if (!s.Projects.Any(p => p.Id == projectId))
                {
                    return Results.NotFound();
                }

                if (ValidateEnvironment(s, projectId, null, body) is { } problem)
                {
                    return problem;
                }

                var environment = body with { Id = Guid.NewGuid(), ProjectId = projectId, EnvironmentName = body.EnvironmentName.Trim(), EnvironmentKey = body.EnvironmentKey.Trim() };
                s.Environments.Add(environment);
                return Results.Created($"/api/deploycenter/projects/{projectId}/environments/{environment.Id}", environment);
            }
        });

        api.MapPut("projects/{projectId:guid}/environments/{id:guid}", (DeployCenterServerState s, Guid projectId, Guid id, DeployCenterEnvironment body) =>
        {
            lock (s.Gate)
            {
                int index = s.Environments.FindIndex(e => e.Id == id && e.ProjectId == projectId);
                if (index < 0)
                {
                    return Results.NotFound();
                }

                if (ValidateEnvironment(s, projectId, id, body) is { } problem)
                {
                    return problem;
                }

                s.Environments[index] = body with { Id = id, ProjectId = projectId, EnvironmentName = body.EnvironmentName.Trim(), EnvironmentKey = body.EnvironmentKey.Trim() };
                return Results.Ok(s.Environments[index]);
            }
        });

        api.MapDelete("projects/{projectId:guid}/environments/{id:guid}", (DeployCenterServerState s, Guid projectId, Guid id) =>
        {
            lock (s.Gate)
            {
                if (!s.Environments.Any(e => e.Id == id && e.ProjectId == projectId))
                {
                    return Results.NotFound();
                }

                if (s.Pipelines.FirstOrDefault(p => p.TargetEnvironmentId == id) is { } pipeline)
                {
                    return Results.Problem($"The pipeline '{pipeline.Name}' still targets this environment.", statusCode: StatusCodes.Status409Conflict);
                }

                s.Environments.RemoveAll(e => e.Id == id);
                s.Secrets.RemoveAll(x => x.EnvironmentId == id);
                return Results.NoContent();
            }
        });

        api.MapGet("environments/{id:guid}/secrets", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                return s.Environments.Any(e => e.Id == id)
                    ? Results.Ok(s.Secrets.Where(x => x.EnvironmentId == id).OrderBy(x => x.Name)
                        .Select(x => new DeployCenterEnvironmentSecret(x.Name, x.CreatedAt, x.UpdatedAt)).ToList())
                    : Results.NotFound();
            }
        });

        api.MapPut("environments/{id:guid}/secrets/{name}", (DeployCenterServerState s, Guid id, string name, SecretWrite body) =>
        {
            lock (s.Gate)
            {
                if (!s.Environments.Any(e => e.Id == id))
                {
                    return Results.NotFound();
                }

                if (!SecretName.IsMatch(name))
                {
                    return Invalid("Name", "Secret name must be 1-100 letters, digits, '-', '_' or '.'.");
                }

                if (string.IsNullOrEmpty(body.Value))
                {
                    return Invalid("Value", "Secret value must not be empty.");
                }

                var now = DateTimeOffset.UtcNow;
                int index = s.Secrets.FindIndex(x => x.EnvironmentId == id && x.Name == name);
                if (index < 0)
                {
                    s.Secrets.Add(new(id, name, body.Value, now, now));
                }
                else
                {
                    s.Secrets[index] = s.Secrets[index] with { Value = body.Value, UpdatedAt = now };
                }

                return Results.NoContent();
            }
        });

        api.MapDelete("environments/{id:guid}/secrets/{name}", (DeployCenterServerState s, Guid id, string name) =>
        {
            lock (s.Gate)
            {
                return s.Secrets.RemoveAll(x => x.EnvironmentId == id && x.Name == name) > 0 ? Results.NoContent() : Results.NotFound();
            }
        });

        api.MapGet("projects/{projectId:guid}/pipelines", (DeployCenterServerState s, Guid projectId) =>
        {
            lock (s.Gate)
            {
                return s.Projects.Any(p => p.Id == projectId)
                    ? Results.Ok(s.Pipelines.Where(p => p.ProjectId == projectId).ToList())
                    : Results.NotFound();
            }
        });

        api.MapPost("projects/{projectId:guid}/pipelines", (DeployCenterServerState s, Guid projectId, DeployCenterPipeline body) =>
        {
            lock (s.Gate)
            {
                if (!s.Projects.Any(p => p.Id == projectId))
                {
                    return Results.NotFound();
                }

                if (Required(("Name", body.Name), ("Key", body.Key)) is { } problem)
                {
                    return problem;
                }

                if (s.Pipelines.Any(p => p.ProjectId == projectId && string.Equals(p.Key, body.Key.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    return Invalid("Key", $"A pipeline with the key '{body.Key.Trim()}' already exists in this project.");
                }

                if (!s.Environments.Any(e => e.Id == body.TargetEnvironmentId && e.ProjectId == projectId))
                {
                    return Invalid("TargetEnvironmentId", "The target environment is not an environment of this project.");
                }

                var pipeline = body with { Id = Guid.NewGuid(), ProjectId = projectId, Name = body.Name.Trim(), Key = body.Key.Trim() };
                s.Pipelines.Add(pipeline);
                return Results.Created($"/api/deploycenter/pipelines/{pipeline.Id}", pipeline);
            }
        });

        api.MapDelete("projects/{projectId:guid}/pipelines/{id:guid}", (DeployCenterServerState s, Guid projectId, Guid id) =>
        {
            lock (s.Gate)
            {
                if (s.Executions.Any(e => e.PipelineId == id))
                {
                    return Results.Problem("The pipeline has executions and can't be deleted.", statusCode: StatusCodes.Status409Conflict);
                }

                return s.Pipelines.RemoveAll(p => p.Id == id && p.ProjectId == projectId) > 0 ? Results.NoContent() : Results.NotFound();
            }
        });
    }

    /// <summary>Name and key are required, the key unique in the project, and settings valid JSON when given.</summary>
    private static IResult? ValidateEnvironment(DeployCenterServerState s, Guid projectId, Guid? id, DeployCenterEnvironment body)
    {
        if (Required(("EnvironmentName", body.EnvironmentName), ("EnvironmentKey", body.EnvironmentKey)) is { } problem)
        {
            return problem;
        }

        if (s.Environments.Any(e => e.ProjectId == projectId && e.Id != id && string.Equals(e.EnvironmentKey, body.EnvironmentKey.Trim(), StringComparison.OrdinalIgnoreCase)))
        {
            return Invalid("EnvironmentKey", $"An environment with the key '{body.EnvironmentKey.Trim()}' already exists in this project.");
        }

        try
        {
            using var _ = body.SettingsJson is null ? null : JsonDocument.Parse(body.SettingsJson);
            return null;
        }
        catch (JsonException ex)
        {
            return Invalid("SettingsJson", "Settings must be valid JSON: " + ex.Message);
        }
    }

    private sealed record SecretWrite(string? Value);
}
