namespace FileJugglerCore.Variables
{
    /// <summary>A variable that a rule uses in its conditions or actions.</summary>
    public class VariableUsage
    {
        public VariableUsage(Variable variable)
        {
            Variable = variable;
        }

        public Variable Variable { get; }
    }
}
