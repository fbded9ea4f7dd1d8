/*
 * Serves the wizard's texts as properties computed on every read, so a UI culture set by
 * LocalizationBootstrap before a window reads them changes what it shows. Pick chooses the English
 * or Chinese text from the current UI culture. Named does the same and then fills the {0}
 * placeholder with the product name for that language, taking the static override when it is set
 * and the built-in default when it is null. The overrides are shared static state, so setting one
 * changes every later read of a Named text.
 */
using System.Globalization;

namespace Thunderbolt5DockChromaCustomerFWU.Localization;

/// <summary>
/// The wizard's texts in English, or in Chinese under a Chinese UI culture, read anew on each use.
/// Texts that name the product take the override for their language, else the default name.
/// </summary>
public static class Strings
{
    private const string DefaultProductName = "Ixtelin Thunderbolt 5 Dock Chroma";
    private const string DefaultChineseProductName = "Ixtelin 雷电 5 幻彩扩展坞";

    /// <summary>
    /// Used only by Named texts under a non-Chinese culture; null falls back to DefaultProductName.
    /// </summary>
    public static string? ProductNameOverride { get; set; }

    /// <summary>
    /// Used only by Named texts under a Chinese culture; null falls back to
    /// DefaultChineseProductName.
    /// </summary>
    public static string? ChineseProductNameOverride { get; set; }

    public static string WindowTitle => Named("{0} Firmware Update", "{0} 固件更新");

    public static string GuideBody => Named(
        "This wizard updates the firmware of your {0}. Keep the dock connected to its power adapter and to this computer until the update is complete.",
        "本向导将更新您的 {0} 的固件。更新完成前，请保持扩展坞连接电源适配器和本电脑。");

    public static string Cancel => Pick("Cancel", "取消");

    public static string Next => Pick("Next", "下一步");

    public static string Chrome_Close_AccessibleName => Pick("Close", "关闭");

    public static string PrepareStep1 => Named("1. Connect the {0} to its power adapter.", "1. 将 {0} 连接到电源适配器。");

    public static string PrepareStep2 => Pick(
        "2. Connect the dock to this computer with the Thunderbolt cable.",
        "2. 使用雷电线缆将扩展坞连接到本电脑。");

    public static string Update => Pick("Update", "更新");

    public static string UpdateRequired => Pick("A firmware update is available for your dock.", "您的扩展坞有可用的固件更新。");

    public static string AlreadyLatest => Pick("Your dock already has the latest firmware.", "您的扩展坞已是最新固件。");

    /// <summary>
    /// Unlike Named texts, this one keeps its {0} for the caller's string.Format, e.g. "45.00"
    /// gives "Dock firmware version: 45.00".
    /// </summary>
    public static string DeviceVersionFormat => Pick("Dock firmware version: {0}", "扩展坞固件版本：{0}");

    public static string LatestVersionFormat => Pick("Latest firmware version: {0}", "最新固件版本：{0}");

    public static string Updating => Pick("Updating...", "正在更新...");

    public static string UpdatingDetail => Pick(
        "Do not disconnect the dock or its power adapter during the update.",
        "更新期间请勿断开扩展坞或其电源适配器。");

    public static string CompleteResult => Pick("Update complete", "更新完成");

    public static string CompleteSubtitle => Named("The firmware of your {0} was updated.", "您的 {0} 的固件已更新。");

    public static string Complete_LaunchSynapseOnExit => Pick("Launch Ixtelin Synapse on exit", "退出时启动 Ixtelin Synapse");

    public static string StartAgain => Pick("Start again", "重新开始");

    public static string Exit => Pick("Exit", "退出");

    public static string UpdateFailedTitle => Pick("Update failed", "更新失败");

    public static string FailedMessage => Named(
        "The firmware of your {0} could not be updated. Check the dock's connections and try again.",
        "您的 {0} 的固件未能更新。请检查扩展坞的连接后重试。");

    public static string Retry => Pick("Retry", "重试");

    /// <summary>
    /// Checks only the two-letter language, so zh-CN, zh-TW and zh-HK all get Chinese; every other
    /// culture, including the invariant one, gets English.
    /// </summary>
    private static bool IsChinese => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh";

    private static string Pick(string english, string chinese) => IsChinese ? chinese : english;

    private static string Named(string english, string chinese)
    {
        // Both the override and the template follow the same IsChinese test, so the English name
        // never lands in a Chinese sentence.
        var productName = IsChinese
            ? ChineseProductNameOverride ?? DefaultChineseProductName
            : ProductNameOverride ?? DefaultProductName;
        return string.Format(Pick(english, chinese), productName);
    }
}
