namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>Icon names of the runners page; each member is named after its icon.</summary>
public static class DeployCenterIcons
{
    public const string Dismiss = nameof(Dismiss);
    public const string Pause = nameof(Pause);
    public const string Play = nameof(Play);
    public const string Delete = nameof(Delete);
    public const string Add = nameof(Add);
    public const string Unlink = nameof(Unlink);
    public const string Copy = nameof(Copy);
    public const string Gauge = nameof(Gauge);
    public const string Memory = nameof(Memory);
    public const string Database = nameof(Database);
    public const string Warning = nameof(Warning);
}
