/*
 * Tab view model for a rule group; the base class handles its description, saving and closing.
 */
using FileJugglerCore;

namespace FileJuggler.ViewModels.RuleViewModels
{
    public class RuleGroupViewModel : RuleItemViewModel
    {
        public RuleGroupViewModel(RuleGroup ruleGroup, ViewModelServices viewModelServices) : base(ruleGroup, viewModelServices)
        {
            RuleGroup = ruleGroup;
        }

        public RuleGroup RuleGroup { get; }
    }
}
