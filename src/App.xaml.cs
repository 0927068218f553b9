using System.Windows;

namespace Lightbox
{
    public partial class App : Application
    {
        /// <summary>
        /// The open control window: ControlRun in run mode, ControlCalibration in calibration mode.
        /// </summary>
        public Window TheControlWindow;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var model = new LevelsModel();
            MainWindow = new MainWindow(model);
            MainWindow.Show();
            ShowControlWindow(new ControlRun(model));
            // Init reaches MainWindow.Current and TheControlWindow, so it comes after both.
            model.Init();
        }

        internal void ShowControlWindow(Window controlWindow)
        {
            TheControlWindow = controlWindow;
            TheControlWindow.Show();
        }
    }
}
