namespace FileJugglerCore.Variables.FileContents
{
    /// <summary>
    /// One entry of a dictionary variable: when Find is found in the file's contents, the value is Return.
    /// </summary>
    public class VariableDictionaryItem
    {
        public string Find { get; set; }

        public string Return { get; set; }
    }
}
