// Stand-in Deploy Center server: store publishing accounts, write-only store credentials, store apps,
// their releases and store jobs. No app store is reached from here: a job checks the account's
// credentials and reads what the store would answer from the seed data's store catalog; nothing is published.
using BrinoRex.DeployCenter.Admin.Services;
using static AdminHost.Server.DeployCenterServerState;

namespace AdminHost.Server;

public static partial class DeployCenterApi
{
    private static readonly string[] StorePlatforms = ["AppleAppStore", "GooglePlay", "MicrosoftStore"];
    private static readonly string[] StoreJobTypes = ["TestConnection", "SyncApps", "SyncReleaseStatus"];

    static partial void MapStores(RouteGroupBuilder api)
    {
        api.MapGet("stores/accounts", (DeployCenterServerState s) =>
        {
            lock (s.Gate)
            {
                return Results.Ok(s.StoreAccounts.ToList());
            }
        });

        api.MapGet("stores/accounts/{id:guid}", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                return s.StoreAccounts.FirstOrDefault(a => a.Id == id) is { } account
                    ? Results.Ok(new DeployCenterStoreAccountDetails(account, CredentialsStatus(s, id)))
                    : Results.NotFound();
            }
        });

        api.MapPost("stores/accounts", (DeployCenterServerState s, StoreAccountWrite body) =>
        {
            lock (s.Gate)
            {
                if (ValidateStoreAccount(s, body) is { } problem)
                {
                    return problem;
                }

                if (StorePlatforms.FirstOrDefault(p => p == body.Platform) is not { } platform)
                {
                    return Invalid("Platform", $"Platform must be one of: {string.Join(", ", StorePlatforms)}.");
                }

                var now = DateTimeOffset.UtcNow;
                var account = new DeployCenterStoreAccount(Guid.NewGuid(), platform, body.Name!.Trim(), body.AllowedProjectIds ?? [], now, now, null, null);
                s.StoreAccounts.Add(account);
                return Results.Created($"/api/deploycenter/stores/accounts/{account.Id}", account);
            }
        });

        api.MapPut("stores/accounts/{id:guid}", (DeployCenterServerState s, Guid id, StoreAccountWrite body) =>
        {
            lock (s.Gate)
            {
                int index = s.StoreAccounts.FindIndex(a => a.Id == id);
                if (index < 0)
                {
                    return Results.NotFound();
                }

                if (ValidateStoreAccount(s, body) is { } problem)
                {
                    return problem;
                }

                s.StoreAccounts[index] = s.StoreAccounts[index] with
                {
                    Name = body.Name!.Trim(), AllowedProjectIds = body.AllowedProjectIds ?? [], UpdatedAt = DateTimeOffset.UtcNow,
                };
                return Results.Ok(s.StoreAccounts[index]);
            }
        });

        api.MapDelete("stores/accounts/{id:guid}", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                if (s.StoreAccounts.RemoveAll(a => a.Id == id) == 0)
                {
                    return Results.NotFound();
                }

                var appIds = s.StoreApps.Where(a => a.StoreAccountId == id).Select(a => a.Id).ToHashSet();
                s.StoreReleases.RemoveAll(r => appIds.Contains(r.StoreAppId));
                s.StoreApps.RemoveAll(a => a.StoreAccountId == id);
                s.StoreJobs.RemoveAll(j => j.StoreAccountId == id);
                s.StoreCredentials.RemoveAll(c => c.AccountId == id);
                return Results.NoContent();
            }
        });

        api.MapPut("stores/accounts/{id:guid}/credentials", (DeployCenterServerState s, Guid id, DeployCenterStoreCredentialsWrite body) =>
        {
            lock (s.Gate)
            {
                if (!s.StoreAccounts.Any(a => a.Id == id))
                {
                    return Results.NotFound();
                }

                var old = s.StoreCredentials.FirstOrDefault(c => c.AccountId == id)?.Values
                    ?? new DeployCenterStoreCredentialsWrite(null, null, null, null, null, null, null);
                var values = new DeployCenterStoreCredentialsWrite(
                    Keep(old.AppleIssuerId, body.AppleIssuerId), Keep(old.AppleKeyId, body.AppleKeyId), Keep(old.ApplePrivateKeyPem, body.ApplePrivateKeyPem),
                    Keep(old.GoogleServiceAccountJson, body.GoogleServiceAccountJson),
                    Keep(old.MicrosoftTenantId, body.MicrosoftTenantId), Keep(old.MicrosoftClientId, body.MicrosoftClientId), Keep(old.MicrosoftClientSecret, body.MicrosoftClientSecret));
                s.StoreCredentials.RemoveAll(c => c.AccountId == id);
                s.StoreCredentials.Add(new StoredStoreCredentials(id, values));
                return Results.Ok(CredentialsStatus(s, id));
            }
        });

        api.MapGet("stores/accounts/{id:guid}/apps", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                return s.StoreAccounts.Any(a => a.Id == id)
                    ? Results.Ok(s.StoreApps.Where(a => a.StoreAccountId == id).OrderBy(a => a.DisplayName).ToList())
                    : Results.NotFound();
            }
        });

        api.MapPost("stores/accounts/{id:guid}/apps", (DeployCenterServerState s, Guid id, StoreAppWrite body) =>
        {
            lock (s.Gate)
            {
                if (!s.StoreAccounts.Any(a => a.Id == id))
                {
                    return Results.NotFound();
                }

                if (Required(("ExternalAppId", body.ExternalAppId), ("DisplayName", body.DisplayName)) is { } problem)
                {
                    return problem;
                }

                if (s.StoreApps.Any(a => a.StoreAccountId == id && string.Equals(a.ExternalAppId, body.ExternalAppId!.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    return Invalid("ExternalAppId", $"The app '{body.ExternalAppId!.Trim()}' is already registered on this account.");
                }

                var app = new DeployCenterStoreApp(Guid.NewGuid(), id, body.ProjectId, body.ExternalAppId!.Trim(), body.DisplayName!.Trim(), true, null, null);
                s.StoreApps.Add(app);
                return Results.Created($"/api/deploycenter/stores/apps/{app.Id}", app);
            }
        });

        api.MapGet("stores/apps/{id:guid}/releases", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                return s.StoreApps.Any(a => a.Id == id)
                    ? Results.Ok(s.StoreReleases.Where(r => r.StoreAppId == id).OrderByDescending(r => r.SubmittedAt).ToList())
                    : Results.NotFound();
            }
        });

        api.MapGet("stores/accounts/{id:guid}/jobs", (DeployCenterServerState s, Guid id, int limit = 50) =>
        {
            lock (s.Gate)
            {
                return s.StoreAccounts.Any(a => a.Id == id)
                    ? Results.Ok(s.StoreJobs.Where(j => j.StoreAccountId == id).OrderByDescending(j => j.CreatedAt).Take(limit).ToList())
                    : Results.NotFound();
            }
        });

        api.MapPost("stores/accounts/{id:guid}/jobs", (DeployCenterServerState s, Guid id, StoreJobWrite body) =>
        {
            lock (s.Gate)
            {
                if (s.StoreAccounts.FirstOrDefault(a => a.Id == id) is not { } account)
                {
                    return Results.NotFound();
                }

                if (StoreJobTypes.FirstOrDefault(t => string.Equals(t, body.Type, StringComparison.OrdinalIgnoreCase)) is not { } type)
                {
                    return Invalid("Type", $"Type must be one of: {string.Join(", ", StoreJobTypes)}.");
                }

                if (type == "SyncApps" && account.Platform == "GooglePlay")
                {
                    return Invalid("Type", "Google Play does not list apps; register them manually.");
                }

                DeployCenterStoreApp? app = s.StoreApps.FirstOrDefault(a => a.Id == body.StoreAppId && a.StoreAccountId == id);
                if (type == "SyncReleaseStatus" && app is null)
                {
                    return Invalid("StoreAppId", "SyncReleaseStatus needs a store app of this account.");
                }

                var startedAt = DateTimeOffset.UtcNow;
                string? error = RunStoreJob(s, account, type, app, startedAt, out string? result);
                var job = new DeployCenterStoreJob(Guid.NewGuid(), type, error is null ? "Succeeded" : "Failed", id, app?.Id,
                    startedAt, startedAt, 1, startedAt, DateTimeOffset.UtcNow, result, error);
                s.StoreJobs.Add(job);
                return Results.Created($"/api/deploycenter/stores/jobs/{job.Id}", job);
            }
        });
    }

    /// <summary>Name is required and every allowed project must exist.</summary>
    private static IResult? ValidateStoreAccount(DeployCenterServerState s, StoreAccountWrite body)
    {
        if (Required(("Name", body.Name)) is { } problem)
        {
            return problem;
        }

        return body.AllowedProjectIds?.Where(id => !s.Projects.Any(p => p.Id == id)).Select(id => (Guid?)id).FirstOrDefault() is { } unknown
            ? Invalid("AllowedProjectIds", $"The project {unknown} does not exist.")
            : null;
    }

    /// <summary>A null write keeps the stored value; an empty one clears it.</summary>
    private static string? Keep(string? stored, string? written) => written ?? stored;

    private static bool IsSet(string? value) => !string.IsNullOrWhiteSpace(value);

    private static DeployCenterStoreCredentialsWrite? StoredCredentials(DeployCenterServerState s, Guid accountId)
        => s.StoreCredentials.FirstOrDefault(c => c.AccountId == accountId)?.Values;

    /// <summary>Which credentials are set; never their values.</summary>
    private static DeployCenterStoreCredentialsStatus CredentialsStatus(DeployCenterServerState s, Guid accountId)
    {
        var c = StoredCredentials(s, accountId);
        return new DeployCenterStoreCredentialsStatus(
            IsSet(c?.AppleIssuerId), IsSet(c?.AppleKeyId), IsSet(c?.ApplePrivateKeyPem), IsSet(c?.GoogleServiceAccountJson),
            IsSet(c?.MicrosoftTenantId), IsSet(c?.MicrosoftClientId), IsSet(c?.MicrosoftClientSecret));
    }

    /// <summary>The credentials the account's platform needs that are not set.</summary>
    private static List<string> MissingCredentials(DeployCenterServerState s, DeployCenterStoreAccount account)
    {
        var c = StoredCredentials(s, account.Id);
        (string Name, string? Value)[] needed = account.Platform switch
        {
            "AppleAppStore" => [("issuer id", c?.AppleIssuerId), ("key id", c?.AppleKeyId), ("private key", c?.ApplePrivateKeyPem)],
            "GooglePlay" => [("service account JSON", c?.GoogleServiceAccountJson)],
            _ => [("tenant id", c?.MicrosoftTenantId), ("client id", c?.MicrosoftClientId), ("client secret", c?.MicrosoftClientSecret)],
        };
        return needed.Where(n => !IsSet(n.Value)).Select(n => n.Name).ToList();
    }

    /// <summary>
    /// Runs a store job at once: every job needs the platform's credentials; the apps and releases a
    /// sync reads come from the store catalog. Returns the error of a failed job, else null with the result.
    /// </summary>
    private static string? RunStoreJob(DeployCenterServerState s, DeployCenterStoreAccount account, string type, DeployCenterStoreApp? app, DateTimeOffset now, out string? result)
    {
        result = null;
        List<string> missing = MissingCredentials(s, account);
        string? error = missing.Count > 0 ? $"Missing {account.Platform} credentials: {string.Join(", ", missing)}." : null;
        var catalog = s.StoreCatalog.Where(c => c.Platform == account.Platform).ToList();
        if (type == "SyncReleaseStatus")
        {
            var entry = catalog.FirstOrDefault(c => string.Equals(c.ExternalAppId, app!.ExternalAppId, StringComparison.OrdinalIgnoreCase));
            error ??= entry is null ? $"The store does not list the app '{app!.ExternalAppId}'." : null;
            if (error is null)
            {
                s.StoreReleases.RemoveAll(r => r.StoreAppId == app!.Id);
                s.StoreReleases.AddRange(entry!.Releases.Select(r => r with { Id = Guid.NewGuid(), StoreAppId = app!.Id }));
                result = $"{entry.Releases.Count} release(s) read from the store; nothing was published.";
            }

            int index = s.StoreApps.FindIndex(a => a.Id == app!.Id);
            s.StoreApps[index] = s.StoreApps[index] with { LastSyncAt = error is null ? now : s.StoreApps[index].LastSyncAt, LastSyncError = error };
            return error;
        }

        if (type == "SyncApps")
        {
            if (error is null)
            {
                var known = catalog.Where(c => s.StoreApps.Any(a => a.StoreAccountId == account.Id && string.Equals(a.ExternalAppId, c.ExternalAppId, StringComparison.OrdinalIgnoreCase))).ToList();
                s.StoreApps.AddRange(catalog.Except(known).Select(c => new DeployCenterStoreApp(
                    Guid.NewGuid(), account.Id, account.AllowedProjectIds.Count == 1 ? account.AllowedProjectIds[0] : null, c.ExternalAppId, c.DisplayName, true, now, null)));
                result = $"The store lists {catalog.Count} app(s); {catalog.Count - known.Count} new.";
            }

            int index = s.StoreAccounts.FindIndex(a => a.Id == account.Id);
            s.StoreAccounts[index] = account with { LastSyncAt = error is null ? now : account.LastSyncAt, LastSyncError = error };
            return error;
        }

        result = error is null ? $"All {account.Platform} credentials are set (stand-in: no store was contacted)." : null;
        return error;
    }

    private sealed record StoreAccountWrite(string? Platform, string? Name, List<Guid>? AllowedProjectIds);

    private sealed record StoreAppWrite(string? ExternalAppId, string? DisplayName, Guid? ProjectId);

    private sealed record StoreJobWrite(string? Type, Guid? StoreAppId);
}
