// Stand-in for the maker's component enums: the members the module's files name.
namespace BrinoRex.Blazor.Components;

public enum ControlSize { None, Small, Medium, Large, ExtraLarge, XLarge, M }

public enum StackOrientation { Vertical, Horizontal }

public enum HorizontalAlignment { Stretch, Center, End, Right, Left, Fill }

public enum VerticalAlignment { Center }

public enum ButtonImportance { Primary, Secondary, Accent, High, Standard, Subtle, Outline, Medium }

public enum ButtonAppearance { Primary, Transparent, Secondary, Subtle, Outline, Neutral, Ghost, Accent }

public enum MessageIntent { Informational, Danger, Error, Warning, Success }

public enum DataGridRowSize { Medium }

public enum DataGridAlign { End }

public enum TypographyVariant { Body, Body1, BodySmall, BodyHighlight, Caption, Caption1, Label, Subtitle, Subtitle2, Title3, H3, Subtitle1, Body2, Body2Strong, BodyStrong }

public enum BadgeAppearance { Filled, Tint, Outline, Ghost, Soft, Success, Neutral, Danger, Informative, Warning, Error, Brand, Secondary }

public enum MenuPlacement { Bottom }

public enum MenuAlignment { End }

public enum TextFieldType { Password, Number }

public enum BadgeColor { Warning }

public enum SplitterGapSides { Both }

public enum TextAreaResize { Vertical }

public enum ButtonVariant { Primary, Secondary, Subtle, Danger }

public enum IconSize { Small, Medium }

public enum IconKind { Regular }

public enum TooltipPosition { Top, Bottom, Left, Right }

public enum AlertSeverity { Info, Warning, Error }

public enum AlertTone { Danger }

public enum DrawerPosition { End }

public enum DrawerSize { Medium }

public enum SxPageGap { None, Medium }

public enum SxInputType { DateTimeLocal }

/// <summary>What an SxAsyncState shows: a loading ring, an error with a retry, or its content.</summary>
public sealed record SxAsyncStatus(bool IsLoading, string? Error)
{
    public static readonly SxAsyncStatus Loading = new(true, null);
    public static readonly SxAsyncStatus Ready = new(false, null);

    public static SxAsyncStatus Failed(string error) => new(false, error);
}
