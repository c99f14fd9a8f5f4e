// Replacement for the unserved MahApps.Metro library: the window edge a flyout slides in from.
namespace MahApps.Metro.Controls
{
    public enum Position
    {
        Left,
        Right
    }
}
