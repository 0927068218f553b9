using System.Windows;

namespace Lightbox
{
    /// <summary>
    /// The light: a black window filled with the model's brush, whose alpha dims the colour.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static MainWindow Current { get; private set; }

        public App App => (App)Application.Current;

        public MainWindow(LevelsModel model)
        {
            InitializeComponent();
            DataContext = model;
            Current = this;
        }
    }
}
