using FileJuggler.ViewModels;

namespace FileJuggler.Controls
{
    /// <summary>
    /// A group node of the variable tree in SelectVariableWindow.
    /// </summary>
    public class VariableTreeGroupViewModel : TreeViewItemViewModel
    {
        public VariableTreeGroupViewModel(string group) : base(null)
        {
            Title = group;
        }

        public string Title { get; }
    }
}
