/*
 * Sends the name and licence key the user enters to the licence server named by the LicenseServer
 * setting and shows its answer. The licence state itself is not changed here.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace FileJuggler
{
    public partial class RegistrationWindow : Window
    {
        public RegistrationWindow()
        {
            InitializeComponent();
        }

        private async void RegisterButtonClick(object sender, RoutedEventArgs e)
        {
            var values = new NameValueCollection { { "name", NameBox.Text }, { "key", KeyBox.Text } };
            RegisterButton.IsEnabled = false;
            ResultText.Text = "Contacting the license server...";

            try
            {
                ResultText.Text = await Task.Run(() =>
                {
                    using (var client = new WebClient())
                    {
                        return Encoding.UTF8.GetString(client.UploadValues(ConfigurationManager.AppSettings["LicenseServer"], values));
                    }
                });
            }
            catch (Exception exception)
            {
                ResultText.Text = "Could not register: " + exception.Message;
            }

            RegisterButton.IsEnabled = true;
        }
    }
}
