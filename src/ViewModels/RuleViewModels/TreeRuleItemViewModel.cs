/*
 * Base of the rule tree's items. Its commands ask, through the dispatcher, for the item to be
 * edited, copied (the copy opens for editing), deleted or shown in the log. The description shown
 * is re-read whenever the configuration has been saved.
 */
using FileJugglerCore;

namespace FileJuggler.ViewModels.RuleViewModels
{
    public abstract class TreeRuleItemViewModel : TreeViewItemViewModel
    {
        protected readonly ViewModelServices viewModelServices;

        protected TreeRuleItemViewModel(RuleItem ruleItem, TreeViewItemViewModel parent, ViewModelServices viewModelServices) : base(parent)
        {
            RuleItem = ruleItem;
            this.viewModelServices = viewModelServices;
            var dispatcher = viewModelServices.MessageDispatcher;

            EditCommand = new RelayCommand(() => dispatcher.RequestEditRuleItem(this, RuleItem)) { IsEnabled = true };
            CopyCommand = new RelayCommand(() => dispatcher.RequestCopyRuleItem(this, RuleItem, true)) { IsEnabled = true };
            DeleteCommand = new RelayCommand(() => dispatcher.RequestDeleteRuleItem(this, RuleItem)) { IsEnabled = true };
            ShowInLogCommand = new RelayCommand(() => dispatcher.RequestShowRuleItemInLog(RuleItem)) { IsEnabled = true };

            dispatcher.ConfigurationSaved += (sender, args) => OnPropertyChanged("Description");
        }

        public RuleItem RuleItem { get; }

        public string Description => RuleItem.Description;

        public RelayCommand EditCommand { get; }
        public RelayCommand CopyCommand { get; }
        public RelayCommand DeleteCommand { get; }
        public RelayCommand ShowInLogCommand { get; }
    }
}
