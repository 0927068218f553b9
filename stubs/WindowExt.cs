// Replacement for ExtendedControls.WindowExt, window helpers that no package registry serves:
// the machine's screens and moving a window onto one of them.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace ExtendedControls
{
    public static class WindowExt
    {
        public static IEnumerable<string> ScreenList => Screen.AllScreens.Select(s => s.DeviceName);

        /// <summary>
        /// Maximizes the window on the screen of that name; when there is none, on the first screen
        /// that is not the primary, else on the primary.
        /// </summary>
        public static void MaximizeToSecondaryMonitor(this Window window, string screenName)
        {
            var screen = Screen.AllScreens.FirstOrDefault(s => s.DeviceName == screenName)
                         ?? Screen.AllScreens.FirstOrDefault(s => !s.Primary)
                         ?? Screen.PrimaryScreen;
            // Screen bounds are in device pixels, the window's position in device-independent units.
            var source = PresentationSource.FromVisual(window);
            var scale = source?.CompositionTarget.TransformFromDevice.M11 ?? 1.0;
            window.WindowState = WindowState.Normal;
            window.Left = screen.Bounds.Left * scale;
            window.Top = screen.Bounds.Top * scale;
            window.WindowState = WindowState.Maximized;
        }
    }
}
