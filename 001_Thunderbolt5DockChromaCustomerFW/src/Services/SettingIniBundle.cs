/*
 * Holds what a firmware bundle resolves to: target version, image file name and path, and optional
 * product names.
 */
namespace Thunderbolt5DockChromaCustomerFWU.Services;

public sealed class SettingIniBundle
{
    public string TargetVersion { get; set; }

    public string FirmwareImageFileName { get; set; }

    public string FirmwareImageFullPath { get; set; }

    public string? ProductName { get; set; }

    public string? ChineseProductName { get; set; }
}
