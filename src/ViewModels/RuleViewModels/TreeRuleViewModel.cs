/*
 * A rule in the rule tree, with its live status. Switching Enabled here saves the configuration at
 * once; a saved change made in the rule's tab shows here after the save.
 */
using FileJugglerCore;

namespace FileJuggler.ViewModels.RuleViewModels
{
    public class TreeRuleViewModel : TreeRuleItemViewModel
    {
        public TreeRuleViewModel(Rule rule, TreeViewItemViewModel parent, ViewModelServices viewModelServices) : base(rule, parent, viewModelServices)
        {
            Rule = rule;
            Status = new RuleStatusViewModel(rule.Status);
            viewModelServices.MessageDispatcher.ConfigurationSaved += (sender, args) => OnPropertyChanged("Enabled");
        }

        public Rule Rule { get; }

        public RuleStatusViewModel Status { get; }

        public bool Enabled
        {
            get { return Rule.Enabled; }
            set
            {
                Rule.Enabled = value;
                OnPropertyChanged("Enabled");
                viewModelServices.MessageDispatcher.RequestSaveRuleItem(null);
            }
        }
    }
}
