/*
 * Holds the outcome of one task run: error code, message, exception and data.
 */
using System;

namespace Ride.module.runnable.task.result
{
    public sealed class TaskResult<T>
    {
        public string ErrCode { get; set; } = "0";

        public string ErrMsg { get; set; }
        /// <summary>
        /// IsSucceed is computed from ErrCode and is true only for "0"; assigning it writes "0" or
        /// "1", so a new result reads as succeeded.
        /// </summary>
        public bool IsSucceed { get=>(!string.IsNullOrEmpty(this.ErrCode)&&this.ErrCode.Equals("0"));set=>this.ErrCode=value?"0":"1"; }

        public Exception Exception { get; set; }

        public T Data { get; set; }
    }
}
