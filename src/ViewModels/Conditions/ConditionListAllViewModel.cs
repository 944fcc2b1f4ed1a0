/*
 * Editor view model for a ConditionListAll, keeping a typed reference to it beside the base
 * class's untyped condition field.
 */
using FileJugglerCore.Conditions;

namespace FileJuggler.ViewModels.Conditions
{
    class ConditionListAllViewModel : ConditionViewModel
    {
        private ConditionListAll conditionListAll;
        public ConditionListAllViewModel(ConditionListAll condition, ViewModelServices viewModelServices) : base(condition, viewModelServices)
        {
            conditionListAll = condition;
        }
    }
}
