// Part of the stand-in for the HandyControl library (not served by the package registry).
using System;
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
        public FunctionEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
        public T Info { get; set; }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            if (genericHandler is EventHandler<FunctionEventArgs<T>> handler) handler(genericTarget, this);
            else base.InvokeEventHandler(genericHandler, genericTarget);
        }
    }
}
