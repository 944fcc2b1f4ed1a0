using System;

namespace FileJugglerCore.Conditions
{
    /// <summary>A condition on the value of the variable VariableId.</summary>
    public abstract class VariableCondition : Condition
    {
        public Guid VariableId { get; set; }
    }
}
