/*
 * Code-behind for the main window. It builds a ControllerViewModel from the application's
 * controller, makes it the data context, and turns view-model requests into operations on the tabs
 * of mainTabControl. Rule and rule-group tabs are opened or reselected by EditRuleItem and removed
 * by CloseRuleItem, both reached through events on the controller view model or the shared
 * ViewModelMessageDispatcher. Each secondary dialog is held in a field while it is open and
 * cleared in its Closing handler, so a repeat request reuses the live instance. On load it
 * refreshes the title from the license and may show one start-up dialog. On close it hides instead
 * of exiting while enabled rules exist.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using FileJuggler.Controls;
using FileJuggler.ViewModels;
using FileJuggler.ViewModels.RuleViewModels;

using FileJugglerCore;

namespace FileJuggler
{
	public partial class MainWindow
	{

		/// <summary>
		/// Created once in the constructor and also used as DataContext; later handlers read it for
		/// rule state, the log view, and import or export.
		/// </summary>
		public FileJuggler.ViewModels.ControllerViewModel controllerViewModel;

		/// <summary>
		/// Each dialog field is null unless that dialog is open, because every Closing handler
		/// below resets its own field.
		/// </summary>
		TrialWindow trialWindow;
		TrialStartWindow trialStartWindow;
		AboutWindow aboutWindow;

		UpdateWindow updateWindow;

		LogSettingsWindow logSettingsWindow;

		/// <summary>
		/// Both are read from App.Current when the field initializers run, so the application
		/// object and its License must exist before this window is constructed.
		/// </summary>
		private readonly FileJuggler.App app = (FileJuggler.App)App.Current;
		private readonly FileJuggler.LicenseHelper license = ((FileJuggler.App)App.Current).License;

		/// <summary>
		/// Shared with ControllerViewModel; its MessageDispatcher carries the show-in-log and close
		/// requests handled in this class.
		/// </summary>
		private readonly ViewModelServices viewModelServices;

		public MainWindow()
		{
			this.InitializeComponent();

			// The services object is built first because the view model created next receives it.
			viewModelServices = new ViewModelServices(app.RegisteredClassesAccessor, new ViewModelMessageDispatcher(), app.Controller.ControllerState.Evernote); 

			this.controllerViewModel = new ControllerViewModel(app.Controller, viewModelServices);
			// The view model's show requests open or reselect an editor tab through EditRuleItem.
			this.controllerViewModel.ShowRuleItemRequested += this.EditRuleItem;
			this.DataContext = this.controllerViewModel;

			this.viewModelServices.MessageDispatcher.ShowRuleItemInLogRequested += this.ShowRuleItemInLog;
			this.viewModelServices.MessageDispatcher.CloseRuleItemRequested += this.CloseRuleItem;
		}

		/// <summary>
		/// Switches to the first LogTabItem found in mainTabControl; if there is none, the
		/// selection stays as it is.
		/// </summary>
		void ShowRuleItemInLog(object sender, RuleItem ruleItem)
		{
			foreach (object item in this.mainTabControl.Items)
			{
				if (item is LogTabItem)
				{
					this.mainTabControl.SelectedItem = item;
					return;
				}
			}
		}

		/// <summary>
		/// Refreshes the title and register item, syncs the auto-start checkbox, then shows at most
		/// one dialog. The first branch is a trial that began in this run whose start window hasn't
		/// been shown yet. The second is a TrialStartWindow built with false when the
		/// exception-reporting consent setting has no value. The third is the trial window, for an
		/// unlicensed copy past day 30 that hasn't shown it in this run.
		/// </summary>
		void WindowLoaded(object sender, RoutedEventArgs e)
		{
			FileJugglerCore.ExceptionReporting.ExceptionReportingConsentRegistrySetting exceptionReportingConsentSetting = new FileJugglerCore.ExceptionReporting.ExceptionReportingConsentRegistrySetting();

			UpdateRegistrationStatus();

			this.AutoStartEnabled.IsChecked = AutoStart.IsAutoStartEnabled();

		   if (license.TrialStartedNow && !license.TrialStartWindowShownInThisExecution)
		   {
				if (trialStartWindow == null)
				{
					trialStartWindow = new TrialStartWindow(true);
					trialStartWindow.Owner = this;
					// ShowDialog blocks until the window closes; this handler marks the start
					// window as shown for this execution, so a later load skips this branch, and
					// then refreshes the title.
					trialStartWindow.Closing += delegate(object c, System.ComponentModel.CancelEventArgs r)
						{
							UpdateRegistrationStatus();
							trialStartWindow = null;
							license.TrialStartWindowShownInThisExecution = true;
							UpdateRegistrationStatus();
						};
				}

				trialStartWindow.ShowDialog();
		   }
			else if(exceptionReportingConsentSetting.HasValue() == false)
		   {
				if (trialStartWindow == null)
				{
					trialStartWindow = new TrialStartWindow(false);
					trialStartWindow.Owner = this;
					trialStartWindow.Closing += delegate(object c, System.ComponentModel.CancelEventArgs t) { trialStartWindow = null; };
				}

				trialStartWindow.ShowDialog();
		   }
		   else if (license.IsLicensed == false && license.CurrentTrialDays > 30 && license.TrialWindowShownInThisExecution == false)
			{
				ShowTrialWindow();
			}
		}

		/// <summary>
		/// Called again after the trial, trial-start and about dialogs close, so the title follows
		/// license changes. An unlicensed copy on day 12 gets the title ending "day 12 of trial
		/// period" and a visible register item.
		/// </summary>
		public void UpdateRegistrationStatus()
		{
			if (this.license.IsLicensed)
			{
				this.Title = "File Juggler";
				this.RegisterMenuItem.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.Title = "File Juggler - day " + this.license.CurrentTrialDays + " of trial period";
				this.RegisterMenuItem.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Lets the user drag the window by pressing the left button on the window background or on
		/// the tab control itself; presses inside child controls have a different Source and are
		/// ignored.
		/// </summary>
		void WindowMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.Source == this || e.Source == this.mainTabControl)
			{
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					this.DragMove();
				}
			}
		}

		/// <summary>
		/// The close proceeds when the app is shutting down, when no rules are enabled, or when the
		/// window is already hidden. Otherwise it may offer auto-start, shows a tray notice the
		/// first time (recorded in controller state) and calls Incentives.WindowClose on later
		/// closes, then hides the window and cancels the close so rules keep running.
		/// </summary>
		void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		   if (app.ShuttingDown == false && this.controllerViewModel.HasEnabledRules && this.Visibility == Visibility.Visible)
			{
				// Asked only while auto-start is off; a Yes writes the setting and checks the box
				// so the menu stays in sync.
				if(AutoStart.IsAutoStartEnabled() == false && MessageBox.Show("To keep your rules active after your computer is restarted, File Juggler must be running.\r\n\r\nDo you want to start File Juggler automatically when your computer starts?", "Start File Juggler automatically?",  MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					AutoStart.SetAutoStart();
					this.AutoStartEnabled.IsChecked = true;
				}

				if (this.controllerViewModel.ControllerState.Messages.RulesAreStillRunningMessageshown == false)
				{
					app.NotificationIcon.ShowInfo("FileJuggler is still running", "FileJuggler is keeping your rules active.");
					this.controllerViewModel.ControllerState.Messages.RulesAreStillRunningMessageshown = true;
				}
				else
				{
					((FileJuggler.App)App.Current).Incentives.WindowClose();
				}

				// The window is hidden and the close cancelled, so the process keeps running; a
				// later close of the hidden window fails the visibility test above and goes
				// through.
				this.Hide();
				e.Cancel = true;
			}
		}
		/// <summary>
		/// Opens the editor for a rule or rule group. It reselects an existing tab for the same
		/// item, or else builds a RuleTabItem or RuleGroupTabItem according to the view model's
		/// type, appends it and selects it.
		/// </summary>
		void EditRuleItem(object sender, RuleItemViewModel ruleItemViewModel)
		{
			foreach (var itemObject in this.mainTabControl.Items)
			{
				RuleTabItem ruleTabItem = itemObject as RuleTabItem;
				// Tabs are matched on the underlying core item by reference, so a different view
				// model for the same rule still finds its tab.
				if (ruleTabItem != null && ruleTabItem.RuleViewModel.Rule == ruleItemViewModel.RuleItem)
				{
					this.mainTabControl.SelectedItem = itemObject;
					return;
				}

				RuleGroupTabItem ruleGroupTabItem = itemObject as RuleGroupTabItem;
				if (ruleGroupTabItem != null && ruleGroupTabItem.RuleGroupViewModel.RuleGroup == ruleItemViewModel.RuleItem)
				{
					this.mainTabControl.SelectedItem = itemObject;
					return;
				}
			}

			TabItem tabItem = null;

			RuleViewModel ruleViewModel = ruleItemViewModel as RuleViewModel;
			if (ruleViewModel != null)
			{
				tabItem = new RuleTabItem(ruleViewModel);
			}

			RuleGroupViewModel ruleGroupViewModel = ruleItemViewModel as RuleGroupViewModel;
			if (ruleGroupViewModel != null)
			{
				tabItem = new RuleGroupTabItem(ruleGroupViewModel);
			}

			this.mainTabControl.Items.Add(tabItem);
			this.mainTabControl.SelectedItem = tabItem;
		}

		/// <summary>
		/// Here the match is on the view model instance itself. A rule tab has its file listing
		/// cancelled before removal, and after either kind is removed the first tab is selected.
		/// Removing inside the foreach works because the method returns at once.
		/// </summary>
		void CloseRuleItem(object sender, RuleItemViewModel ruleItemViewModel)
		{
			foreach (var itemObject in this.mainTabControl.Items)
			{
				RuleTabItem ruleTabItem = itemObject as RuleTabItem;
				if (ruleTabItem != null && ruleTabItem.RuleViewModel == ruleItemViewModel)
				{
					ruleTabItem.CancelFileList();
					this.mainTabControl.Items.Remove(itemObject);
					this.mainTabControl.SelectedIndex = 0;
					return;
				}

				RuleGroupTabItem ruleGroupTabItem = itemObject as RuleGroupTabItem;
				if (ruleGroupTabItem != null && ruleGroupTabItem.RuleGroupViewModel == ruleItemViewModel)
				{
					this.mainTabControl.Items.Remove(itemObject);
					this.mainTabControl.SelectedIndex = 0;
					return;
				}
			}
		}

		/// <summary>
		/// Routes through the dispatcher's EditRuleItemRequested event instead of calling
		/// EditRuleItem directly, so the tab is opened by whatever subscribes to that event.
		/// </summary>
		public void ShowRule(FileJugglerCore.Rule rule)
		{
			this.viewModelServices.MessageDispatcher.RequestEditRuleItem(this, rule);
		}

		/// <summary>
		/// Opens the button's context menu below it at a fixed width of 200 on a normal click; WPF
		/// opens a ContextMenu only on right click by itself.
		/// </summary>
		void SettingsButtonClick(object sender, RoutedEventArgs e)
		{
			if (sender != null)
			{
				var btn = (FrameworkElement)sender;
				if (btn.ContextMenu != null)
				{
					btn.ContextMenu.PlacementTarget = btn;
					btn.ContextMenu.Width = 200;
					btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
					btn.ContextMenu.IsOpen = true;
				}
			}
		}

		void AboutMenuItemClick(object sender, RoutedEventArgs e)
		{
			if (this.aboutWindow == null)
			{
				this.aboutWindow = new AboutWindow();
				this.aboutWindow.Owner = this;
				this.aboutWindow.Closing += delegate(object c, System.ComponentModel.CancelEventArgs o)
				{
					UpdateRegistrationStatus();
					this.aboutWindow = null;
				};
			}

			this.aboutWindow.ShowDialog();
		}

		private void UpdateAvailableMenuItemClick(object sender, RoutedEventArgs e)
		{
			ShowUpdateWindow();
		}

		/// <summary>
		/// Only shows the update menu item; nothing in this class hides it again.
		/// </summary>
		public void ShowUpdateMenuItem()
		{
			this.UpdateInfoMenuItem.Visibility = Visibility.Visible;
		}

		public void ShowUpdateWindow()
		{
			if (this.updateWindow == null)
			{
				this.updateWindow = new UpdateWindow();
				this.updateWindow.Owner = this;
				this.updateWindow.Closing += delegate(object c, System.ComponentModel.CancelEventArgs e)
				{
					this.updateWindow = null;
				};
			}

			this.updateWindow.ShowDialog();
		}

		/// <summary>
		/// Used by the register menu item and by the day-30 check in WindowLoaded. Closing it marks
		/// the trial window as shown for this run, which keeps WindowLoaded from opening it again.
		/// </summary>
		public void ShowTrialWindow()
		{
			if (this.trialWindow == null)
			{
				this.trialWindow = new TrialWindow();
				this.trialWindow.Owner = this;
				this.trialWindow.Closing += delegate(object c, System.ComponentModel.CancelEventArgs e)
				{
					this.trialWindow = null;
					this.license.TrialWindowShownInThisExecution = true;
					this.UpdateRegistrationStatus();
				};
			}

			this.trialWindow.ShowDialog();
		}

		private void RegisterClick(object sender, RoutedEventArgs e)
		{
			ShowTrialWindow();
		}

		/// <summary>
		/// Click fires after the check state has toggled, so IsChecked is read as the requested
		/// auto-start state.
		/// </summary>
		private void AutoStartEnabledClick(object sender, RoutedEventArgs e)
		{
			if (this.AutoStartEnabled.IsChecked)
			{
				AutoStart.SetAutoStart();
			}
			else
			{
				AutoStart.UnSetAutoStart();
			}
		}

		private void FeedbackMenuItem_OnClick(object sender, RoutedEventArgs e)
		{
			// Opens the feedback page with the shell's default handler for web addresses.
			Process.Start("https://www.product-site.example/feedback?utm_source=app&utm_medium=feedback");
		}

		/// <summary>
		/// Reruns the log search each time the log tab becomes selected. SelectionChanged also
		/// bubbles up from nested selectors, so the source must be a TabControl whose selected item
		/// is a LogTabItem.
		/// </summary>
		private void MainTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			TabControl mainTabControl = e.Source as TabControl;
		
			if(mainTabControl != null && mainTabControl.SelectedItem is LogTabItem)
			{
				this.controllerViewModel.LogViewModel.Search();
			}
		}

		/// <summary>
		/// Suggests a default file name; any exception from the export is shown with its message
		/// instead of being propagated.
		/// </summary>
		private void ExportRulesMenuItem_Click(object sender, RoutedEventArgs e)
		{
			SaveFileDialog fileDialog = new SaveFileDialog();
			fileDialog.FileName = "FileJuggler Configuration.xml";
			fileDialog.Filter = "XML File|*.xml";
			if (fileDialog.ShowDialog() == true)
			{
				try
				{
					this.controllerViewModel.ExportConfiguration(fileDialog.FileName);
					MessageBox.Show("Configuration has been saved to " + fileDialog.FileName, "Export Configuration", MessageBoxButton.OK, MessageBoxImage.Information);
				}
				catch (Exception ex)
				{
					MessageBox.Show("Could not save configuration file \r\n\r\n" + ex.Message, "Export Configuration", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// The summary is built from both counts. Zero rules and zero variables give the
		/// nothing-imported text. Three rules and two variables give "3 rules imported.", a blank
		/// line, then "2 variables imported.". Zero rules and two variables give only the variables
		/// line.
		/// </summary>
		private void ImportRules_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog fileDialog = new OpenFileDialog();
			fileDialog.Filter = "XML File|*.xml";
			if (fileDialog.ShowDialog() == true)
			{
				try
				{
					int rulesImported;
					int variablesImported;

					this.controllerViewModel.ImportConfiguration(fileDialog.FileName, out rulesImported, out variablesImported);

					string resultText = "";

					if (rulesImported == 0 && variablesImported ==0)
					{
						resultText = "Nothing imported. Import file doesn't contain any rules or variables that is not in the current configuration.";
					}

					if (rulesImported > 0)
					{
						resultText = rulesImported + " rules imported.";
					}

					if (rulesImported > 0 && variablesImported > 0)
					{
						resultText = resultText + "\r\n\r\n";
					}

					if (variablesImported > 0)
					{
						resultText = resultText + variablesImported + " variables imported.";
					}

					MessageBox.Show(resultText, "Import Configuration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				catch (Exception ex)
				{
					MessageBox.Show("Could not import configuration file \r\n\r\n" + ex.Message, "Import Configuration", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		private void LogSettings_Click(object sender, RoutedEventArgs e)
		{
			if (this.logSettingsWindow == null)
			{
				// The settings window is given the controller view model so it can work on the
				// same state.
				this.logSettingsWindow = new LogSettingsWindow(this.controllerViewModel);
				this.logSettingsWindow.Owner = this;
				this.logSettingsWindow.Closing += delegate(object c, System.ComponentModel.CancelEventArgs o)
				{
					this.logSettingsWindow = null;
				};
			}

			this.logSettingsWindow.ShowDialog();
		}
	}
}
