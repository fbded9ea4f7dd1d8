/*
 * Runs the Core and Services code against a temporary copy of the built bundle folder, so a test
 * can delete or rewrite files without touching the others. SetDock writes or removes
 * dock-version.txt in that copy, and the tests expect the dock reads and updates to follow it.
 * Strings and LocalizationBootstrap keep their state in statics and culture settings that last for
 * the whole process, so Dispose puts those back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Thunderbolt5DockChromaCustomerFWU.Core;
using Thunderbolt5DockChromaCustomerFWU.Localization;
using Thunderbolt5DockChromaCustomerFWU.Services;
using Xunit;

namespace Thunderbolt5DockChromaCustomerFWU.Tests;

/// <summary>
/// Each test gets a bundle folder as the wizard ships it: setting.ini beside the device tools and
/// the image, here the stand-ins from stubs/.
/// </summary>
public class WizardJobsTests : IDisposable
{
    /// <summary>
    /// A new GUID-named folder per instance; xUnit creates a fresh instance for each test, so no
    /// two tests share a bundle.
    /// </summary>
    private readonly string _bundle = Path.Combine(Path.GetTempPath(), "tbt5-bundle-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Captured before any test changes the culture, so Dispose can restore it.
    /// </summary>
    private readonly CultureInfo _uiCulture = CultureInfo.CurrentUICulture;

    public WizardJobsTests()
    {
        Directory.CreateDirectory(_bundle);
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "bundle")))
        {
            File.Copy(file, Path.Combine(_bundle, Path.GetFileName(file)));
        }
    }

    public void Dispose()
    {
        // ApplyFromArgs also sets the default for threads created later; null returns them to the
        // system culture.
        CultureInfo.DefaultThreadCurrentUICulture = null;
        CultureInfo.CurrentUICulture = _uiCulture;
        // Only the Chinese override is reset because, of these tests, only the Chinese test sets
        // one.
        Strings.ChineseProductNameOverride = null;
        // Recursive, so files the tests wrote are removed as well.
        Directory.Delete(_bundle, true);
    }

    private void SetDock(string? version)
    {
        var state = Path.Combine(_bundle, "dock-version.txt");
        if (version is null)
        {
            // File.Delete does nothing when the file is already gone, so SetDock(null) may be
            // repeated.
            File.Delete(state);
        }
        else
        {
            File.WriteAllText(state, version + "\n");
        }
    }

    [Fact]
    public void BundleAndProductNamesComeFromSettingIni()
    {
        var bundle = SettingIniLoader.ResolveBundle(_bundle);

        // These values come from the shipped setting.ini; the image path is TBTF joined onto the
        // folder.
        Assert.Equal("46.00", bundle.TargetVersion);
        Assert.Equal("TBT_NVM.bin", bundle.FirmwareImageFileName);
        Assert.Equal(Path.Combine(_bundle, "TBT_NVM.bin"), bundle.FirmwareImageFullPath);
        Assert.Equal("Ixtelin Thunderbolt 5 Dock Chroma", bundle.ProductName);
        Assert.Equal("Ixtelin 雷电 5 幻彩扩展坞", bundle.ChineseProductName);
    }

    [Fact]
    public void MissingImageOrSettingIniIsReported()
    {
        File.Delete(Path.Combine(_bundle, "TBT_NVM.bin"));
        // setting.ini still names the image, so the existence check must fail and its message must
        // name the file.
        Assert.Contains("TBT_NVM.bin", Assert.Throws<FileNotFoundException>(() => SettingIniLoader.ResolveBundle(_bundle)).Message);

        // TBT is dropped while the image is recreated, so the TBTF and image checks pass and
        // Required("TBT") throws InvalidDataException.
        File.WriteAllText(Path.Combine(_bundle, "setting.ini"), "TBTF=TBT_NVM.bin\n");
        File.WriteAllText(Path.Combine(_bundle, "TBT_NVM.bin"), "NVM version = 46.00\n");
        Assert.Contains("TBT", Assert.Throws<InvalidDataException>(() => SettingIniLoader.ResolveBundle(_bundle)).Message);

        File.Delete(Path.Combine(_bundle, "setting.ini"));
        // Load fails on its own, through File.ReadAllLines, before any key is looked up.
        Assert.Throws<FileNotFoundException>(() => SettingIniLoader.Load(_bundle));
    }

    [Fact]
    public void DockVersionIsReadAndNullWithoutDockOrTool()
    {
        var service = new ThunderboltFirmwareService(_bundle);

        SetDock("45.00");
        Assert.Equal("45.00", service.TryGetDockVersion());

        SetDock(null);
        Assert.Null(service.TryGetDockVersion());

        // In a folder that does not exist, Process.Start throws Win32Exception, which
        // TryGetDockVersion turns into null.
        Assert.Null(new ThunderboltFirmwareService(Path.Combine(_bundle, "missing")).TryGetDockVersion());
    }

    [Fact]
    public void OnlyAnOlderDockNeedsTheUpgrade()
    {
        var service = new ThunderboltFirmwareService(_bundle);

        Assert.True(service.NeedsUpgrade("45.00", "46.00"));
        // Parts compare as hexadecimal: 0A is 10 and 00 is 0, so 46.0A is newer.
        Assert.True(service.NeedsUpgrade("46.00", "46.0A"));
        Assert.False(service.NeedsUpgrade("46.00", "46.00"));
        // 4A is 74 against 46 at 70, so a dock ahead of the target needs no update.
        Assert.False(service.NeedsUpgrade("4A.00", "46.00"));
    }

    [Fact]
    public async Task UpdateReportsProgressAndTheDockThenHasTheImageVersion()
    {
        SetDock("45.00");
        var service = new ThunderboltFirmwareService(_bundle);
        var bundle = SettingIniLoader.ResolveBundle(_bundle);
        var progress = new ProgressRecorder();

        var result = await service.RunFirmwareUpdateAsync(bundle.FirmwareImageFullPath, progress, CancellationToken.None);

        Assert.True(result.Success, result.ErrorMessage);
        // The reports must arrive in the order the tool prints its percentages.
        Assert.Equal(new[] { 0, 20, 40, 60, 80, 100 }, progress.Values);
        Assert.Equal("46.00", service.TryGetDockVersion());
        Assert.False(service.NeedsUpgrade(service.TryGetDockVersion()!, bundle.TargetVersion));
    }

    [Fact]
    public async Task UpdateFailsWithTheToolsErrorWithoutDockAndStopsOnCancel()
    {
        var service = new ThunderboltFirmwareService(_bundle);
        var image = SettingIniLoader.ResolveBundle(_bundle).FirmwareImageFullPath;

        SetDock(null);
        var result = await service.RunFirmwareUpdateAsync(image, new ProgressRecorder(), CancellationToken.None);
        Assert.False(result.Success);
        // With no dock the error is the tool's last non-blank line, not the exit-code text.
        Assert.Equal("Error: no Thunderbolt device found.", result.ErrorMessage);

        SetDock("45.00");
        using var cancellation = new CancellationTokenSource();
        // Cancelled before the call: Register runs the kill at once for an already-cancelled
        // token, and the test expects the dock to keep 45.00.
        cancellation.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service.RunFirmwareUpdateAsync(image, new ProgressRecorder(), cancellation.Token));
        Assert.Equal("45.00", service.TryGetDockVersion());
    }

    [Fact]
    public void ChineseArgumentGivesChineseTextsWithTheChineseProductName()
    {
        var before = CultureInfo.CurrentUICulture;
        LocalizationBootstrap.ApplyFromArgs(Array.Empty<string>());
        // Without --lang the culture is left as it was.
        Assert.Equal(before, CultureInfo.CurrentUICulture);

        LocalizationBootstrap.ApplyFromArgs(new[] { "--lang=zh-CN" });
        Strings.ChineseProductNameOverride = SettingIniLoader.Load(_bundle)["CHINESE_PRODUCT_NAME"];

        // Named puts the overridden Chinese name before the Chinese title text.
        Assert.Equal("Ixtelin 雷电 5 幻彩扩展坞 固件更新", Strings.WindowTitle);
        Assert.Equal("更新", Strings.Update);
        Assert.Equal("扩展坞固件版本：45.00", string.Format(Strings.DeviceVersionFormat, "45.00"));
    }

    private sealed class ProgressRecorder : IProgress<int>
    {
        public List<int> Values { get; } = new();

        /// <summary>
        /// Report records synchronously, unlike Progress&lt;T&gt;, which posts to a synchronization
        /// context, so Values is complete when the awaited update returns.
        /// </summary>
        public void Report(int value) => Values.Add(value);
    }
}
