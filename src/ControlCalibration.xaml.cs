/*
 * Runs the calibration-mode control window, bound to the shared LevelsModel and passing each
 * button straight to a model call. It keeps the Remove button current in two ways: once on Loaded,
 * then on each CurrentPresetName change. Switching modes clears CalibrationMode, shows a
 * ControlRun through App so TheControlWindow points at the new window, and only then closes this
 * one.
 */
using System.ComponentModel;
using System.Windows;

namespace Lightbox
{
    /// <summary>
    /// The control window in calibration mode; LevelsModel finds it by its Tag "ControlCalib".
    /// </summary>
    public partial class ControlCalibration : Window
    {
        private readonly LevelsModel model;

        public ControlCalibration(LevelsModel model)
        {
            InitializeComponent();
            this.model = model;
            DataContext = model;
            model.PropertyChanged += Model_PropertyChanged;
            // The property handler reacts only to later changes, so the button's first state is
            // set here, once the window has loaded.
            Loaded += (s, e) => model.SetRemoveButton();
            // The model outlives this window, so without this detach the model would keep the
            // closed window reachable and keep calling SetRemoveButton for it.
            Closed += (s, e) => model.PropertyChanged -= Model_PropertyChanged;
        }

        // Remove is enabled only while the name in the preset box is a saved preset.
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentPresetName")
            {
                model.SetRemoveButton();
            }
        }

        private void SwitchModes_Click(object sender, RoutedEventArgs e)
        {
            model.CalibrationMode = false;
            ((App)Application.Current).ShowControlWindow(new ControlRun(model));
            Close();
        }

        private void DeleteProfile_Click(object sender, RoutedEventArgs e)
        {
            model.DeleteProfile();
        }

        private void Grey_Click(object sender, RoutedEventArgs e)
        {
            model.ResetToGrey();
        }

        private void Red_Click(object sender, RoutedEventArgs e)
        {
            // The arguments are red, green and blue in that order, so each of these buttons fills
            // one channel at 100 and zeroes the others.
            model.ResetTo(100, 0, 0);
        }

        private void Green_Click(object sender, RoutedEventArgs e)
        {
            model.ResetTo(0, 100, 0);
        }

        private void Blue_Click(object sender, RoutedEventArgs e)
        {
            model.ResetTo(0, 0, 100);
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            model.ResetValues();
        }

        private void SavePreset_Click(object sender, RoutedEventArgs e)
        {
            model.SavePreset();
        }

        private void RemovePreset_Click(object sender, RoutedEventArgs e)
        {
            model.RemovePreset();
            // Refreshes the button directly rather than waiting for a CurrentPresetName
            // notification to do it.
            model.SetRemoveButton();
        }

        private void SelectAscomDevice_Click(object sender, RoutedEventArgs e)
        {
            model.SelectAscomDevice();
        }

        private void SetFilterLevel_Click(object sender, RoutedEventArgs e)
        {
            model.SetFilterLevel();
        }
    }
}
