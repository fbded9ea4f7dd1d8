/*
 * Shows the first guide page with localized text; Next opens the prepare window with the same
 * settings object and then closes this one, while Cancel and Close just close it.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using Thunderbolt5DockChromaCustomerFWU.Core;
using Thunderbolt5DockChromaCustomerFWU.Localization;
using Thunderbolt5DockChromaCustomerFWU.Services;

namespace Thunderbolt5DockChromaCustomerFWU;

public partial class WelcomeWindow : Window
{
    private readonly AppSettings _settings;

    public WelcomeWindow(AppSettings settings)
    {
        _settings = settings;
        InitializeComponent();
        // The text is set from the localization strings each time the window loads, replacing
        // whatever the XAML holds.
        Loaded += (_, _) => ApplyLocalizedCopy();
    }

    private void ApplyLocalizedCopy()
    {
        TitleRibbonText.Text = ShellChrome.TitleRibbon;
        Title = Strings.WindowTitle;
        GuideBodyText.Text = Strings.GuideBody;
        CancelButton.Content = Strings.Cancel;
        NextButton.Content = Strings.Next;
        AutomationProperties.SetName(CloseButton, Strings.Chrome_Close_AccessibleName);
        AutomationProperties.SetName(CancelButton, Strings.Cancel);
        AutomationProperties.SetName(NextButton, Strings.Next);
    }

    private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        BorderlessWindowHelper.HandlePreviewMouseLeftButtonDown(this, e);
    }

    private void CloseButton_OnClick(object sender, RoutedEventArgs e) => Close();

    private void CancelButton_OnClick(object sender, RoutedEventArgs e) => Close();

    private void NextButton_OnClick(object sender, RoutedEventArgs e)
    {
        // The prepare window receives the same settings instance, so values it records stay
        // visible to later windows; it is shown before this one closes.
        BorderlessWindowHelper.NavigateTo(new PrepareWindow(_settings));
        Close();
    }
}
