// Stand-in for the maker's component enums: the members the module's files name.
namespace BrinoRex.Blazor.Components;

public enum ControlSize { None, Small, Medium, Large }

public enum StackOrientation { Vertical, Horizontal }

public enum HorizontalAlignment { Stretch, Center, End, Right }

public enum VerticalAlignment { Center }

public enum ButtonImportance { Primary, Secondary }

public enum ButtonAppearance { Transparent, Secondary, Subtle }

public enum MessageIntent { Danger, Error, Warning, Success }

public enum DataGridRowSize { Medium }

public enum DataGridAlign { End }

public enum TypographyVariant { Body, Body1, Caption, Caption1, Label, Subtitle, Subtitle1, Title3 }

public enum BadgeAppearance { Filled, Tint, Outline, Ghost, Success, Neutral, Warning, Danger, Informative, Secondary }

public enum MenuPlacement { Bottom }

public enum MenuAlignment { End }

public enum TextFieldType { Password }

public enum AlertSeverity { Info, Warning }
