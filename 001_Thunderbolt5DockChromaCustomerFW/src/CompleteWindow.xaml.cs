/*
 * Shows the success screen. When it loads, it fills every label and accessible name from the
 * localized strings and shows the device version. The close button and Exit both run
 * Common.RunAnne first when the launch box is visible and checked, then close the window. Start
 * Again opens a new WelcomeWindow with the same settings before closing this one.
 */
using System.Windows;
using System.Windows.Input;
using Thunderbolt5DockChromaCustomerFWU.Core;
using Thunderbolt5DockChromaCustomerFWU.Localization;

namespace Thunderbolt5DockChromaCustomerFWU;

public partial class CompleteWindow
{
    private readonly AppSettings _settings;
    public CompleteWindow(AppSettings settings, FlowResult? flowResult = null)
    {
        _settings = settings;
        InitializeComponent();
        Loaded += (_, _) => ApplyLocalizedCopy();
    }

    private void ApplyLocalizedCopy()
    {
        TitleRibbonText.Text = ShellChrome.TitleRibbon;
        Title = Strings.WindowTitle;
        ResultHeadlineText.Text = Strings.CompleteResult;
        SubtitleText.Text = Strings.CompleteSubtitle;
        // The current version is preferred, then the target version, then an em dash when neither
        // is known.
        DeviceListText.Text = string.Format(Strings.DeviceVersionFormat, _settings.CurrentThunderboltVersion ?? _settings.TargetThunderboltVersion ?? "—");
        LaunchSynapseCheckBox.Content = Strings.Complete_LaunchSynapseOnExit;
        StartAgainButton.Content = Strings.StartAgain;
        ExitButton.Content = Strings.Exit;
        System.Windows.Automation.AutomationProperties.SetName(CloseButton, Strings.Chrome_Close_AccessibleName);
        System.Windows.Automation.AutomationProperties.SetName(LaunchSynapseCheckBox, Strings.Complete_LaunchSynapseOnExit);
        System.Windows.Automation.AutomationProperties.SetName(StartAgainButton, Strings.StartAgain);
        System.Windows.Automation.AutomationProperties.SetName(ExitButton, Strings.Exit);
    }

    private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        BorderlessWindowHelper.HandlePreviewMouseLeftButtonDown(this, e);
    }

    private void CloseButton_OnClick(object sender, RoutedEventArgs e)
    {
        CloseFromChrome();
    }

    private void CloseFromChrome()
    {
        // IsVisible is checked as well, so a box that is checked but hidden by the layout does not
        // trigger a launch.
        if (LaunchSynapseCheckBox.IsVisible &&
            LaunchSynapseCheckBox.IsChecked == true)
        {
            TryLaunchIxtelinSynapse();
        }
        Close();
    }

    private void StartAgainButton_OnClick(object sender, RoutedEventArgs e)
    {
        // The next window is shown before this one closes, and the same settings object is passed
        // on, including any product-name overrides.
        BorderlessWindowHelper.NavigateTo(new WelcomeWindow(_settings));
        Close();
    }

    private void ExitButton_OnClick(object sender, RoutedEventArgs e)
    {
        // This is the same launch rule as in CloseFromChrome, so Exit and the close button behave
        // the same way.
        if (LaunchSynapseCheckBox.IsVisible &&
            LaunchSynapseCheckBox.IsChecked == true)
        {
            TryLaunchIxtelinSynapse();
        }
        Close();
    }

    private static void TryLaunchIxtelinSynapse()
    {
        Common.RunAnne();
    }
}
