/*
 * Shows either a registered message or a trial message with the current trial day, both taken from
 * the application's LicenseHelper. The Register button opens a modal registration window. When
 * that window closes, it is forgotten and the message is worked out again, so a new registration
 * shows without reopening this window.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace FileJuggler
{
    /// <summary>
    /// Interaction logic for TrialWindow.xaml
    /// </summary>
    public partial class TrialWindow : Window
    {
        private RegistrationWindow registrationWindow;

        /// <summary>
        /// Read from the running App when the window is built, so the App's License must already be
        /// set by then.
        /// </summary>
        private readonly LicenseHelper license = ((App) Application.Current).License;

        public TrialWindow()
        {
            InitializeComponent();

            UpdateRegistrationInfo();
        }

        private void UpdateRegistrationInfo()
        {
            if (license.IsLicensed)
            {
                this.Title = "File Juggler is registered";
                mainText.Text = "Thank you for registering File Juggler!";
            }
            else
            {
                // CurrentTrialDays is inserted as given, for example "day 12 of trial period".
                this.Title = "File Juggler trial - day " + license.CurrentTrialDays + " of trial period";
                mainText.Text = @"Thank you for trying out File Juggler.

This is an unregistered trial version of File Juggler.

File Juggler is free to try for 30 days, but you must buy a license for continued use.";
            }
        }

        private void BuyButtonClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.product-site.example/buy");
            this.Close();
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void RegisterButtonClick(object sender, RoutedEventArgs e)
        {
            // A new registration window is built only when none is held, and the Closing handler
            // clears it again. Because ShowDialog blocks until that window closes, each click in
            // practice gets a fresh window.
            if (registrationWindow == null)
            {
                registrationWindow = new RegistrationWindow();
                registrationWindow.Owner = this;
                registrationWindow.Closing += (c, o) =>
                                                  {
                                                      registrationWindow = null;
                                                      // Refreshing after registration lets the title and
                                                      // text switch to the registered version once
                                                      // IsLicensed becomes true.
                                                      UpdateRegistrationInfo();
                                                  };
            }
            registrationWindow.ShowDialog();
        }
    }
}
