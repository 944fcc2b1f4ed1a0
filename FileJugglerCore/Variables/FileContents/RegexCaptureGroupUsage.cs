namespace FileJugglerCore.Variables.FileContents
{
    /// <summary>
    /// Whether a regular expression variable's value is the whole match or the match's first capture group.
    /// </summary>
    public enum RegexCaptureGroupUsage
    {
        WholeMatch,
        FirstCaptureGroup
    }
}
