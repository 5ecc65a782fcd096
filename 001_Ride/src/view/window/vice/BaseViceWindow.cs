/*
 * Base for secondary-screen windows: once a window has loaded, and only if more than one screen
 * exists, it is moved to the second entry of Screen.AllScreens.
 */
using System.Windows;
using System.Windows.Forms;

namespace Ride.view.window.vice
{
    /// <summary>
    /// 副屏基类
    /// </summary>
    public abstract class BaseViceWindow : BaseWindow
    {
        public override void InitView()
        {
            //基类逻辑

            Loaded += (o, e) =>
            {
                if (Screen.AllScreens.Length > 1) //如果存在副屏，则初始化
                {
                    Move2Screen(Screen.AllScreens[1]);
                }
            };
        }
    }
}
