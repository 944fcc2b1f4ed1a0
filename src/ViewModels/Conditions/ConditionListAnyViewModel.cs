/*
 * Editor view model for a ConditionListAny, keeping a typed reference to it beside the base
 * class's untyped condition field.
 */
using FileJugglerCore.Conditions;

namespace FileJuggler.ViewModels.Conditions
{
    class ConditionListAnyViewModel : ConditionViewModel
    {
        private ConditionListAny conditionListAny;
        public ConditionListAnyViewModel(ConditionListAny condition, ViewModelServices viewModelServices) : base(condition, viewModelServices)
        {
            conditionListAny = condition;
        }
    }
}
