/*
 * Drives the screen that waits for the dock, compares its firmware version with the bundle's
 * target and runs the update. On load it prepares the environment and reads the firmware bundle
 * off the UI thread, then starts a two-second timer that keeps asking the firmware service for the
 * dock version and switches the window among waiting, update-required and already-latest states.
 * Clicking Update freezes that state machine in Updating, stops polling, runs the flash with
 * progress reporting and hands off to a completion or failure window before closing. The shared
 * settings object carries versions and the last error to the next window.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Thunderbolt5DockChromaCustomerFWU.Core;
using Thunderbolt5DockChromaCustomerFWU.Localization;
using Thunderbolt5DockChromaCustomerFWU.Services;
using WpfApplication = System.Windows.Application;
using WpfBrushes = System.Windows.Media.Brushes;

namespace Thunderbolt5DockChromaCustomerFWU;

public partial class PrepareWindow : Window
{
    private readonly AppSettings _settings;

    /// <summary>
    /// Each tick starts a refresh without awaiting it, so _isPollingTopology is what keeps ticks
    /// from overlapping when a version query takes longer than two seconds.
    /// </summary>
    private readonly DispatcherTimer _pollTimer = new() { Interval = TimeSpan.FromSeconds(2) };

    /// <summary>
    /// Both stay null until InitializeAsync loads the bundle; RefreshTopologyAsync and the Update
    /// handler return early while either is null, so a configuration error leaves the window inert.
    /// </summary>
    private ThunderboltFirmwareService? _firmwareService;
    private SettingIniBundle? _firmwareBundle;
    /// <summary>
    /// Set once an update starts and never cleared, because the window closes when the update ends;
    /// it blocks polling and both close buttons.
    /// </summary>
    private bool _isUpdating;
    private bool _isPollingTopology;
    private PrepareUiState _uiState = PrepareUiState.WaitingForDock;
    /// <summary>
    /// Created for each update run; cancelled and disposed when the window closes.
    /// </summary>
    private CancellationTokenSource? _upgradeCts;

    public PrepareWindow(AppSettings settings)
    {
        _settings = settings;
        InitializeComponent();
        _pollTimer.Tick += (_, _) => PollTopologyOnce();
        Loaded += OnLoaded;
        Closed += OnClosed;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ApplyLocalizedCopy(includeStepArt: false);
        // The Update button stays disabled until the first poll reports a dock version.
        ApplyWaitingForDockState();
        // Not awaited, so the Loaded handler returns at once while the environment and bundle load
        // in the background.
        _ = InitializeAsync();
    }

    private async Task InitializeAsync()
    {
        // ConfigureAwait(true) resumes on the UI thread, so the controls below can be touched
        // directly.
        await Task.Run(PrepareFlowHelper.PrepareEnvironment).ConfigureAwait(true);

        // The user may close the window while the environment step runs, and nothing after this
        // should touch a closed window.
        if (!IsLoaded)
        {
            return;
        }

        try
        {
            _firmwareService = new ThunderboltFirmwareService(_settings.ToolBundlePath);
            _firmwareBundle = await Task.Run(() => SettingIniLoader.ResolveBundle(_settings.ToolBundlePath)).ConfigureAwait(true);
            // Stored in settings so UpdateVersionLabels and the next window can read the target.
            _settings.TargetThunderboltVersion = _firmwareBundle.TargetVersion;

            // A bundle name replaces the current product name only when it is non-blank and
            // differs; the copy is re-applied once if either changed, e.g. a blank Chinese name
            // with a new English one updates just the English override.
            var productNameChanged = false;
            if (!string.IsNullOrWhiteSpace(_firmwareBundle.ProductName)
                && !string.Equals(Strings.ProductNameOverride, _firmwareBundle.ProductName, StringComparison.Ordinal))
            {
                _settings.ProductNameOverride = _firmwareBundle.ProductName;
                Strings.ProductNameOverride = _firmwareBundle.ProductName;
                productNameChanged = true;
            }

            if (!string.IsNullOrWhiteSpace(_firmwareBundle.ChineseProductName)
                && !string.Equals(Strings.ChineseProductNameOverride, _firmwareBundle.ChineseProductName, StringComparison.Ordinal))
            {
                _settings.ChineseProductNameOverride = _firmwareBundle.ChineseProductName;
                Strings.ChineseProductNameOverride = _firmwareBundle.ChineseProductName;
                productNameChanged = true;
            }

            if (productNameChanged)
            {
                ApplyLocalizedCopy(includeStepArt: false);
            }
        }
        catch (Exception ex)
        {
            // An error that arrives after the window closed is dropped rather than shown.
            if (!IsLoaded)
            {
                return;
            }

            _settings.LastUpgradeError = ex.Message;
            // Returning here skips starting the timer, so nothing is polled after a configuration
            // failure.
            ShowConfigurationError(ex.Message);
            return;
        }

        // Step art is applied only after a successful bundle load; the earlier copy calls pass
        // includeStepArt false.
        ApplyPrepareStepArt();
        _pollTimer.Start();
        // The first refresh runs at once instead of waiting two seconds for the first tick.
        await RefreshTopologyAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Sets every visible and accessible string from the current localization; it runs again after
    /// the product-name overrides change.
    /// </summary>
    private void ApplyLocalizedCopy(bool includeStepArt = true)
    {
        TitleRibbonText.Text = ShellChrome.TitleRibbon;
        Title = Strings.WindowTitle;
        Step1Text.Text = Strings.PrepareStep1;
        Step2Text.Text = Strings.PrepareStep2;
        UpdatingCaptionText.Text = Strings.Updating;
        UpdatingDetailText.Text = Strings.UpdatingDetail;
        CancelButton.Content = Strings.Cancel;
        UpdateButton.Content = Strings.Update;
        AutomationProperties.SetName(CloseButton, Strings.Chrome_Close_AccessibleName);
        AutomationProperties.SetName(CancelButton, Strings.Cancel);
        AutomationProperties.SetName(UpdateButton, Strings.Update);
        if (includeStepArt)
        {
            ApplyPrepareStepArt();
        }
    }

    /// <summary>
    /// Static, so each image is checked once per process and the result is shared by every window
    /// instance; null means not yet checked.
    /// </summary>
    private static bool? _step1ArtVisible;
    private static bool? _step2DockArtVisible;
    private static bool? _step2CirclesArtVisible;

    /// <summary>
    /// Art is only ever made visible here, never hidden; a failed check leaves the image at its
    /// XAML visibility.
    /// </summary>
    private void ApplyPrepareStepArt()
    {
        _step1ArtVisible ??= ImageAssetUsable("Images/prepare-step1-dock.png", 1000, 64, 24);
        _step2DockArtVisible ??= ImageAssetUsable("Images/prepare-step2-dock.png", 1000, 64, 40);
        _step2CirclesArtVisible ??= ImageAssetUsable("Images/prepare-step2-circles.png", 1000, 64, 64);

        if (_step1ArtVisible == true)
        {
            PrepareStep1DockImage.Visibility = Visibility.Visible;
        }

        if (_step2DockArtVisible == true)
        {
            PrepareStep2DockImage.Visibility = Visibility.Visible;
        }

        if (_step2CirclesArtVisible == true)
        {
            PrepareStep2CirclesImage.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Usable means the resource opens, is at least minBytes long and its first decoded frame meets
    /// both pixel minimums; e.g. a 900-byte file fails the 1000-byte floor without being decoded.
    /// Any exception counts as unusable.
    /// </summary>
    private static bool ImageAssetUsable(string relativePath, int minBytes, int minWidth, int minHeight)
    {
        if (!ResourceExists(relativePath))
        {
            return false;
        }

        try
        {
            using var stream = WpfApplication
                .GetResourceStream(new Uri($"pack://application:,,,/Thunderbolt5DockChromaCustomerFWU;component/{relativePath}", UriKind.Absolute))
                ?.Stream;
            if (stream is null || stream.Length < minBytes)
            {
                return false;
            }

            // Rewinds before decoding; OnLoad reads the pixels before the stream is disposed at
            // the end of the using.
            stream.Position = 0;
            var decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(
                stream,
                System.Windows.Media.Imaging.BitmapCreateOptions.None,
                System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);

            return decoder.Frames.Count > 0
                && decoder.Frames[0].PixelWidth >= minWidth
                && decoder.Frames[0].PixelHeight >= minHeight;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Opens and at once disposes the resource stream; any exception counts as absent.
    /// </summary>
    private static bool ResourceExists(string relativePath)
    {
        try
        {
            WpfApplication.GetResourceStream(
                new Uri($"pack://application:,,,/Thunderbolt5DockChromaCustomerFWU;component/{relativePath}", UriKind.Absolute))?.Stream.Dispose();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// The task is discarded, so PollTopologyOnceAsync swallows its exceptions rather than leaving
    /// them unobserved.
    /// </summary>
    private void PollTopologyOnce() => _ = PollTopologyOnceAsync();

    private async Task PollTopologyOnceAsync()
    {
        // A failed poll is ignored and the next tick tries again.
        try
        {
            await RefreshTopologyAsync().ConfigureAwait(true);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Reads the dock version off the UI thread and maps it to a window state: null or empty means
    /// no dock, otherwise NeedsUpgrade against the bundle target picks update-required or
    /// already-latest.
    /// </summary>
    private async Task RefreshTopologyAsync()
    {
        // Skips while an update runs, while an earlier poll is still in flight, or before
        // initialization succeeded.
        if (_isUpdating || _isPollingTopology || _firmwareService is null || _firmwareBundle is null)
        {
            return;
        }

        _isPollingTopology = true;
        try
        {
            var currentVersion = await Task.Run(() => _firmwareService.TryGetDockVersion()).ConfigureAwait(true);

            // The window may have closed during the query.
            if (!IsLoaded)
            {
                return;
            }

            if (string.IsNullOrEmpty(currentVersion))
            {
                _settings.CurrentThunderboltVersion = null;
                ApplyWaitingForDockState();
                return;
            }

            _settings.CurrentThunderboltVersion = currentVersion;
            // A successful read clears any earlier error.
            _settings.LastUpgradeError = null;

            if (_firmwareService.NeedsUpgrade(currentVersion, _firmwareBundle.TargetVersion))
            {
                ApplyUpdateRequiredState(currentVersion);
                return;
            }

            ApplyAlreadyLatestState(currentVersion);
        }
        finally
        {
            // Reset in finally so an exception from the service does not block every later poll.
            _isPollingTopology = false;
        }
    }

    /// <summary>
    /// Each state method returns while in Updating, because a poll already in flight when Update
    /// was clicked can finish afterwards and would otherwise replace the progress view.
    /// </summary>
    private void ApplyWaitingForDockState()
    {
        if (_uiState == PrepareUiState.Updating)
        {
            return;
        }

        _uiState = PrepareUiState.WaitingForDock;
        StatusText.Visibility = Visibility.Collapsed;
        UpdateProgressHost.Visibility = Visibility.Collapsed;
        VersionTextsHost.Visibility = Visibility.Collapsed;
        ApplyStepTextColors(deviceDetected: false);
        SetPrimaryButton(Strings.Update, enabled: false);
    }

    private void ApplyUpdateRequiredState(string currentVersion)
    {
        if (_uiState == PrepareUiState.Updating)
        {
            return;
        }

        _uiState = PrepareUiState.UpdateRequired;
        ApplyStepTextColors(deviceDetected: true);
        UpdateVersionLabels(currentVersion, currentIsOutdated: true);
        ShowStatus(Strings.UpdateRequired, isError: false);
        SetPrimaryButton(Strings.Update, enabled: true);
    }

    private void ApplyAlreadyLatestState(string currentVersion)
    {
        if (_uiState == PrepareUiState.Updating)
        {
            return;
        }

        _uiState = PrepareUiState.AlreadyLatest;
        ApplyStepTextColors(deviceDetected: true);
        UpdateVersionLabels(currentVersion, currentIsOutdated: false);
        ShowStatus(Strings.AlreadyLatest, isError: false, muted: true);
        SetPrimaryButton(Strings.Update, enabled: false);
    }

    private void ApplyStepTextColors(bool deviceDetected)
    {
        // With no device detected both steps use the highlight brush; once a device is detected
        // they fall back to the inactive brush.
        var brush = (Brush)FindResource(deviceDetected ? "InactiveStepTextBrush" : "IxtelinGreenBrush");
        Step1Text.Foreground = brush;
        Step2Text.Foreground = brush;
    }

    private void UpdateVersionLabels(string currentVersion, bool currentIsOutdated)
    {
        DeviceVersionText.Text = string.Format(Strings.DeviceVersionFormat, currentVersion);
        // The latest version falls back from settings to the bundle target, then to a dash if
        // neither is known.
        LatestVersionText.Text = string.Format(
            Strings.LatestVersionFormat,
            _settings.TargetThunderboltVersion ?? _firmwareBundle?.TargetVersion ?? "—");
        // The device version is highlighted only when it is outdated.
        DeviceVersionText.Foreground = (Brush)FindResource(
            currentIsOutdated ? "IxtelinGreenBrush" : "InactiveStepTextBrush");
        UpdateProgressHost.Visibility = Visibility.Collapsed;
        VersionTextsHost.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Called only for bundle or setup failures; it stops polling for good and leaves Update
    /// disabled.
    /// </summary>
    private void ShowConfigurationError(string message)
    {
        _uiState = PrepareUiState.WaitingForDock;
        UpdateProgressHost.Visibility = Visibility.Collapsed;
        VersionTextsHost.Visibility = Visibility.Collapsed;
        ShowStatus(message, isError: true);
        SetPrimaryButton(Strings.Update, enabled: false);
        _pollTimer.Stop();
    }

    private void ShowStatus(string text, bool isError, bool muted = false)
    {
        StatusText.Text = text;
        // Errors use a fixed orange-red; otherwise muted picks the muted brush over the highlight
        // brush.
        StatusText.Foreground = isError
            ? WpfBrushes.OrangeRed
            : muted
                ? (Brush)FindResource("MutedTextBrush")
                : (Brush)FindResource("IxtelinGreenBrush");
        StatusText.Visibility = Visibility.Visible;
    }

    private void SetUpdateEnabled(bool enabled)
    {
        UpdateButton.IsEnabled = enabled;
    }

    /// <summary>
    /// Keeps the accessible name in step with the visible label.
    /// </summary>
    private void SetPrimaryButton(string content, bool enabled)
    {
        UpdateButton.Content = content;
        AutomationProperties.SetName(UpdateButton, content);
        UpdateButton.IsEnabled = enabled;
    }

    /// <summary>
    /// Disables every way to leave the window and switches to the progress view before the flash
    /// starts, so _isUpdating and the state guards hold until the window closes.
    /// </summary>
    private async void UpdateButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (_firmwareBundle is null || _firmwareService is null || _isUpdating)
        {
            return;
        }

        _isUpdating = true;
        _uiState = PrepareUiState.Updating;
        _pollTimer.Stop();
        CancelButton.IsEnabled = false;
        CloseButton.IsEnabled = false;
        SetUpdateEnabled(false);

        StatusText.Visibility = Visibility.Collapsed;
        VersionTextsHost.Visibility = Visibility.Collapsed;
        UpdateProgressHost.Visibility = Visibility.Visible;
        UpdateProgressBar.Value = 0;
        PercentText.Text = "0%";

        _upgradeCts = new CancellationTokenSource();
        // Progress<int> is created on the UI thread, so its callbacks run there; values are
        // clamped to 0 through 100, e.g. 130 shows 100% and -4 shows 0%.
        var progress = new Progress<int>(percent =>
        {
            if (!IsLoaded)
            {
                return;
            }

            var value = Math.Min(100, Math.Max(0, percent));
            UpdateProgressBar.Value = value;
            PercentText.Text = $"{value}%";
        });

        FirmwareUpgradeResult result;
        try
        {
            // The token goes to both Task.Run and the service; a cancellation before start or any
            // thrown exception becomes a failed result below rather than escaping this async void
            // handler.
            result = await Task.Run(() => _firmwareService.RunFirmwareUpdateAsync(
                    _firmwareBundle.FirmwareImageFullPath,
                    progress,
                    _upgradeCts.Token),
                _upgradeCts.Token).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            result = new FirmwareUpgradeResult { Success = false, ErrorMessage = ex.Message };
        }

        Window nextWindow;
        if (result.Success)
        {
            _settings.LastUpgradeError = null;
            // Records the target as the dock's version without reading it back.
            _settings.CurrentThunderboltVersion = _firmwareBundle.TargetVersion;
            nextWindow = new CompleteWindow(_settings, new FlowResult { Outcome = FlowOutcome.Succeeded });
        }
        else
        {
            // Falls back to the generic failure title when the service gave no message.
            _settings.LastUpgradeError = result.ErrorMessage ?? Strings.UpdateFailedTitle;
            nextWindow = new FailedWindow(_settings, new FlowResult
            {
                Outcome = FlowOutcome.Failed,
                DetailMessage = _settings.LastUpgradeError
            });
        }

        // The next window is shown before this one closes.
        BorderlessWindowHelper.NavigateTo(nextWindow);
        Close();
    }

    /// <summary>
    /// Ignored during an update, matching the disabled button.
    /// </summary>
    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (_isUpdating)
        {
            return;
        }

        Close();
    }

    private void CloseButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (_isUpdating)
        {
            return;
        }

        Close();
    }

    /// <summary>
    /// Cancels a still-running update if the window closes by another route, then releases the
    /// token source.
    /// </summary>
    private void OnClosed(object? sender, EventArgs e)
    {
        _pollTimer.Stop();
        _upgradeCts?.Cancel();
        _upgradeCts?.Dispose();
    }

    private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        BorderlessWindowHelper.HandlePreviewMouseLeftButtonDown(this, e);
    }

    /// <summary>
    /// Only Updating is tested by the state guards; the other values record which view is shown.
    /// </summary>
    private enum PrepareUiState
    {
        WaitingForDock = 0,
        UpdateRequired = 1,
        AlreadyLatest = 2,
        Updating = 3
    }
}
