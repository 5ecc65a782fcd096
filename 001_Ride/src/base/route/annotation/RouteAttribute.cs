using System;

namespace Ride.@base.route.annotation
{
    /// <summary>
    /// 页面路由：路由名、描述、布局文件
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RouteAttribute : Attribute
    {
        public string Name { get; }
        public string Desc { get; }
        public string Xaml { get; }

        public RouteAttribute(string name, string desc, string xaml)
        {
            Name = name;
            Desc = desc;
            Xaml = xaml;
        }
    }
}
