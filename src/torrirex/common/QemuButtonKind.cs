/*
 * Lists a keyboard key and the left, middle and right mouse buttons as separate input kinds.
 */
namespace torrirex.common
{
    public enum QemuButtonKind
    {
        Key,
        MouseLeft,
        MouseMiddle,
        MouseRight,
    }
}
