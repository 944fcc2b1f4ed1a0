namespace FileJuggler.Controls
{
    /// <summary>
    /// Which variables SelectVariableWindow lists: all, those usable as a condition, or those usable
    /// as a text search replacement.
    /// </summary>
    public enum SelectVariableFilter
    {
        None,
        ConditionVariables,
        TextSearchVariables
    }
}
