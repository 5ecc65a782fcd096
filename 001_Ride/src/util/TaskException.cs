/*
 * An exception that carries a string ErrorCode alongside its message. The code is "1" when the
 * constructor gets none, and the public setter can change it later.
 */
using System;

namespace Ride.util{

    public class TaskException : Exception {

        public TaskException(string message,string code="1"):base(message)
        {
            ErrorCode = code;
        }

        /// <summary>
        /// 错误码
        /// </summary>
        public string ErrorCode { get; set; }
       
    }
}
