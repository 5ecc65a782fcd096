// Part of the stand-in for the HandyControl library (not served by the package registry).
using System.Windows;

namespace HandyControl.Data
{
    public class GrowlInfo
    {
        public string Message { get; set; }
        public int WaitTime { get; set; } = 6;
    }

    // Common = no restriction; PInt = positive integer.
    public enum TextType { Common, PInt }

    public enum TitlePlacementType { Top, Left }

    public class FunctionEventArgs<T> : RoutedEventArgs
    {
        public FunctionEventArgs(T info) => Info = info;
        public T Info { get; }
    }
}
