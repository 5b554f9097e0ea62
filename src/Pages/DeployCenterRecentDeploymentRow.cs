/*
 * Immutable record holding one execution's pipeline name, status, trigger details, note and
 * creation time.
 */
using System;

namespace BrinoRex.DeployCenter.Admin.Pages;

public sealed record DeployCenterRecentDeploymentRow(Guid ExecutionId, string PipelineName, string Status, string TriggeredBy, string TriggerKind, string Note, DateTimeOffset CreatedAt);
