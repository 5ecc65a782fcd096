/*
 * A plain data holder; nothing here keeps Sort values unique or contiguous.
 */
using System.Windows.Input;

namespace Ride.view.model
{
    /// <summary>
    /// 触屏功能菜单项：名称、快捷键和自定义排序（从 1 起）
    /// </summary>
    public class NewMenuItemModel
    {
        public string Name { get; set; }
        public Key ShortCut { get; set; }
        public int Sort { get; set; }
    }
}
