/*
 * Holds one immutable snapshot of a runner's CPU, memory and disk readings and when they were
 * collected.
 */
using System;

namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// Record equality compares all seven values, CollectedAt included.
/// </summary>
public sealed record DeployCenterRunnerPerformance(
    DateTimeOffset CollectedAt,
    int ProcessorCount,
    double ProcessCpuPercent,
    long WorkingSetBytes,
    long AvailableMemoryBytes,
    long DiskFreeBytes,
    long DiskTotalBytes);
