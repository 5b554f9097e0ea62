// Stand-in for the maker's component enums: the members the module's files name.
namespace BrinoRex.Blazor.Components;

public enum ControlSize { None, Small, Medium, Large, ExtraLarge }

public enum StackOrientation { Vertical, Horizontal }

public enum HorizontalAlignment { Stretch, Center, End }

public enum VerticalAlignment { Center }

public enum ButtonImportance { Primary, Secondary, Subtle }

public enum ButtonAppearance { Transparent, Secondary, Subtle }

public enum MessageIntent { Danger, Error, Warning, Success }

public enum DataGridRowSize { Medium }

public enum DataGridAlign { End }

public enum TypographyVariant { Body, Body1, Caption, Caption1, Label, Subtitle, Title3, Subtitle1, Subtitle2, Body2, Body2Strong }

public enum BadgeAppearance { Filled, Tint, Outline, Ghost, Success, Neutral, Danger, Informative, Warning, Error }

public enum MenuPlacement { Bottom }

public enum MenuAlignment { End }

public enum TextFieldType { Password }
