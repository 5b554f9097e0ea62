// Stand-in for the maker's component enums: the members the module's files name.
namespace BrinoRex.Blazor.Components;

public enum ControlSize { None, Small, Medium, Large, XLarge, M }

public enum StackOrientation { Vertical, Horizontal }

public enum HorizontalAlignment { Stretch, Center, End, Left, Fill }

public enum VerticalAlignment { Center }

public enum ButtonImportance { Primary, Secondary, Outline, Medium, Subtle }

public enum ButtonAppearance { Transparent, Secondary, Subtle, Outline }

public enum MessageIntent { Danger, Error, Warning, Success }

public enum DataGridRowSize { Medium }

public enum DataGridAlign { End }

public enum TypographyVariant { Body, Body1, Caption, Caption1, Label, Subtitle, Title3, Body2, BodyStrong, Subtitle1, Subtitle2 }

public enum BadgeAppearance { Filled, Tint, Outline, Ghost, Success, Neutral, Danger, Informative, Warning, Brand }

public enum MenuPlacement { Bottom }

public enum MenuAlignment { End }

public enum TextFieldType { Password, Number }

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
