// Stand-in Deploy Center server: the runner fleet, its pipeline access lists, registration tokens and VM runner provisioning.
using System.Security.Cryptography;
using BrinoRex.DeployCenter.Admin.Services;

namespace AdminHost.Server;

public static partial class DeployCenterApi
{
    /// <summary>How long a provisioning run takes here, where no machine is set up.</summary>
    private static readonly TimeSpan ProvisioningRunTime = TimeSpan.FromSeconds(1);

    static partial void MapRunners(RouteGroupBuilder api)
    {
        api.MapGet("runners", (DeployCenterServerState s) =>
        {
            lock (s.Gate)
            {
                return Results.Ok(s.Runners.OrderBy(r => r.Name).ToList());
            }
        });

        api.MapGet("runners/{id:guid}/jobs", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                return s.Runners.FirstOrDefault(r => r.Id == id) is { } runner ? Results.Ok(runner.ActiveJobs) : Results.NotFound();
            }
        });

        api.MapPost("runners/{id:guid}/enable", (DeployCenterServerState s, Guid id) => ChangeRunner(s, id, r => r with { IsEnabled = true }));
        api.MapPost("runners/{id:guid}/disable", (DeployCenterServerState s, Guid id) => ChangeRunner(s, id, r => r with { IsEnabled = false }));

        api.MapPut("runners/{id:guid}/access", (DeployCenterServerState s, Guid id, RunnerAccessWrite body) =>
        {
            lock (s.Gate)
            {
                if (body.AllowedPipelineIds?.Any(p => !s.Pipelines.Any(x => x.Id == p)) == true)
                {
                    return Invalid("AllowedPipelineIds", "The access list names a pipeline that does not exist.");
                }

                return ChangeRunner(s, id, r => r with { AllowedPipelines = body.AllowedPipelineIds?.Distinct().ToList() });
            }
        });

        api.MapDelete("runners/{id:guid}", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                if (s.Runners.FirstOrDefault(r => r.Id == id) is not { } runner)
                {
                    return Results.NotFound();
                }

                if (runner.Kind == "embedded" || runner.ActiveJobs.Count > 0 || (runner.IsOnline && runner.IsEnabled))
                {
                    return Results.Problem("Only an offline or disabled runner without running jobs can be deleted, and never the embedded one.", statusCode: StatusCodes.Status409Conflict);
                }

                s.Runners.Remove(runner);
                return Results.NoContent();
            }
        });

        api.MapGet("runner-tokens", (DeployCenterServerState s, bool includeRevoked = false) =>
        {
            lock (s.Gate)
            {
                return Results.Ok(s.RunnerTokens.Where(t => includeRevoked || t.RevokedAt is null).OrderBy(t => t.CreatedAt).ToList());
            }
        });

        api.MapPost("runner-tokens", (DeployCenterServerState s, RunnerTokenWrite body) =>
        {
            lock (s.Gate)
            {
                if (ValidateToken(s, body) is { } problem)
                {
                    return problem;
                }

                bool provisioner = body.Role == "provisioner";
                var token = new DeployCenterRunnerToken(Guid.NewGuid(), body.Name!.Trim(), body.Role!, DateTimeOffset.UtcNow,
                    provisioner ? null : body.ExpiresAt, null, null,
                    provisioner ? null : body.AllowedPipelineIds, provisioner ? body.AllowedContracts : null, provisioner ? body.AllowedEnvironmentIds : null);
                s.RunnerTokens.Add(token);
                return Results.Created($"/api/deploycenter/runner-tokens/{token.Id}", new DeployCenterRunnerTokenCreated(token, NewTokenValue()));
            }
        });

        api.MapPost("runner-tokens/{id:guid}/revoke", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                int index = s.RunnerTokens.FindIndex(t => t.Id == id);
                if (index < 0)
                {
                    return Results.NotFound();
                }

                s.RunnerTokens[index] = s.RunnerTokens[index] with { RevokedAt = s.RunnerTokens[index].RevokedAt ?? DateTimeOffset.UtcNow };
                return Results.NoContent();
            }
        });

        api.MapGet("runner-provisioning/configuration", (DeployCenterServerState s) =>
        {
            lock (s.Gate)
            {
                return s.RunnerProvisioning is { } configuration ? Results.Ok(configuration) : Results.NotFound();
            }
        });

        api.MapPut("runner-provisioning/configuration", (DeployCenterServerState s, DeployCenterRunnerProvisioningConfiguration body) =>
        {
            lock (s.Gate)
            {
                if (Required(("RemoteProvisionerName", body.RemoteProvisionerName)) is { } problem)
                {
                    return problem;
                }

                if (body.AllowedVmNames.FirstOrDefault(vm => !body.Targets.Any(t => t.VmName == vm)) is { } unknownVm)
                {
                    return Invalid("AllowedVmNames", $"'{unknownVm}' is not the VM of any target.");
                }

                if (InvalidAddress(body.EngineBaseUrl, body.HostBaseUrl) is { } addressProblem)
                {
                    return addressProblem;
                }

                s.RunnerProvisioning = body with { RemoteProvisionerName = body.RemoteProvisionerName.Trim() };
                return Results.Ok(s.RunnerProvisioning);
            }
        });

        api.MapPost("runner-provisioning/plan", (DeployCenterServerState s, DeployCenterRunnerProvisioningRequest body) =>
        {
            lock (s.Gate)
            {
                return ValidateProvisioning(s, body) ?? Results.Ok(new DeployCenterRunnerProvisioningPlan(body.Targets.Select(t =>
                {
                    var platform = s.RunnerProvisioningPlatforms.First(p => p.OperatingSystem == t.OperatingSystem);
                    return new DeployCenterRunnerProvisioningPlanTarget(t.RunnerName!, platform.RuntimeIdentifier, platform.Toolchain,
                    [
                        $"prlctl set {t.VmName} --cpus {t.VmCpuCount} --memsize {t.VmMemoryMiB}",
                        $"prlctl start {t.VmName}",
                        $"prlctl exec {t.VmName} --user {t.GuestUser ?? "default"} curl -fsSL {body.HostBaseUrl.TrimEnd('/')}/runner/{platform.RuntimeIdentifier}/install -o install",
                        $"prlctl exec {t.VmName} --user {t.GuestUser ?? "default"} ./install --engine {body.EngineBaseUrl} --name {t.RunnerName} --slots {t.Slots}"
                            + $" --max-cpu {t.BuildMaxCpu} --pipelines {string.Join(',', t.AllowedPipelineIds ?? [])}" + (body.Reinstall ? " --reinstall" : ""),
                    ]);
                }).ToList()));
            }
        });

        api.MapPost("runner-provisioning/operations", (DeployCenterServerState s, DeployCenterRunnerProvisioningRequest body) =>
        {
            lock (s.Gate)
            {
                if (ValidateProvisioning(s, body) is { } problem)
                {
                    return problem;
                }

                var now = DateTimeOffset.UtcNow;
                var operation = new DeployCenterRunnerProvisioningOperation(Guid.NewGuid(), "Running", now, now, null, null, null);
                s.RunnerProvisioningRuns.Add(new(operation, body));
                return Results.Created($"/api/deploycenter/runner-provisioning/operations/{operation.Id}", operation);
            }
        });

        api.MapGet("runner-provisioning/operations/{id:guid}", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                int index = s.RunnerProvisioningRuns.FindIndex(r => r.Operation.Id == id);
                if (index < 0)
                {
                    return Results.NotFound();
                }

                var run = s.RunnerProvisioningRuns[index];
                if (run.Operation.Status == "Running" && DateTimeOffset.UtcNow - run.Operation.StartedAt >= ProvisioningRunTime)
                {
                    s.RunnerProvisioningRuns[index] = run = run with { Operation = FinishProvisioning(s, run) };
                }

                return Results.Ok(run.Operation);
            }
        });
    }

    /// <summary>Changes a runner and answers it; 404 for an unknown id.</summary>
    private static IResult ChangeRunner(DeployCenterServerState s, Guid id, Func<DeployCenterRunner, DeployCenterRunner> change)
    {
        lock (s.Gate)
        {
            int index = s.Runners.FindIndex(r => r.Id == id);
            if (index < 0)
            {
                return Results.NotFound();
            }

            s.Runners[index] = change(s.Runners[index]);
            return Results.Ok(s.Runners[index]);
        }
    }

    /// <summary>Name and a known role are required; an execution token's expiry lies ahead and its pipelines exist; a provisioner token names contracts and existing environments.</summary>
    private static IResult? ValidateToken(DeployCenterServerState s, RunnerTokenWrite body)
    {
        if (Required(("Name", body.Name), ("Role", body.Role)) is { } problem)
        {
            return problem;
        }

        if (body.Role is not ("execution" or "provisioner"))
        {
            return Invalid("Role", "The role must be 'execution' or 'provisioner'.");
        }

        if (s.RunnerTokens.Any(t => t.RevokedAt is null && string.Equals(t.Name, body.Name!.Trim(), StringComparison.OrdinalIgnoreCase)))
        {
            return Invalid("Name", $"An active token named '{body.Name!.Trim()}' already exists.");
        }

        if (body.Role == "execution")
        {
            if (body.ExpiresAt <= DateTimeOffset.UtcNow)
            {
                return Invalid("ExpiresAt", "The expiry must be in the future.");
            }

            return body.AllowedPipelineIds?.Any(p => !s.Pipelines.Any(x => x.Id == p)) == true
                ? Invalid("AllowedPipelineIds", "The pipeline scope names a pipeline that does not exist.")
                : null;
        }

        if (body.AllowedContracts is not { Count: > 0 })
        {
            return Invalid("AllowedContracts", "A provisioner token needs at least one contract.");
        }

        return body.AllowedEnvironmentIds is not { Count: > 0 } || body.AllowedEnvironmentIds.Any(e => !s.Environments.Any(x => x.Id == e))
            ? Invalid("AllowedEnvironmentIds", "A provisioner token needs existing environments.")
            : null;
    }

    /// <summary>Both addresses are absolute http(s); every target's VM is allowed by the saved topology, its OS known and its scope set.</summary>
    private static IResult? ValidateProvisioning(DeployCenterServerState s, DeployCenterRunnerProvisioningRequest body)
    {
        if ((Required(("EngineBaseUrl", body.EngineBaseUrl), ("HostBaseUrl", body.HostBaseUrl)) ?? InvalidAddress(body.EngineBaseUrl, body.HostBaseUrl)) is { } problem)
        {
            return problem;
        }

        if (body.Targets.Count == 0)
        {
            return Invalid("Targets", "Choose at least one target.");
        }

        foreach (var target in body.Targets)
        {
            if (s.RunnerProvisioning?.AllowedVmNames.Contains(target.VmName) != true)
            {
                return Invalid("Targets", $"The VM '{target.VmName}' of runner '{target.RunnerName}' is not allowed by the saved topology.");
            }

            if (!s.RunnerProvisioningPlatforms.Any(p => p.OperatingSystem == target.OperatingSystem))
            {
                return Invalid("Targets", $"Runner '{target.RunnerName}' has an operating system that cannot be provisioned: '{target.OperatingSystem}'.");
            }

            if (target.AllowedPipelineIds is not { Count: > 0 })
            {
                return Invalid("Targets", $"Runner '{target.RunnerName}' needs a pipeline scope.");
            }
        }

        return null;
    }

    /// <summary>Ends a run: a registration token per target and a per-target result.</summary>
    private static DeployCenterRunnerProvisioningOperation FinishProvisioning(DeployCenterServerState s, DeployCenterServerState.ProvisioningRun run)
    {
        var now = DateTimeOffset.UtcNow;
        var expiresAt = now.AddDays(1);
        var audits = run.Request.Targets.Select(target =>
        {
            var token = new DeployCenterRunnerToken(Guid.NewGuid(), $"{target.RunnerName} (provisioned)", "execution", now, expiresAt, now, null,
                target.AllowedPipelineIds, null, null);
            s.RunnerTokens.Add(token);
            string value = NewTokenValue();
            return new DeployCenterRunnerProvisioningTokenAudit(token.Name, value[^4..], expiresAt);
        }).ToList();
        var targets = run.Request.Targets.Select(t =>
            new DeployCenterRunnerProvisioningTargetResult(t.RunnerName!, t.VmName!, "Registered", true, $"Registered from VM '{t.VmName}'.", null)).ToList();
        var result = new DeployCenterRunnerProvisioningRunResult(run.Request.EngineBaseUrl, run.Request.HostBaseUrl, expiresAt, audits, targets);
        return run.Operation with { Status = "Succeeded", FinishedAt = now, Result = result };
    }

    /// <summary>A validation problem on the first address given that is not an absolute http(s) one; blank ones pass.</summary>
    private static IResult? InvalidAddress(string engineBaseUrl, string hostBaseUrl)
        => new[] { ("EngineBaseUrl", engineBaseUrl), ("HostBaseUrl", hostBaseUrl) }
            .Where(a => a.Item2.Length > 0 && !(Uri.TryCreate(a.Item2, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https"))
            .Select(a => Invalid(a.Item1, "Enter an absolute http(s) address.")).FirstOrDefault();

    private static string NewTokenValue() => "dcrt_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    private sealed record RunnerAccessWrite(List<Guid>? AllowedPipelineIds);

    private sealed record RunnerTokenWrite(string? Name, string? Role, DateTimeOffset? ExpiresAt,
        List<Guid>? AllowedPipelineIds, List<string>? AllowedContracts, List<Guid>? AllowedEnvironmentIds);
}
