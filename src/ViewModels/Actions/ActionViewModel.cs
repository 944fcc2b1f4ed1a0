/*
 * Base of the action editors. A property change counts as a change of the action, and raises
 * ActionModified, unless the caller passes false (used for view state such as an expanded options
 * panel).
 */
using System;
using System.Collections.ObjectModel;
using FileJuggler.ViewModels.Variables;

namespace FileJuggler.ViewModels.Actions
{
    public abstract class ActionViewModel : BaseViewModel
    {
        protected ViewModelServices viewModelServices { get; }

        protected ActionViewModel(ViewModelServices viewModelServices)
        {
            this.viewModelServices = viewModelServices;
        }

        public ObservableCollection<VariableViewModel> Variables => viewModelServices.RegisteredClassesAccessor.VariableViewModels;

        public event EventHandler ActionModified;

        protected override void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName, true);
        }

        protected void OnPropertyChanged(string propertyName, bool actionModified)
        {
            base.OnPropertyChanged(propertyName);
            if (actionModified)
            {
                ActionModified?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
