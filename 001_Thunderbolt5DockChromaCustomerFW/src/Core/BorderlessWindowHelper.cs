using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Thunderbolt5DockChromaCustomerFWU.Core;

public static class BorderlessWindowHelper
{
    /// <summary>
    /// Drags the window from anywhere but a button or check box, which keep their clicks.
    /// </summary>
    public static void HandlePreviewMouseLeftButtonDown(Window window, MouseButtonEventArgs e)
    {
        for (var element = e.OriginalSource as DependencyObject;
             element is not null;
             element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element))
        {
            if (element is ButtonBase)
            {
                return;
            }
        }

        if (e.ButtonState == MouseButtonState.Pressed)
        {
            window.DragMove();
        }
    }

    /// <summary>
    /// Shows the next step and makes it the application's main window; the caller closes its own
    /// window afterwards.
    /// </summary>
    public static void NavigateTo(Window next)
    {
        Application.Current.MainWindow = next;
        next.Show();
    }
}
