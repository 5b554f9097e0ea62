// Stand-in helper: maps the component enums onto the stand-in stylesheet (wwwroot/sx.css).
namespace BrinoRex.Blazor.Components;

internal static class SxCss
{
    /// <summary>A CSS length for a gap or padding size.</summary>
    public static string Space(ControlSize size) => size switch
    {
        ControlSize.None => "0",
        ControlSize.Small => "var(--sx-spacing-s)",
        ControlSize.Medium => "var(--sx-spacing-m)",
        _ => "var(--sx-spacing-l)",
    };

    /// <summary>A class-name suffix for an enum member.</summary>
    public static string Name(Enum value) => value.ToString().ToLowerInvariant();

    /// <summary>A time as people say it relative to now: "just now", "5 min ago", "in 3 days".</summary>
    public static string Relative(DateTimeOffset value)
    {
        TimeSpan age = DateTimeOffset.UtcNow - value;
        TimeSpan span = age.Duration();
        string amount = span.TotalMinutes < 1 ? "" : span.TotalHours < 1 ? $"{(int)span.TotalMinutes} min"
            : span.TotalDays < 2 ? $"{(int)span.TotalHours} h" : $"{(int)span.TotalDays} days";
        return amount.Length == 0 ? "just now" : age > TimeSpan.Zero ? amount + " ago" : "in " + amount;
    }
}
