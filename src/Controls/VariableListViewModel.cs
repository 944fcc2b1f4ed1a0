/*
 * Wraps a variable view model as a node of the variable tree. Its type and title are read through
 * to the wrapped object on each access, so the node shows the variable's current values.
 */
using FileJuggler.ViewModels;
using FileJuggler.ViewModels.Variables;
using FileJugglerCore.Variables;

namespace FileJuggler.Controls
{
    /// <summary>
    /// A variable node of the variable tree in SelectVariableWindow.
    /// </summary>
    public class VariableListViewModel : TreeViewItemViewModel
    {
        public VariableListViewModel(VariableViewModel variableViewModel, TreeViewItemViewModel parent) : base(parent)
        {
            VariableViewModel = variableViewModel;
        }

        public VariableViewModel VariableViewModel { get; }
        public VariableType Type => VariableViewModel.Type;
        public string Title => VariableViewModel.Title;
    }
}
