/*
 * Immutable positional record holding a monitor's settings alongside the outcome of its most
 * recent check.
 */
namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// The check time, latency and uptime fields are nullable, so any of them may be absent.
/// </summary>
public sealed record DeployCenterMonitor(
    Guid Id,
    string Name,
    bool IsEnabled,
    string ProbesJson,
    string LastStatus,
    DateTimeOffset? LastCheckedAt,
    string LastSummary,
    string LastDetails,
    int? LastLatencyMs,
    long? LastUptimeSeconds,
    DateTimeOffset CreatedAt,
    DateTimeOffset UpdatedAt);
