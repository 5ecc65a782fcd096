// Part of the stand-in for the HandyControl library (not served by the package registry).
namespace HandyControl.Controls
{
    // Ride only uses it as an owner type handed on to System.Windows.Window-based dialogs.
    public class Window : System.Windows.Window { }
}
