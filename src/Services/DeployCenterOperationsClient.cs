/*
 * Records that carry outcomes of calls to a deploy center service: a reachability flag or success
 * flag, a nullable HTTP status code and optional error text, plus a payload where one applies.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// The last four parameters default to null, so callers may omit them.
/// </summary>
public sealed record DeployCenterHealthProbe(
    bool Reachable,
    System.Net.HttpStatusCode? StatusCode,
    string? Status,
    string? Error,
    string? InstanceId,
    DateTimeOffset? StartedAt,
    string? Version = null,
    string? PublicBaseUrl = null,
    string? AdminBaseUrl = null);

public sealed record DeployCenterDashboardSummaryProbe(
    bool Available,
    System.Net.HttpStatusCode? StatusCode,
    DeployCenterDashboardSummary? Summary,
    string? Error);

public sealed record DeployCenterDashboardSummary(string Status, int Projects, int RecentDeployments, int ServiceMonitors, DateTimeOffset GeneratedAt);

public sealed record DeployCenterApiResult<T>(bool Success, System.Net.HttpStatusCode? StatusCode, T? Value, string? Error)
{
    public static DeployCenterApiResult<T> Ok(T value, System.Net.HttpStatusCode? status) => new(true, status, value, null);
    /// <summary>
    /// Value is default(T); for an unconstrained value type such as int, that is 0 rather than
    /// null, so check Success first.
    /// </summary>
    public static DeployCenterApiResult<T> Fail(System.Net.HttpStatusCode? status, string error) => new(false, status, default, error);
}

public sealed record DeployCenterApiResult(bool Success, System.Net.HttpStatusCode? StatusCode, string? Error);

/// <summary>
/// Errors maps each key to several messages.
/// </summary>
public sealed record DeployCenterYamlImportResult(bool Ok, string Message, IReadOnlyDictionary<string, string[]> Errors);
