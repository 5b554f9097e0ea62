/*
 * Immutable record pairing a job key and final flag with that job's read-only artifact list.
 */
using System.Collections.Generic;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

public sealed record DeployCenterArtifactGroup(string JobKey, bool IsFinal, IReadOnlyList<DeployCenterArtifact> Items);
