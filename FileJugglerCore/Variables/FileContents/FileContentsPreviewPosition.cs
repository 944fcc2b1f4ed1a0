namespace FileJugglerCore.Variables.FileContents
{
    /// <summary>
    /// Where the last extraction found its match, and its capture group if one is used, in the searched text.
    /// </summary>
    public class FileContentsPreviewPosition
    {
        public int MatchIndex { get; set; }

        public int MatchLength { get; set; }

        public int? CaptureIndex { get; set; }

        public int? CaptureLength { get; set; }
    }
}
