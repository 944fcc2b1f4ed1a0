namespace FileJuggler.Controls
{
    /// <summary>
    /// Whether a path select browses for a folder or for a file.
    /// </summary>
    public enum PathSelectType
    {
        DirectorySelect,
        FileSelect
    }
}
