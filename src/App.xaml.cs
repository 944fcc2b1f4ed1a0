/*
 * Starts the program, once: a later start hands over to the running one (which then runs the command
 * the Explorer shell extension left, or shows its main window) and ends. The first start loads the
 * configuration and the controller, the licence state and the registered classes, puts the icon in
 * the tray, opens the main window (left hidden when started with the "minimized" argument), runs any
 * command the Explorer shell extension left, checks for updates and starts the rules. Notify-me
 * actions show their message as a tray balloon, and a rule's configuration error a balloon whose
 * click opens the rule. Closing the main window only hides it while rules run, so the program ends
 * explicitly: from the tray icon's Close item, or when the main window really closes.
 */
using System.Linq;
using System.Threading;
using System.Windows;
using FileJuggler.RegisteredClasses;
using FileJuggler.Updates;
using FileJugglerCore;
using FileJugglerCore.Actions;
using MouseButtons = System.Windows.Forms.MouseButtons;

namespace FileJuggler
{
    public partial class App : Application
    {
        public LicenseHelper License { get; private set; }
        public Controller Controller { get; private set; }
        public IRegisteredClassesAccessor RegisteredClassesAccessor { get; private set; }
        public RegisteredVariables Variables { get; private set; }
        public RegisteredConditions Conditions => RegisteredClassesAccessor.Conditions;
        public RegisteredActions Actions => RegisteredClassesAccessor.Actions;
        public FileJugglerNotificationIcon NotificationIcon { get; private set; }
        public SalesIncentives Incentives { get; private set; }

        /// <summary>Exists while the first start runs; a later start sets it to hand over.</summary>
        private EventWaitHandle handOver;

        /// <summary>
        /// Set while the program ends, so that closing the main window is not turned into hiding it.
        /// </summary>
        public bool ShuttingDown { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            handOver = new EventWaitHandle(false, EventResetMode.AutoReset, @"Local\FileJuggler.HandOver", out bool firstStart);
            if (!firstStart)
            {
                handOver.Set();
                Shutdown();
                return;
            }
            ThreadPool.RegisterWaitForSingleObject(handOver, (state, timedOut) => Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (!ShellExtensionCommands.RunShellExtensionCommands()) ShowMainWindow();
            })), null, Timeout.Infinite, false);

            Controller = new Controller();
            License = new LicenseHelper();
            AppConfig.SetConfiguration(CoreConfig.Instance);
            RegisteredClassesAccessor = new RegisteredClassesAccessor(Controller);
            Variables = RegisteredClassesAccessor.Variables;

            NotificationIcon = new FileJugglerNotificationIcon();
            NotificationIcon.MouseClick += (sender, args) =>
            {
                if (args.Button == MouseButtons.Left) ShowMainWindow();
            };
            NotificationIcon.CloseClick += (sender, args) => ShutDown();
            NotifyMe.Notification += (sender, args) =>
                Dispatcher.BeginInvoke(new System.Action(() => NotificationIcon.ShowInfo(args.Title, args.Message)));
            Rule.ConfigurationError += (sender, message) =>
                Dispatcher.BeginInvoke(new System.Action(() => NotificationIcon.ShowRuleConfigurationError(((Rule)sender).Description, message, (Rule)sender)));

            Incentives = new SalesIncentives(Controller, NotificationIcon, License);
            Incentives.Startup();

            MainWindow = new MainWindow();
            MainWindow.Closed += (sender, args) => ShutDown();
            if (!e.Args.Contains("minimized"))
            {
                MainWindow.Show();
            }

            ShellExtensionCommands.RunShellExtensionCommands();
            UpdateChecker.CheckForUpdates(this);

            Controller.Start();
        }

        private void ShowMainWindow()
        {
            MainWindow.Show();
            if (MainWindow.WindowState == WindowState.Minimized) MainWindow.WindowState = WindowState.Normal;
            MainWindow.Activate();
        }

        private void ShutDown()
        {
            if (ShuttingDown) return;
            ShuttingDown = true;

            Controller.Stop();
            NotificationIcon.Remove();
            Shutdown();
        }
    }
}
