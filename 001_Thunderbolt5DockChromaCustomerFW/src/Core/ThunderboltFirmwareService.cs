using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Thunderbolt5DockChromaCustomerFWU.Core;

/// <summary>
/// Reaches the dock through the Thunderbolt device tools in the bundle folder: fwupdatecmd.exe
/// reads its topology and DeviceFWUTool.exe flashes an image.
/// </summary>
public sealed class ThunderboltFirmwareService
{
    private const string UpdateSucceededLine = "All matching devices were updated";

    /// <summary>
    /// The topology lists the dock's safe-mode flag followed by its NVM version, e.g. "False 45.00".
    /// </summary>
    private static readonly Regex TopologyVersionPattern = new(@"(?:True|False)\s+([0-9A-F]{2}\.[0-9A-F]{2})");

    private static readonly Regex PercentPattern = new(@"(\d+)%");

    private readonly string _toolBundlePath;

    public ThunderboltFirmwareService(string toolBundlePath)
    {
        _toolBundlePath = toolBundlePath;
    }

    /// <summary>
    /// Null when no dock is attached or the tool cannot be started.
    /// </summary>
    public string? TryGetDockVersion()
    {
        try
        {
            using var process = StartTool("fwupdatecmd.exe", "GetTopology");
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            var match = TopologyVersionPattern.Match(output);
            return match.Success ? match.Groups[1].Value : null;
        }
        catch (Win32Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Compares the dot-separated parts as hexadecimal numbers, as the tools print them.
    /// </summary>
    public bool NeedsUpgrade(string currentVersion, string targetVersion)
    {
        var current = currentVersion.Split('.').Select(part => int.Parse(part, NumberStyles.HexNumber)).ToArray();
        var target = targetVersion.Split('.').Select(part => int.Parse(part, NumberStyles.HexNumber)).ToArray();
        for (var i = 0; i < Math.Min(current.Length, target.Length); i++)
        {
            if (current[i] != target[i])
            {
                return current[i] < target[i];
            }
        }

        return current.Length < target.Length;
    }

    /// <summary>
    /// Reports the tool's percentages as it prints them and kills it on cancellation. Succeeds only
    /// on the tool's own success line; otherwise the last line it printed is the error.
    /// </summary>
    public async Task<FirmwareUpgradeResult> RunFirmwareUpdateAsync(string imagePath, IProgress<int> progress, CancellationToken cancellationToken)
    {
        using var process = StartTool("DeviceFWUTool.exe", $"\"{imagePath}\" /q");
        using var registration = cancellationToken.Register(() => process.Kill(entireProcessTree: true));
        var lines = new List<string>();
        string? line;
        while ((line = await process.StandardOutput.ReadLineAsync().ConfigureAwait(false)) is not null)
        {
            lines.Add(line);
            var percent = PercentPattern.Match(line);
            if (percent.Success)
            {
                progress.Report(int.Parse(percent.Groups[1].Value, CultureInfo.InvariantCulture));
            }
        }

        await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
        cancellationToken.ThrowIfCancellationRequested();
        if (lines.Any(output => output.Contains(UpdateSucceededLine)))
        {
            return new FirmwareUpgradeResult { Success = true };
        }

        return new FirmwareUpgradeResult
        {
            Success = false,
            ErrorMessage = lines.LastOrDefault(output => !string.IsNullOrWhiteSpace(output))
                ?? $"DeviceFWUTool.exe exited with code {process.ExitCode}."
        };
    }

    private Process StartTool(string fileName, string arguments)
    {
        return Process.Start(new ProcessStartInfo(Path.Combine(_toolBundlePath, fileName), arguments)
        {
            WorkingDirectory = _toolBundlePath,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            CreateNoWindow = true
        })!;
    }
}
