/*
 * Runs the run-mode control window, bound to the shared LevelsModel, with two actions: copying the
 * command line and switching to calibration.
 */
using System.Windows;

namespace Lightbox
{
    /// <summary>
    /// The control window in run mode.
    /// </summary>
    public partial class ControlRun : Window
    {
        private readonly LevelsModel model;

        public ControlRun(LevelsModel model)
        {
            InitializeComponent();
            this.model = model;
            DataContext = model;
        }

        private void CopyCommandline_Click(object sender, RoutedEventArgs e)
        {
            model.CopyCommandline();
        }

        private void SwitchModes_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before the calibration window is built and shown, and this window
            // closes last.
            model.CalibrationMode = true;
            ((App)Application.Current).ShowControlWindow(new ControlCalibration(model));
            Close();
        }
    }
}
