/*
 * Sets up a start dialog in one of two modes, trial or feedback. In each mode, every closing
 * button first saves the error-report checkbox to a registry-backed consent setting. The flag
 * passed to the constructor sets which group of items is visible and which title is shown.
 */
using FileJugglerCore.ExceptionReporting;
using System.Diagnostics;
using System.Windows;

namespace FileJuggler
{
    /// <summary>
    /// Interaction logic for TrialStartWindow.xaml
    /// </summary>
    public partial class TrialStartWindow : Window
    {
        private readonly ExceptionReportingConsentRegistrySetting consentRegistrySetting;

        public Visibility TrialItemsVisibility { get; set; }
        public Visibility NotTrialItemsVisibility { get; set; }
        public string WindowTitle { get; set; }

        public TrialStartWindow(bool isTrial)
        {
            consentRegistrySetting = new ExceptionReportingConsentRegistrySetting();

            // These plain properties are set before InitializeComponent, so they already hold
            // their values when the XAML loads.
            if (isTrial)
            {
                TrialItemsVisibility = Visibility.Visible;
                NotTrialItemsVisibility = Visibility.Collapsed;
                WindowTitle = "File Juggler trial";
            }
            else
            {
                TrialItemsVisibility = Visibility.Collapsed;
                NotTrialItemsVisibility = Visibility.Visible;
                WindowTitle = "File Juggler feedback";
            }
            
            InitializeComponent();
        }

        private void BuyButtonClick(object sender, RoutedEventArgs e)
        {
            UpdateConsent();
            // Opens the purchase page with the system's default handler after the consent is
            // saved.
            Process.Start("https://www.product-site.example/buy");
            this.Close();
        }

        private void StartTrialButtonClick(object sender, RoutedEventArgs e)
        {
            UpdateConsent();
            this.Close();
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            UpdateConsent();
            this.Close();
        }

        private void UpdateConsent()
        {
            // An undetermined checkbox counts as false, so consent is stored only when the box is
            // ticked.
            consentRegistrySetting.SetValue(this.ErrorReportsAccepted.IsChecked.GetValueOrDefault());
        }
    }
}
