// Stand-in Deploy Center server: its whole state, in memory, first read from the seed data file.
using System.Text.Json;
using BrinoRex.DeployCenter.Admin.Services;

namespace AdminHost.Server;

/// <summary>
/// What the stand-in server keeps; every endpoint reads and changes it under <see cref="Gate"/>.
/// Each area's collections stand in a part of their own (<c>DeployCenterServerState.Area.cs</c>).
/// </summary>
public sealed partial class DeployCenterServerState
{
    /// <summary>The JSON shape of the API and of the seed file.</summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>Serializes every read and change.</summary>
    public object Gate { get; } = new();

    public List<DeployCenterProject> Projects { get; set; } = [];
    public List<DeployCenterEnvironment> Environments { get; set; } = [];
    public List<DeployCenterPipeline> Pipelines { get; set; } = [];

    public List<DeployCenterExecution> Executions { get; set; } = [];
    public List<DeployCenterMonitor> Monitors { get; set; } = [];
    public List<DeployCenterStepTemplate> StepTemplates { get; set; } = [];
    public List<DeployCenterStepTemplateVersion> StepTemplateVersions { get; set; } = [];

    /// <summary>Environment secrets with their values, which no endpoint returns.</summary>
    public List<StoredSecret> Secrets { get; set; } = [];

    /// <summary>An environment secret as the server keeps it.</summary>
    public sealed record StoredSecret(Guid EnvironmentId, string Name, string Value, DateTimeOffset CreatedAt, DateTimeOffset UpdatedAt);

    /// <summary>Reads the seed data file.</summary>
    public static DeployCenterServerState Load(string path)
        => JsonSerializer.Deserialize<DeployCenterServerState>(File.ReadAllText(path), Json) ?? new();
}
