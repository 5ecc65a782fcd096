/*
 * Keeps one shared manager that shows orders on a secondary display. The screen list is read once
 * when the instance is built. Release closes its windows and drops the instance, so the next Get
 * reads the screens and settings again.
 */
using System.Windows.Forms;
using Ride.module.order.model;
using Ride.module.setting;
using Ride.view.window.vice;
using Debug = Ride.util.Debug;
using Screen = System.Windows.Forms.Screen;

namespace Ride.util;

public class ViceScreenManager
{
    private static ViceScreenManager? sInstance;
    private ViceMainWindow? mMainWindowVice;
    private VicePayInfoWindow? mPayInfoWindow;
    private Screen[]? mScreens;

    private Screen? mScreenVice;

    private ViceScreenManager()
    {
        mScreens = Screen.AllScreens;
        // The second entry of Screen.AllScreens is taken as the secondary display, but only when
        // HasViceScreen passes at construction time.
        if (HasViceScreen()) mScreenVice = mScreens[1];
    }

    public static ViceScreenManager Get()
    {
        return sInstance ??= new ViceScreenManager();
    }

    public void SetSecondScreen()
    {
        if (mScreenVice == null) return;
        var bounds = mScreenVice.WorkingArea;
        var form = new Form
        {
            StartPosition = FormStartPosition.Manual,
            FormBorderStyle = FormBorderStyle.FixedSingle,
            DesktopLocation = new System.Drawing.Point(bounds.Left, bounds.Top)
        };
        form.Show();
    }

    public void ShowOrder(Order order)
    {
        if (!HasViceScreen()) return;
        // The window is created and shown lazily on the first order, then reused for later
        // refreshes until Release.
        if (mMainWindowVice == null)
        {
            mMainWindowVice = new ViceMainWindow();
            mMainWindowVice.Show();
        }

        mMainWindowVice.RefreshOrder(order);
    }

    private bool HasViceScreen()
    {
        // All three conditions must hold: the debug flag, the secondary screen setting, and more
        // than one connected screen.
        return Debug.show_vice_screen
               && GlobalSetting.Get().SecondaryScreenSetting.IsInitiateSecondaryScreen
               && mScreens?.Length > 1;
    }

    public static void Release()
    {
        sInstance?.mMainWindowVice?.Close();
        sInstance?.mPayInfoWindow?.Close();
        sInstance = null;
    }
}
