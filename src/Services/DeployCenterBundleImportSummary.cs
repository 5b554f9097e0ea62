using System;
using System.Collections.Generic;

namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// Summary data returned after a Deploy Center bundle has been imported.
/// </summary>
/// <param name="ProjectId">Imported project id.</param>
/// <param name="Environments">Count of imported environments.</param>
/// <param name="Pipelines">Count of imported pipelines.</param>
/// <param name="Triggers">Count of imported triggers.</param>
/// <param name="Stores">Count of imported stores.</param>
/// <param name="Monitors">Count of imported monitors.</param>
/// <param name="MissingSecrets">Secret names referenced by the bundle but not imported.</param>
public sealed record DeployCenterBundleImportSummary(Guid ProjectId, int Environments, int Pipelines, int Triggers, int Stores, int Monitors, IReadOnlyList<string> MissingSecrets);
