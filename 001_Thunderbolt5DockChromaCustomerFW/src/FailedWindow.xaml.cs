/*
 * Shows the failure screen. When it loads, it fills the title, message, button text and accessible
 * names from the localized strings. Close only closes the window. Retry opens a new PrepareWindow
 * with the same settings before closing this one, unlike the success screen, which goes back to
 * WelcomeWindow.
 */
using System.Windows;
using Thunderbolt5DockChromaCustomerFWU.Core;
using Thunderbolt5DockChromaCustomerFWU.Localization;

namespace Thunderbolt5DockChromaCustomerFWU;

public partial class FailedWindow
{
    private readonly AppSettings _settings;

    public FailedWindow(AppSettings settings, FlowResult? flowResult = null)
    {
        _settings = settings;
        InitializeComponent();
        Loaded += (_, _) => ApplyLocalizedCopy();
    }

    private void ApplyLocalizedCopy()
    {
        TitleRibbonText.Text = ShellChrome.TitleRibbon;
        Title = Strings.WindowTitle;
        ResultHeadlineText.Text = Strings.UpdateFailedTitle;
        MessageText.Text = Strings.FailedMessage;
        RetryButton.Content = Strings.Retry;
        System.Windows.Automation.AutomationProperties.SetName(CloseButton, Strings.Chrome_Close_AccessibleName);
        System.Windows.Automation.AutomationProperties.SetName(RetryButton, Strings.Retry);
    }

    /// <summary>
    /// Forwards left-button presses to the shared helper that the other borderless windows also
    /// call.
    /// </summary>
    private void Window_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        BorderlessWindowHelper.HandlePreviewMouseLeftButtonDown(this, e);
    }

    private void CloseButton_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void RetryButton_OnClick(object sender, RoutedEventArgs e)
    {
        BorderlessWindowHelper.NavigateTo(new PrepareWindow(_settings));
        Close();
    }
}
