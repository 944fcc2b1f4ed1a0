/*
 * Lists the controller's rules, each with an enable checkbox and Edit and Delete buttons. It opens
 * each rule for editing as a tab in the TabControl named "mainTabControl" in the hosting window.
 * openedRules maps each rule view model to its tab, so editing the same rule again reselects that
 * tab. Deleting a rule closes its tab and then removes the rule from the controller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FileJuggler.ViewModels;
using System.Collections.Generic;
using System.Windows.Interop;

namespace FileJuggler.Controls
{
    public partial class RuleListView : UserControl
    {
        /// <summary>
        /// Keys compare by reference because RuleViewModel does not override Equals. An entry can
        /// outlive its tab if the tab is closed elsewhere, which EditRule checks for.
        /// </summary>
        private Dictionary<RuleViewModel, RuleTabItem> openedRules;

        private TabControl mainTabControl;
        private TabControl MainTabControl
        {
            get
            {
                // The lookup is deferred because the control has no window until it sits in a
                // visual tree, and the result is cached after the first success. It throws if
                // there is no window or no such element, and the cast throws if the element is not
                // a TabControl.
                if (mainTabControl == null)
                {
                    Window window = Window.GetWindow(this);

                    if (window != null)
                    {
                        this.mainTabControl = (TabControl)window.FindName("mainTabControl");
                    }

                    if (mainTabControl == null)
                    {
                        throw new Exception("mainTabControl was not found.");
                    }
                }
                return mainTabControl;
            }
        }

        public RuleListView()
        {
            InitializeComponent();

            openedRules = new Dictionary<RuleViewModel, RuleTabItem>();
        }
      
        private Boolean enabled = true;
        public Boolean Enabled
        {
            get { return enabled; }

            set
            {
                enabled = value;
                UpdateCheckboxEnabled();
            }
        }

        private void UpdateCheckboxEnabled()
        {
            // Only rules in the list at this moment are updated; a rule added later keeps its own
            // CanEnable, which starts true.
            foreach (RuleViewModel rvm in listView.Items)
            {
                rvm.CanEnable = enabled;
            }
        }

        private void NewButtonClick(object sender, RoutedEventArgs e)
        {
            this.AddNewRule();
        }

        public void AddNewRule()
        {
            // DataContext must be a ControllerViewModel, or this cast throws.
            ControllerViewModel cvm = (ControllerViewModel)DataContext;

            RuleViewModel rvm = cvm.AddRule();

            EditRule(rvm);
        }

        private void DeleteButtonClick(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;

            RuleViewModel rvm = (RuleViewModel)b.Tag;

            // The rule's tab is closed and its map entry dropped before the rule leaves the
            // controller.
            if (openedRules.ContainsKey(rvm))
            {
                MainTabControl.Items.Remove(openedRules[rvm]);
                openedRules.Remove(rvm);
            }
            
            ControllerViewModel cvm = (ControllerViewModel)DataContext;

            cvm.Rules.Remove(rvm);
        }

        private void EditButtonClick(object sender, RoutedEventArgs e)
        {    
            Button senderButton = (Button)sender;

            RuleViewModel rvm = (RuleViewModel)senderButton.Tag;
        
            // The rule is switched off before it is opened, which also marks it Modified.
            rvm.Enabled = false;
            EditRule(rvm);
        }

        public void EditRule(RuleViewModel rvm)
        {
            RuleTabItem rtb;
            // If there is no entry, rtb stays null. Items.Contains(null) is false, so the branch
            // below just clears the missing key. A stale entry whose tab was closed is dropped in
            // the same way and then rebuilt.
            openedRules.TryGetValue(rvm, out rtb);


            if (!MainTabControl.Items.Contains(rtb))
            {
                openedRules.Remove(rvm);
                rtb = null;
            }

            if (rtb == null)
            {
                rtb = new RuleTabItem(rvm);
                MainTabControl.Items.Add(rtb);
                openedRules[rvm] = rtb;
            }

            MainTabControl.SelectedItem = rtb;
        }

        private void ListViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The description column fills what the Active column leaves; for example, a width of
            // 500 with a 60-wide Active column gives 440.
            DescriptionColumn.Width = e.NewSize.Width - ActiveColumn.ActualWidth;
        }

        private void GridViewColumnHeader_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            // Same split, recomputed when the Active header resizes rather than the list.
            DescriptionColumn.Width = listView.ActualWidth - e.NewSize.Width;
        }
    }
}
