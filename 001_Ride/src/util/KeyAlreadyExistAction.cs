namespace Ride.util
{
    /// <summary>
    /// 当键存在时的操作行为
    /// </summary>
    public enum KeyAlreadyExistAction
    {
        /// <summary>
        /// Overwrite the stored value with the new one.
        /// </summary>
        REPLACE,//替换
        /// <summary>
        /// Keep the stored value and drop the new one.
        /// </summary>
        IGNORE//忽略
    }
}
