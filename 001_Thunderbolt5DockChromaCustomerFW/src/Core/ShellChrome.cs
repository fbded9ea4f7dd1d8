using Thunderbolt5DockChromaCustomerFWU.Localization;

namespace Thunderbolt5DockChromaCustomerFWU.Core;

public static class ShellChrome
{
    /// <summary>
    /// The borderless windows draw their own title bar; it shows the window title.
    /// </summary>
    public static string TitleRibbon => Strings.WindowTitle;
}
