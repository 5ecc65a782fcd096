/*
 * A class-only attribute naming a page's route, description and layout file; the constructor keeps
 * none of them.
 */
using System;

namespace Ride.@base.route.annotation
{
    /// <summary>
    /// 页面路由：路由名、描述、布局文件（只作标注，运行时无人读取）
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string name, string desc, string xaml)
        {
        }
    }
}
