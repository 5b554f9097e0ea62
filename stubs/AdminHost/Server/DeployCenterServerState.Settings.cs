// Stand-in Deploy Center server: what the settings page reads and changes besides the projects:
// the server's own identity for its health answer, and the notification channels with their secrets.
using BrinoRex.DeployCenter.Admin.Services;

namespace AdminHost.Server;

public sealed partial class DeployCenterServerState
{
    /// <summary>This server instance, as its health answer names it.</summary>
    public string InstanceId { get; } = Guid.NewGuid().ToString("N");

    /// <summary>When this server instance started.</summary>
    public DateTimeOffset StartedAt { get; } = DateTimeOffset.UtcNow;

    public List<DeployCenterNotificationChannel> NotificationChannels { get; set; } = [];

    /// <summary>Channel secrets with their values, which no endpoint returns.</summary>
    public List<StoredChannelSecret> NotificationChannelSecrets { get; set; } = [];

    /// <summary>A channel's secret (SMTP password or bearer token) as the server keeps it.</summary>
    public sealed record StoredChannelSecret(Guid ChannelId, string Value);
}
