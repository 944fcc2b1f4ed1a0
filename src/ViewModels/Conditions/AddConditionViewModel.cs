/*
 * Placeholder tree item that a condition list puts after its real children.
 */
namespace FileJuggler.ViewModels.Conditions
{
    public class AddConditionViewModel : TreeViewItemViewModel
    {
        public AddConditionViewModel(ConditionSwitcherViewModel parent) : base(parent)
        {
        }
    }
}
