/*
 * Shows the version and then either the registered user or the current trial day, hiding the buy
 * and register buttons once licensed. Registering opens an owned modal dialog, and closing that
 * dialog refreshes the licence text.
 */
using System;
using System.Windows;

namespace FileJuggler
{
    public partial class AboutWindow: Window
    {
        private RegistrationWindow registrationWindow;
        /// <summary>
        /// Licence state is read from the running App instance, so Application.Current must be an
        /// App when this window is constructed.
        /// </summary>
        private readonly LicenseHelper license = ((App)Application.Current).License;

        public AboutWindow()
        {
            InitializeComponent();
            AppTitleLabel.Content = "File Juggler "+GetVersionNumber();
            UpdateRegistrationInfo();
        }

        /// <summary>
        /// Runs from the constructor and again when the registration dialog closes, so a licence
        /// entered there shows at once.
        /// </summary>
        private void UpdateRegistrationInfo()
        {
            if (license.IsLicensed)
            {
                RegistrationInfoLabel.Content = "Registered to " + license.UserData;
                BuyButton.Visibility = Visibility.Hidden;
                RegisterButton.Visibility = Visibility.Hidden;
            }
            else
            {
                RegistrationInfoLabel.Content = "Day " + license.CurrentTrialDays + " of trial period.";
            }
        }

        private void BuyButtonClick(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.sorting-tool.example/buy");
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void FileJugglerLinkClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.sorting-tool.example");
        }
        private void FileJugglerSupportClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.sorting-tool.example/support");
        }


        private string GetVersionNumber()
        {
            var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var versions = ver.Split('.');
            ver = versions[0] + "." + versions[1];
            if (versions[2] != "0")
            {
                ver += "." + versions[2];
            }
            return ver;
        }

        private void RegisterButtonClick(object sender, RoutedEventArgs e)
        {
            // The field holds the dialog only while it is open. The Closing handler clears it so
            // that the next click builds a fresh window, because a closed WPF window cannot be
            // shown again.
            if (registrationWindow == null)
            {
                registrationWindow = new RegistrationWindow();
                registrationWindow.Owner = this;
                registrationWindow.Closing += (c, o) =>
                                                  {
                                                      registrationWindow = null;
                                                      UpdateRegistrationInfo();
                                                  };
            }
            registrationWindow.ShowDialog();
        }

        private void TwitterMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("https://twitter.com/example_account");
        }
    }
}
