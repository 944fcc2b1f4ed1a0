/*
 * Window message identifiers, the message type of NativeMethods.MessageHandler.
 */
namespace Microsoft.Shell
{
    public enum WM
    {
        NULL = 0x0000,
        CREATE = 0x0001,
        DESTROY = 0x0002,
        CLOSE = 0x0010,
        QUIT = 0x0012,
        COPYDATA = 0x004A,
    }
}
