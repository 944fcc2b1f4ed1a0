/*
 * Tells the user about the latest build recorded in the controller's update state and opens web
 * pages on request. The two dismiss buttons change that state's IgnoreBuilds list by removing or
 * adding this build before the window closes.
 */
using System.Diagnostics;
using System.Windows;
using FileJuggler.Updates;

namespace FileJuggler
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        private readonly string build;

        public UpdateWindow()
        {
            InitializeComponent();

            // The build is read once here, so both dismiss buttons act on the build named in the
            // label.
            build = ((App) Application.Current).Controller.ControllerState.Updates.LatestBuild;
            InfoLabel.Content = "New version of File Juggler available: " + UpdateChecker.GetFriendlyVersion(build);
        }
        
        private void DownloadButtonClick(object sender, RoutedEventArgs e)
        {
            // Opens the site in the default browser and leaves this window open.
            Process.Start("https://www.product-site.example");
        }

        private void WhatsNewButtonClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.product-site.example/new");
        }

        private void RemindLaterbuttonClick(object sender, RoutedEventArgs e)
        {
            ((App) Application.Current).Controller.ControllerState.Updates.IgnoreBuilds.Remove(build);
            // Taking the build off the ignore list lets this notice come back later; removing a
            // build that is not there has no effect on a standard .NET collection.
            this.Close();
        }

        private void DontShowAgainButtonClick(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).Controller.ControllerState.Updates.IgnoreBuilds.Add(build);
            this.Close();
        }
    }
}
