/*
 * A plain name-and-key pair with no behaviour of its own.
 */
using System.Windows.Input;

namespace Ride.view.model
{
    /// <summary>
    /// 快捷菜单项：名称和快捷键
    /// </summary>
    public class MenuItemModel
    {
        public string Name { get; set; }
        public Key ShortCut { get; set; }
    }
}
