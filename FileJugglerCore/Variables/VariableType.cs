namespace FileJugglerCore.Variables
{
    /// <summary>
    /// Kind of a variable. The order is the order within a group in the variable list.
    /// The program names the same kinds in more than one way; the aliases share the value.
    /// </summary>
    public enum VariableType
    {
        /// <summary>Built in; the display name is its Title.</summary>
        Predefined = 0,
        ComputerName = 1,
        DirectoryList = 2,
        /// <summary>A template the user makes own variables from.</summary>
        UserCreatable = 3,
        UserInput = UserCreatable,
        Manual = UserCreatable,
        /// <summary>A variable the user made from a template; editable and deletable.</summary>
        User = 4,
        Other = User,
        Options = User,
    }
}
