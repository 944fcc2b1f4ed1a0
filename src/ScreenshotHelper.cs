/*
 * Produces a set of screenshots of the main window, its log tab, each tree rule, the rule's
 * options and its directory-list variables, saved as PNG files in a Screenshots folder under the
 * configuration path. Start builds the single instance, which opens a small window with x1 and x2
 * buttons. Each button starts a BackgroundWorker. The worker deletes earlier PNGs for that size,
 * resizes the main window, works out the capture rectangle and then runs GrabAll. GrabAll works on
 * the worker thread: it sleeps so the UI can redraw, then marshals each UI change and capture onto
 * the main window's Dispatcher. Fields such as twoX, fileNameMultiplier, ShadowWidth,
 * screenGrabPosition and fileNameWidth are set in DoWork before SaveScreenshot reads them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.ComponentModel;
using FileJuggler.ViewModels.RuleViewModels;
using FileJuggler.ViewModels.Variables;
using FileJugglerCore.ExceptionReporting;
using FileJugglerCore.FileSystem;
using FileJugglerCore.Variables;

namespace FileJuggler
{
    public class ScreenshotHelper
    {
        /// <summary>
        /// Replaced each time Start is called; Instance returns null until Start has run.
        /// </summary>
        private static ScreenshotHelper instance;

        private FileJuggler.ViewModels.ControllerViewModel controllerViewModel;

        private string path;
        private string fileNameMultiplier;
        /// <summary>
        /// Stays empty until the first run sets it to "1000", so it becomes part of every saved
        /// file name.
        /// </summary>
        private string fileNameWidth="";
        private readonly BackgroundWorker backgroundWorker;
        private MainWindow mainWindow;
        private Rectangle screenGrabPosition;

        private int ShadowWidth;
		private bool twoX;


        /// <summary>
        /// Must be called on the UI thread after the main window exists, since the constructor
        /// casts Application.Current's MainWindow to MainWindow and creates and shows a window.
        /// </summary>
        public static void Start(FileJuggler.ViewModels.ControllerViewModel controllerViewModel)
        {
            instance = new ScreenshotHelper(controllerViewModel);
        }

        public static ScreenshotHelper Instance
        {
            get { return instance; }
        }

        private ScreenshotHelper(FileJuggler.ViewModels.ControllerViewModel controllerViewModel)
        {
            this.controllerViewModel = controllerViewModel;

            path = Path.Combine(FileJugglerCore.CoreConfig.Instance.ConfigurationPath, "Screenshots");
            // CreateDirectory would also succeed on an existing folder, so the check only skips a
            // redundant call.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            mainWindow = (MainWindow)((App)Application.Current).MainWindow;

            // Create buttons
            var button1 = new System.Windows.Controls.Button {Content = "Take screenshots x1"};
            button1.Click += StartButton1Click;

			var button2 = new System.Windows.Controls.Button {Content = "Take screenshots x2"};
            button2.Click += StartButton2Click;

            // Window for it all
            var stackPanel = new System.Windows.Controls.StackPanel();
            stackPanel.Children.Add(button1);
            stackPanel.Children.Add(button2);

            var window = new Window();
            window.Content = stackPanel;
            window.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            window.Show();

            // Background worker
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += BackgroundWorkerOnDoWork;
        }

        #region Events
        private void StartButton1Click(object sender, RoutedEventArgs routedEventArgs)
        {
            // RunWorkerAsync throws InvalidOperationException while the worker is busy, so clicks
            // during a run are ignored.
            if (backgroundWorker.IsBusy) return;
            twoX = false;
            backgroundWorker.RunWorkerAsync();
        }

	    private void StartButton2Click(object sender, RoutedEventArgs routedEventArgs)
	    {
		    if (backgroundWorker.IsBusy) return;
			twoX = true;
		    backgroundWorker.RunWorkerAsync();
	    }
	    #endregion

        private void BackgroundWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
		{
			// The suffix ends every file name SaveScreenshot builds, so the cleanup below removes
			// only files of the same size, for example "file-juggler@1000-x1.png" on an x1 run.
			fileNameMultiplier = twoX ? "x2" : "x1";
	        ShadowWidth = twoX ? 9 : 7;

	        foreach (var file in Directory.GetFiles(path))
                {
                    if (Path.GetExtension(file).ToLower() == ".png" && Path.GetFileNameWithoutExtension(file).EndsWith(fileNameMultiplier))
                    {
                        File.Delete(file);
                    }
                }

		    mainWindow.Dispatcher.Invoke(new Action(() =>
		                                                {
		                                                    // For x1, ShadowWidth 7 gives a 1014 by 657 window;
		                                                    // the rectangle starts 7 to the right of Left and is
		                                                    // 1014 - 14 = 1000 wide and 657 - 7 = 650 high.
		                                                    mainWindow.Width = 1000 + ShadowWidth*2;
		                                                    mainWindow.Height = 650 + ShadowWidth;

		                                                    if (twoX)
		                                                    {
		                                                        // For x2, ShadowWidth 9 gives a 1018 by 659 window;
		                                                        // position and size are multiplied by 1.5 with fixed
		                                                        // offsets, so the capture is (int)(1018*1.5 - 17.5)
		                                                        // = 1509 by (int)(659*1.5 - 8) = 980.
		                                                        screenGrabPosition = new Rectangle((int) (mainWindow.Left*1.5 + 9.5), (int) (mainWindow.Top*1.5 + 0.5),
		                                                                                           (int) (mainWindow.Width*1.5 - 17.5), (int) (mainWindow.Height*1.5 - 8));
		                                                    }
		                                                    else
		                                                    {
		                                                        screenGrabPosition = new Rectangle((int) mainWindow.Left + ShadowWidth, (int) mainWindow.Top,
		                                                                                            (int) mainWindow.Width - ShadowWidth*2, (int) mainWindow.Height - ShadowWidth);
		                                                    }
		                                                    
		                                                }
		        ));

		    fileNameWidth = "1000";

            GrabAll();
        }

        private void GrabAll()
        {
            var imagecount = 1;

            // Thread.Sleep runs on the worker thread, so it pauses the sequence without blocking
            // the UI, giving each change time to draw before the next capture.
            Thread.Sleep(500);
            mainWindow.Dispatcher.Invoke(new Action(() =>
                                               {
                                                   mainWindow.Activate();
                                                   mainWindow.mainTabControl.SelectedIndex = 0;
                                               }));
            Thread.Sleep(500);
            mainWindow.Dispatcher.Invoke(new Action(() =>
                                                           {
                                                               // SaveScreenshot copies the screen area in
                                                               // screenGrabPosition, so whatever is on top at that
                                                               // spot is captured; the window is only used for its
                                                               // title when no title is given.
                                                               SaveScreenshot(mainWindow, "File Juggler");
                                                               imagecount++;
                                                           }));
            Thread.Sleep(500);
            mainWindow.Dispatcher.Invoke(new Action(() => mainWindow.mainTabControl.SelectedIndex = 1));
            Thread.Sleep(500);
            mainWindow.Dispatcher.Invoke(new Action(() =>
                                                           {
                                                               SaveScreenshot(mainWindow, "File Juggler Log");
                                                               imagecount++;
                                                           }));

            // The exact-type test skips rule view models of any other type, including subclasses
            // of TreeRuleViewModel.
            foreach (var ruleitem in controllerViewModel.Rules.Where(ruleitem => ruleitem.GetType() == typeof(TreeRuleViewModel)))
            {
                var rule = (TreeRuleViewModel)ruleitem;
                
                Thread.Sleep(500);
                mainWindow.Dispatcher.Invoke(new Action(() =>
                                                        {
                                                            mainWindow.ShowRule(rule.Rule);
							                                // Raising the close request straight after showing
							                                // the rule makes the first capture show the options
							                                // closed.
							                                if (this.PleaseOptionsClosed != null)
								                                this.PleaseOptionsClosed(this, EventArgs.Empty);
                                                        }));
                // Waits two seconds, longer than the other steps, before the rule's first capture.
                Thread.Sleep(2000);
                mainWindow.Dispatcher.Invoke(new Action(() => SaveScreenshot(mainWindow, rule.Description)));

                // The options capture is taken only when both PleaseOptionsOpen and
                // PleaseOptionsClosed have subscribers; PleaseScrollToBottom is optional and
                // raised only if it has one.
                if (this.PleaseOptionsOpen != null && this.PleaseOptionsClosed != null)
                {
                    mainWindow.Dispatcher.Invoke(new Action(() =>
                                                            {
                                                                this.PleaseOptionsOpen(this, EventArgs.Empty);
                                                                if (this.PleaseScrollToBottom != null) this.PleaseScrollToBottom(this, EventArgs.Empty);
                                                            }
                        ));

                    Thread.Sleep(500);
                    mainWindow.Dispatcher.Invoke(new Action(() =>
                                                            {
                                                                SaveScreenshot(mainWindow, rule.Description + " Options");
                                                                this.PleaseOptionsClosed(this, EventArgs.Empty);
                                                            }
                        ));
                }

                // Grab variables
                var variablecount = 1;
                // Only variables of type DirectoryList get a window and a capture; the names are
                // built from the rule description and the variable title.
                foreach (var variableUsage in controllerViewModel.Controller.GetUsedVariables(rule.Rule).Where(p => p.Variable.Type == VariableType.DirectoryList))
                {
                    Thread.Sleep(500);

                    // The Func overload of Invoke returns the window to the worker thread, but
                    // closing it must go back through the Dispatcher because the window belongs to
                    // the UI thread.
                    var variableWindow = mainWindow.Dispatcher.Invoke(new Func<Window>(() =>
                        {
                            VariableViewModel viewModel = ((App) Application.Current).Variables.CreateViewModel(variableUsage.Variable);
                            var window = ((App)Application.Current).Variables.CreateWindowForVariable(viewModel);
                            window.Owner = mainWindow;
                            window.Show();
                            return window;

                        }
                        ));
                    Thread.Sleep(500);
                    mainWindow.Dispatcher.Invoke(new Action(() => SaveScreenshot(mainWindow, rule.Description + " Variables " + variableUsage.Variable.Title)));
                    Thread.Sleep(500);
                    mainWindow.Dispatcher.Invoke(new Action(() => variableWindow.Close()));

                    variablecount++;
                }

                // Restore mainwindow for second grab
                Thread.Sleep(500);

                // Removes whichever tab is selected in mainTabControl before the next rule is
                // shown.
                mainWindow.Dispatcher.Invoke((new Action(() => mainWindow.mainTabControl.Items.RemoveAt(mainWindow.mainTabControl.SelectedIndex))));

                imagecount++;
            }
        }

        private void SaveScreenshot(Window window, string title = null)
        {
            // Example: the title "File Juggler Log" on an x1 run becomes "file-juggler-log", and
            // then the full path ending "file-juggler-log@1000-x1.png".
            var filename = (title ?? window.Title).ToLower().Replace(" ", "-");
            filename = PathHelper.RemoveIllegalCharactersFromFileName(filename).Replace(",","");
            filename = Path.Combine(path, filename + "@" + fileNameWidth + "-" + fileNameMultiplier + ".png");
            while (filename.Contains("--")) filename = filename.Replace("--", "-");

            // The bitmap has the rectangle's size; CopyFromScreen copies from the rectangle's
            // top-left corner on screen to 0,0 in the bitmap.
            using (var bmpScreenCapture = new Bitmap(screenGrabPosition.Width, screenGrabPosition.Height))
            {
                using (var g = Graphics.FromImage(bmpScreenCapture))
                {
                    g.CopyFromScreen(screenGrabPosition.Left,
                                     screenGrabPosition.Top,
                                     0, 0,
                                     screenGrabPosition.Size,
                                     CopyPixelOperation.SourceCopy);
                }

                // Any file already at that path is deleted before the new image is saved.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                bmpScreenCapture.Save(filename, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Gives every file directly in the given directory a creation time picked by
        /// GetRandomDate; subfolders are not touched.
        /// </summary>
        private void SetRandomCreationDates(string path)
        {
            var random = new Random();

            foreach (var file in Directory.GetFiles(path))
            {
                File.SetCreationTime(file, GetRandomDate(random));
            }
        }

        private DateTime GetRandomDate(Random random)
        {
            var start = DateTime.Now.AddMonths(-3);
            var end = DateTime.Now;

            var range = end - start;

            // Picks a whole number of seconds from start: Random.Next excludes its upper bound,
            // and three months is about 7.9 million seconds, which fits in an int.
            var randomTest = new TimeSpan(0, 0, random.Next(0, (int)range.TotalSeconds));

            return start + randomTest;

        }

        /// <summary>
        /// GrabAll raises these on the UI thread so that subscribers can open, close and scroll the
        /// rule options view between captures.
        /// </summary>
        public event EventHandler PleaseOptionsOpen;
        public event EventHandler PleaseOptionsClosed;
        public event EventHandler PleaseScrollToBottom;
    }
}
