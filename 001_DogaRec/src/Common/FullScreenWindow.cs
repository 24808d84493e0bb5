/*
 * Toggles a WPF window between its own layout and a topmost window that covers the whole monitor
 * it is on. Size, position and state are saved on the way in so OffFullScreen can restore them,
 * and the isFullScreen flag makes repeated calls to either method do nothing.
 */
using System.Windows;
using System.Windows.Media;

namespace DogaRec.Common
{
    /// <summary>
    /// Summary description for FullScreenWindow.
    /// </summary>
    public class FullScreenWindow
    {

        public bool isFullScreen = false;

        private Window window;
        private double LastHeight = 0;
        private double LastWidth = 0;
        private double LastTop = 0;
        private double LastLeft = 0;
        private WindowState LastState;

        public FullScreenWindow(Window _window)
        {
            window = _window;
        }

        public void OnFullScreen()
        {
            if (isFullScreen == true) { return; }

            // State is saved before switching to Normal, because a maximized window would not take
            // the size and position set below. The saved size is then the normal-state size.
            LastState = window.WindowState;
            window.WindowState = WindowState.Normal;
            LastHeight = window.Height;
            LastWidth = window.Width;
            LastTop = window.Top;
            LastLeft = window.Left;

            window.Topmost = true;
            window.MaxHeight = double.PositiveInfinity;

            // Uses the monitor that holds the window, in screen pixels; they are divided by the
            // window's DPI scale, since with scaling other than 100% they do not equal WPF units.
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(window).Handle);
            DpiScale dpi = VisualTreeHelper.GetDpi(window);

            // Example: a 1920x1080 monitor at 150% scaling gives 1280x720 units.
            window.Width = screen.Bounds.Width / dpi.DpiScaleX;
            window.Height = screen.Bounds.Height / dpi.DpiScaleY;
            window.Top = screen.Bounds.Height;
            window.Top = screen.Bounds.Top / dpi.DpiScaleY;
            window.Left = screen.Bounds.Left / dpi.DpiScaleX;
            isFullScreen = true;
        }
        public void OffFullScreen()
        {
            if (isFullScreen == false) { return; }

            window.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            window.Topmost = false;
            window.Width = LastWidth;
            window.Height = LastHeight;
            window.Top = LastTop;
            window.Left = LastLeft;
            // Maximized is reapplied after the saved normal bounds have been restored.
            if (LastState == WindowState.Maximized)
            {
                window.WindowState = WindowState.Maximized;
            }

            isFullScreen = false;
        }
    }
}
