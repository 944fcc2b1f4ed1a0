/*
 * The registered-classes accessor of the running program. The variable view-model list starts
 * empty; ControllerViewModel fills it from the controller's variables.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using FileJuggler.ViewModels.Variables;
using FileJugglerCore;

namespace FileJuggler.RegisteredClasses
{
    public class RegisteredClassesAccessor : IRegisteredClassesAccessor
    {
        /// <summary>
        /// Variables is the only registry built from the controller; conditions and actions are
        /// read from AppConfig's registrations at construction.
        /// </summary>
        public RegisteredClassesAccessor(Controller controller)
        {
            Variables = new RegisteredVariables(controller);
            Conditions = new RegisteredConditions();
            Actions = new RegisteredActions();
        }

        public RegisteredVariables Variables { get; }
        /// <summary>
        /// Created once and never replaced, so bindings to it keep seeing later additions.
        /// </summary>
        public ObservableCollection<VariableViewModel> VariableViewModels { get; } = new ObservableCollection<VariableViewModel>();
        public RegisteredConditions Conditions { get; }
        public RegisteredActions Actions { get; }

        /// <summary>
        /// Searches the shared list in order and returns null when no view model has the id,
        /// including before the list is filled.
        /// </summary>
        public VariableViewModel VariableViewModelByGuid(Guid id)
        {
            return VariableViewModels.FirstOrDefault(v => v.Id == id);
        }
    }
}
