namespace BrinoRex.DeployCenter.Admin.Components;

/// <summary>
/// Eine Knoten-Zeile des <see cref="DcJobGraph"/>: Anzeigedaten eines
/// Knotens und die Keys der Knoten, von denen er abhaengt
/// (<see cref="DependsOn"/>).
/// <paramref name="Warning"/> markiert den Knoten als Warnung.
/// </summary>
public sealed record DcJobGraphNode(
    string Key,
    string Label,
    string? SubLabel,
    IReadOnlyList<string> DependsOn,
    string? Status = null,
    string? BadgeText = null,
    bool Warning = false);
