/*
 * Gives view models the registered variables, conditions and actions, and the one shared list of
 * variable view models that all editors bind to.
 */
using System;
using System.Collections.ObjectModel;
using FileJuggler.ViewModels.Variables;

namespace FileJuggler.RegisteredClasses
{
    public interface IRegisteredClassesAccessor
    {
        RegisteredVariables Variables { get; }
        ObservableCollection<VariableViewModel> VariableViewModels { get; }
        VariableViewModel VariableViewModelByGuid(Guid id);
        RegisteredConditions Conditions { get; }
        RegisteredActions Actions { get; }
    }
}
