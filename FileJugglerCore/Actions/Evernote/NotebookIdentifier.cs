namespace FileJugglerCore.Actions.Evernote
{
    /// <summary>
    /// One notebook of the user's Evernote account; Default marks the account's default notebook. Equal by Guid, so a
    /// refreshed notebook list still holds the notebook selected from the previous one.
    /// </summary>
    public class NotebookIdentifier
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public bool Default { get; set; }

        public override bool Equals(object obj) => obj is NotebookIdentifier other && other.Guid == Guid;

        public override int GetHashCode() => Guid?.GetHashCode() ?? 0;
    }
}
