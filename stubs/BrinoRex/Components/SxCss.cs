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
}
