namespace FileJuggler.ViewModels.Actions
{
    /// <summary>
    /// Which file later actions act on after a copy: the source file or the copy.
    /// </summary>
    public enum FollowMode
    {
        SourceFile,
        TargetFile
    }
}
