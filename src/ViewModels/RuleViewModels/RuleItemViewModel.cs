/*
 * Base of the detail view models that a rule or group tab edits. Edits go straight to the rule
 * item and set Modified; Save asks, through the dispatcher, for the configuration to be saved, and
 * Close asks for the tab to be closed. Closing with unsaved edits (the tab's "No" to saving) puts
 * back the rule item as it was last saved and saves it, since another save may have written the edits.
 */
using FileJugglerCore;

namespace FileJuggler.ViewModels.RuleViewModels
{
    public abstract class RuleItemViewModel : BaseViewModel
    {
        protected readonly ViewModelServices viewModelServices;
        private bool modified;
        private RuleItem saved;

        protected RuleItemViewModel(RuleItem ruleItem, ViewModelServices viewModelServices)
        {
            RuleItem = ruleItem;
            this.viewModelServices = viewModelServices;
            saved = (RuleItem)ruleItem.Clone();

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
            saved = (RuleItem)RuleItem.Clone();
            Modified = false;
        }

        public void Close()
        {
            if (Modified)
            {
                Restore(saved);
                viewModelServices.MessageDispatcher.RequestSaveRuleItem(this);
            }
            viewModelServices.MessageDispatcher.RequestCloseRuleItem(this, this);
        }

        protected virtual void Restore(RuleItem savedItem)
        {
            RuleItem.Description = savedItem.Description;
        }
    }
}
