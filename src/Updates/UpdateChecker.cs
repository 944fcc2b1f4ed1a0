/*
 * Checks the update feed at the address in the FILEJUGGLER_UPDATE_FEED environment variable (default:
 * UpdateFeed\latest.txt in the program's folder; a path is read relative to that folder, an http
 * address is fetched). The feed gives the latest build on its first line and its release date
 * (yyyy-MM-dd) on the second. The latest build is recorded in the
 * controller's update state; when it is newer than the running program and the user has not chosen
 * to ignore it, the tray balloon and the main window's update menu item are shown. A feed that
 * cannot be read leaves everything as it was.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace FileJuggler.Updates
{
    public static class UpdateChecker
    {
        /// <summary>
        /// Major.Minor, followed by .Build when the build number is not 0, as the About window
        /// shows the program's own version.
        /// </summary>
        public static string GetFriendlyVersion(string build)
        {
            Version version;
            if (!Version.TryParse(build, out version))
            {
                return build;
            }
            return version.Build > 0 ? version.ToString(3) : version.ToString(2);
        }

        public static async void CheckForUpdates(App app)
        {
            string build;
            DateTime release;
            try
            {
                string[] feed = await Task.Run(() => ReadFeed(Environment.GetEnvironmentVariable("FILEJUGGLER_UPDATE_FEED")));
                build = feed[0].Trim();
                release = DateTime.ParseExact(feed[1].Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                if (new Version(build) <= Assembly.GetExecutingAssembly().GetName().Version)
                {
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }

            var updates = app.Controller.ControllerState.Updates;
            updates.LatestBuild = build;
            if (updates.IgnoreBuilds.Contains(build))
            {
                return;
            }

            app.NotificationIcon.ShowUpdateInfo(GetFriendlyVersion(build), release);
            ((MainWindow)app.MainWindow).ShowUpdateMenuItem();
        }

        private static string[] ReadFeed(string address)
        {
            if (string.IsNullOrEmpty(address)) address = @"UpdateFeed\latest.txt";
            var uri = new Uri(new Uri(AppDomain.CurrentDomain.BaseDirectory), address);
            using (var client = new WebClient())
            {
                return client.DownloadString(uri).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Take(2).ToArray();
            }
        }
    }
}
