/*
 * Wraps a server reply made of a code, a message and a payload. Success means the code is exactly
 * "0", and because the getters are virtual, a subclass that overrides GetCode also changes what
 * IsSucceed sees.
 */
using System;

namespace Ride.net.result
{
    public class ApiResponse
    {
        public string errcode { get; set; }
        public string errmsg { get; set; }
        public object result { get; set; }

        public virtual object GetData()
        {
            return this.result;
        }

        public virtual string GetCode()
        {
            return errcode;
        }

        public virtual string GetMsg()
        {
            return errmsg;
        }

        public bool IsSucceed()
        {
            return !string.IsNullOrEmpty(GetCode()) && GetCode().Equals("0");
        }
    }
}
