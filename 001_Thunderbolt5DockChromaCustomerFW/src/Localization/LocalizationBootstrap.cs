using System;
using System.Globalization;
using System.Linq;

namespace Thunderbolt5DockChromaCustomerFWU.Localization;

public static class LocalizationBootstrap
{
    private const string LanguageArgument = "--lang=";

    /// <summary>
    /// "--lang=zh-CN" (any culture name) sets the UI culture of every thread; without it the
    /// system's stays.
    /// </summary>
    public static void ApplyFromArgs(string[]? args)
    {
        var language = args?.LastOrDefault(arg => arg.StartsWith(LanguageArgument, StringComparison.OrdinalIgnoreCase));
        if (language is null)
        {
            return;
        }

        var culture = CultureInfo.GetCultureInfo(language[LanguageArgument.Length..]);
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentUICulture = culture;
    }
}
