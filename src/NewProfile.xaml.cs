using System;
using System.Windows;

namespace Lightbox
{
    /// <summary>
    /// The dialog that names a new profile, opened by choosing "&lt;New&gt;" in the profile picker.
    /// </summary>
    public partial class NewProfile : Window
    {
        private readonly LevelsModel model;

        public NewProfile(LevelsModel model)
        {
            InitializeComponent();
            this.model = model;
        }

        public string ProfileName => ProfileNameBox.Text;

        public bool UseCurrent => UseCurrentBox.IsChecked == true;

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // With a blank name nothing is created; the model then puts the picker back.
            if (!String.IsNullOrWhiteSpace(ProfileName))
            {
                model.CreateProfile(ProfileName, UseCurrent);
            }
            DialogResult = true;
        }
    }
}
