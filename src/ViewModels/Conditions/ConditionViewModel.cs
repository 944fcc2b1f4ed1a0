/*
 * Base for the editor of a single condition: keeps the model condition and the shared services,
 * and exposes the registered variables for binding.
 */
using System.Collections.ObjectModel;
using FileJuggler.ViewModels.Variables;
using FileJugglerCore.Conditions;

namespace FileJuggler.ViewModels.Conditions
{
    public abstract class ConditionViewModel : BaseViewModel
    {
        protected Condition condition;
        protected ViewModelServices viewModelServices { get; }
        public ConditionViewModel(Condition condition, ViewModelServices viewModelServices)
        {
            this.condition = condition;
            this.viewModelServices = viewModelServices;
        }

        /// <summary>
        /// Read through the services on each access rather than cached.
        /// </summary>
        public ObservableCollection<VariableViewModel> Variables => viewModelServices.RegisteredClassesAccessor.VariableViewModels;

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }
    }
}
