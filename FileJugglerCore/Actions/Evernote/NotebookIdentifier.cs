namespace FileJugglerCore.Actions.Evernote
{
    /// <summary>One notebook of the user's Evernote account; Default marks the account's default notebook.</summary>
    public class NotebookIdentifier
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public bool Default { get; set; }
    }
}
