/*
 * Wraps one variable for the editors. Id, Title and Type write through to the variable, because a
 * new variable reaches the controller as the wrapped object. Description is the help text that a
 * variable's edit window shows.
 */
using System;
using FileJugglerCore.Variables;

namespace FileJuggler.ViewModels.Variables
{
    public class VariableViewModel : BaseViewModel
    {
        public VariableViewModel(Variable variable)
        {
            Variable = variable;
        }

        public Variable Variable { get; }

        public Guid Id
        {
            get { return Variable.Id; }
            set
            {
                Variable.Id = value;
                OnPropertyChanged("Id");
            }
        }

        public string Title
        {
            get { return Variable.Title; }
            set
            {
                Variable.Title = value;
                OnPropertyChanged("Title");
            }
        }

        public VariableType Type
        {
            get { return Variable.Type; }
            set
            {
                Variable.Type = value;
                OnPropertyChanged("Type");
            }
        }

        public string Name => Variable.Name;
        public string Group => Variable.Group;
        public int GroupOrder => Variable.GroupOrder;
        public int Order => Variable.Order;
        public Type ConditionType => Variable.ConditionType;
        public bool Primary => Variable.Primary;

        public string Description { get; set; }
    }
}
