/*
 * A reply shape with its own status code instead of errcode. IsSuccess holds only for status "0";
 * the other codes noted beside status mean failure. GetMessage turns a null message into an empty
 * string, and SfMatchResult adds requestId and the matched ReturnPro rows.
 */
using Ride.module.product.model;
using Ride.util;
using System;
using System.Collections.Generic;


namespace Ride.net.sfresult
{
    public class SfMatchResult : SfResult
    {
        public string requestId { get; set; }
        public List<ReturnPro> data { get; set; }
    }

    public class SfResult
    {
        public string cmd { get; set; }

        public string status { get; set; }   //0：成功，-1：条码格式不正确，-2：没有匹配的商品，-3：多重匹配的商品，-4：未知错误

        public string message { get; set; }

        public bool IsSuccess() 
        {
            return this.status.NotEmpty() && this.status.Equals("0");
        }

        public string GetMessage() 
        {
            return this.message == null ? "" : this.message;
        }

    }
}
