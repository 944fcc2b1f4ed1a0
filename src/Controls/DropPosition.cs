namespace FileJuggler.Controls
{
    /// <summary>
    /// Where a dragged rule lands relative to the item under the pointer.
    /// </summary>
    public enum DropPosition
    {
        Above,
        Below,
        Inside
    }
}
