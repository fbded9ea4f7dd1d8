using System;

namespace Thunderbolt5DockChromaCustomerFWU.Core;

/// <summary>
/// One object per run, handed from window to window; the prepare step fills in the versions and
/// the last error.
/// </summary>
public sealed class AppSettings
{
    public string[] StartupArgs { get; set; } = Array.Empty<string>();

    /// <summary>
    /// The folder holding setting.ini, the device tools and the firmware image: the folder of the
    /// executable.
    /// </summary>
    public string ToolBundlePath { get; } = AppContext.BaseDirectory;

    public string? ProductNameOverride { get; set; }

    public string? ChineseProductNameOverride { get; set; }

    public string? CurrentThunderboltVersion { get; set; }

    public string? TargetThunderboltVersion { get; set; }

    public string? LastUpgradeError { get; set; }
}
