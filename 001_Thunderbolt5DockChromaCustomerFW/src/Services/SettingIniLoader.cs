using System;
using System.Collections.Generic;
using System.IO;

namespace Thunderbolt5DockChromaCustomerFWU.Services;

/// <summary>
/// Reads the bundle's setting.ini: one KEY=value per line. TBT is the target Thunderbolt version
/// and TBTF the firmware image's file name in the bundle folder, as for the utility.
/// </summary>
public static class SettingIniLoader
{
    private const string FileName = "setting.ini";

    /// <summary>
    /// Throws FileNotFoundException when the bundle has no setting.ini.
    /// </summary>
    public static Dictionary<string, string> Load(string bundlePath)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var line in File.ReadAllLines(Path.Combine(bundlePath, FileName)))
        {
            var separator = line.IndexOf('=');
            if (separator > 0)
            {
                values[line[..separator].Trim()] = line[(separator + 1)..].Trim();
            }
        }

        return values;
    }

    public static SettingIniBundle ResolveBundle(string bundlePath)
    {
        var values = Load(bundlePath);
        var imageFileName = Required(values, "TBTF");
        var imagePath = Path.Combine(bundlePath, imageFileName);
        if (!File.Exists(imagePath))
        {
            throw new FileNotFoundException($"The firmware image {imageFileName} named in {FileName} was not found in {bundlePath}.", imagePath);
        }

        return new SettingIniBundle
        {
            TargetVersion = Required(values, "TBT"),
            FirmwareImageFileName = imageFileName,
            FirmwareImageFullPath = imagePath,
            ProductName = values.GetValueOrDefault("PRODUCT_NAME"),
            ChineseProductName = values.GetValueOrDefault("CHINESE_PRODUCT_NAME")
        };
    }

    private static string Required(Dictionary<string, string> values, string key)
    {
        return values.TryGetValue(key, out var value) && value.Length > 0
            ? value
            : throw new InvalidDataException($"{FileName} has no value for {key}.");
    }
}
