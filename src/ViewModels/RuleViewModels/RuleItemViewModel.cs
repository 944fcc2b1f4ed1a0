/*
 * Base of the detail view models that a rule or group tab edits. Edits go straight to the rule
 * item and set Modified; Save asks, through the dispatcher, for the configuration to be saved, and
 * Close asks for the tab to be closed.
 */
using FileJugglerCore;

namespace FileJuggler.ViewModels.RuleViewModels
{
    public abstract class RuleItemViewModel : BaseViewModel
    {
        protected readonly ViewModelServices viewModelServices;
        private bool modified;

        protected RuleItemViewModel(RuleItem ruleItem, ViewModelServices viewModelServices)
        {
            RuleItem = ruleItem;
            this.viewModelServices = viewModelServices;

            SaveCommand = new RelayCommand(Save) { IsEnabled = true };
            SaveAndCloseCommand = new RelayCommand(() => { Save(); Close(); }) { IsEnabled = true };
        }

        public RuleItem RuleItem { get; }

        public RelayCommand SaveCommand { get; }
        public RelayCommand SaveAndCloseCommand { get; }

        public string Description
        {
            get { return RuleItem.Description; }
            set
            {
                RuleItem.Description = value;
                OnPropertyChanged("Description");
                Modified = true;
            }
        }

        public bool Modified
        {
            get { return modified; }
            protected set
            {
                modified = value;
                OnPropertyChanged("Modified");
            }
        }

        public void Save()
        {
            viewModelServices.MessageDispatcher.RequestSaveRuleItem(this);
            Modified = false;
        }

        public void Close()
        {
            viewModelServices.MessageDispatcher.RequestCloseRuleItem(this, this);
        }
    }
}
