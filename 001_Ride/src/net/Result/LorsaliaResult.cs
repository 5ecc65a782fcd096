/*
 * Generic response wrapper that carries a typed data payload. It overrides the base accessors so
 * error message and code come from its own msg and code fields.
 */
using Ride.module.member.model;
using Ride.net.Result;
using Ride.util;
using System;

namespace Ride.net.result
{
    public class LorsaliaResult<T> : Ride.net.Result.BaseResult
    {
        public T data { get; set; }
        public string code { get; set; }
        public string msg { get; set; }
        public override string getErrMsg()
        {
            return msg;
        }
        public override string getCode()
        {
            return code;
        }

        /// <summary>
        /// True only for a non-empty code that is exactly "1"; null, empty or any other value
        /// counts as failure.
        /// </summary>
        public bool RequestSQNIsSuccess()
        {
            return StringExtensions.NotEmpty(code) && code.Equals("1");
        }

    }
}
