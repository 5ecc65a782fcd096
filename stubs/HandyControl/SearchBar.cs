// Part of the stand-in for the HandyControl library (not served by the package registry).
namespace HandyControl.Controls
{
    // Ride only uses the search bar as a text box (no caller subscribes to a search event).
    public class SearchBar : System.Windows.Controls.TextBox { }
}
