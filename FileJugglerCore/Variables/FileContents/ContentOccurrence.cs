namespace FileJugglerCore.Variables.FileContents
{
    /// <summary>
    /// Which match in the file's contents gives the value.
    /// </summary>
    public enum ContentOccurrence
    {
        First,
        Last
    }
}
