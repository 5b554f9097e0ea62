// Stand-in for the maker's component enums: the members the module's files name.
namespace BrinoRex.Blazor.Components;

public enum ControlSize { None, Small, Medium, Large, ExtraLarge }

public enum StackOrientation { Vertical, Horizontal }

public enum HorizontalAlignment { Stretch, Center, End, Right }

public enum VerticalAlignment { Center }

public enum ButtonImportance { Primary, Secondary, Accent, High, Standard, Subtle }

public enum ButtonAppearance { Primary, Transparent, Secondary, Subtle, Outline, Neutral, Ghost, Accent }

public enum MessageIntent { Informational, Danger, Error, Warning, Success }

public enum DataGridRowSize { Medium }

public enum DataGridAlign { End }

public enum TypographyVariant { Body, Body1, BodySmall, BodyHighlight, Caption, Caption1, Label, Subtitle, Subtitle2, Title3, H3, Subtitle1, Body2, Body2Strong }

public enum BadgeAppearance { Filled, Tint, Outline, Ghost, Soft, Success, Neutral, Danger, Informative, Warning, Error }

public enum MenuPlacement { Bottom }

public enum MenuAlignment { End }

public enum TextFieldType { Password }

public enum BadgeColor { Warning }

public enum SplitterGapSides { Both }

public enum TextAreaResize { Vertical }
