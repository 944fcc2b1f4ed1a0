/*
 * Window message identifiers, the message type of NativeMethods.MessageHandler.
 */
namespace Microsoft.Shell
{
    public enum WM
    {
    }
}
