/*
 * Starts the app by applying localization from the command-line arguments, building the shared
 * AppSettings, taking optional product names from the tool bundle's settings file and showing the
 * welcome window. Each name override is written to both the settings object and the static
 * Strings, so later windows and localized text use the same name.
 */
using System;
using Thunderbolt5DockChromaCustomerFWU.Core;
using Thunderbolt5DockChromaCustomerFWU.Localization;
using Thunderbolt5DockChromaCustomerFWU.Services;

namespace Thunderbolt5DockChromaCustomerFWU;

public partial class App
{
    protected override void OnStartup(System.Windows.StartupEventArgs e)
    {
        base.OnStartup(e);
        LocalizationBootstrap.ApplyFromArgs(e.Args);
        // Null arguments become an empty array, so StartupArgs is never null.
        var settings = new AppSettings { StartupArgs = e.Args ?? Array.Empty<string>() };
        ApplyProductNameOverride(settings);
        MainWindow = new WelcomeWindow(settings);
        MainWindow.Show();
    }

    private static void ApplyProductNameOverride(AppSettings settings)
    {
        // Any exception while loading or reading the file is swallowed, which leaves both
        // overrides unset and the default names in place.
        try
        {
            var install = SettingIniLoader.Load(settings.ToolBundlePath);
            // Blank or whitespace-only values count as absent, so an empty PRODUCT_NAME entry
            // cannot blank out the name.
            if (install.TryGetValue("PRODUCT_NAME", out var productName) && !string.IsNullOrWhiteSpace(productName))
            {
                settings.ProductNameOverride = productName;
                Strings.ProductNameOverride = productName;
            }

            if (install.TryGetValue("CHINESE_PRODUCT_NAME", out var chineseProductName) && !string.IsNullOrWhiteSpace(chineseProductName))
            {
                settings.ChineseProductNameOverride = chineseProductName;
                Strings.ChineseProductNameOverride = chineseProductName;
            }
        }
        catch
        {
        }
    }
}
