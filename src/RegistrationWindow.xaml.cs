/*
 * Sends the name and licence key the user enters to the licence server and shows its answer. The
 * server's address is read from the FILEJUGGLER_LICENSE_SERVER environment variable (default: this
 * machine). The licence state itself is not changed here.
 */
using System;
using System.Collections.Specialized;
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
            string address = Environment.GetEnvironmentVariable("FILEJUGGLER_LICENSE_SERVER");
            if (string.IsNullOrEmpty(address)) address = "http://localhost:8731/register/";
            var values = new NameValueCollection { { "name", NameBox.Text }, { "key", KeyBox.Text } };
            RegisterButton.IsEnabled = false;
            ResultText.Text = "Contacting the license server...";

            try
            {
                ResultText.Text = await Task.Run(() =>
                {
                    using (var client = new WebClient())
                    {
                        return Encoding.UTF8.GetString(client.UploadValues(address, values));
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
