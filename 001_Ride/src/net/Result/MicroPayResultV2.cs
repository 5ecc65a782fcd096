/*
 * Response model for a direct-channel scan payment. It does not inherit BaseResult and defines its
 * own success check. Its data tells the client how to poll for trade status: the url, the request
 * and response types, the key-value parameters to send, and the lists of status values that count
 * as success or failure.
 */
using System.Collections.Generic;

namespace Ride.net.result
{
    /// <summary>
    /// 直连通道反扫返回参数
    /// 1、当返回code为0的时候需要显示成功页面，如success
    /// 2、其它的情况需要获取返回的requestStatus值，查询循环查询订单
    /// 3、返回requestParam值的字典有requestUrl：查单地址；responseType:返回数据类型也就是：返回json数据，requestParams值：需要传入的参数key-value
    /// 4、根据requestStatus返回状态值例：OK是成功的状态值，滤掉fail数组中的值例：WAIT_BUYER_PAY，当不是成功和失败的时候一直循环下去
    /// 
    /// 订单查询
    /// 正扫/反扫统一订单查询
    /// 如果没有获取到当前订单的状态那么直接访问url的query.json地址进行订单状态查询！！！
    /// 记得不要一直while(true),隔一秒发送一次订单查询即可
    /// </summary>
    public class MicroPayResultV2
    {
        /// <summary>
        /// Success code here is "0", unlike the "1" used by LorsaliaResult.
        /// </summary>
        public string code { get; set; }
        public string msg { get; set; }
        public DirectMicroPayResult data { get; set; }

        /// <summary>
        /// Virtual, so a subclass can redefine success; a null or empty code yields false before
        /// Equals runs.
        /// </summary>
        public virtual bool IsSucceed()
        {
            return !string.IsNullOrEmpty(code) && code.Equals("0");
        }
    }
    public class DirectMicroPayResult
    {
        public string url { get; set; }
        public string requestType { get; set; }
        public string responseType { get; set; }
        public List<RequestParam> requestParams { get; set; }
        /// <summary>
        /// Same key-value list shape as requestParams.
        /// </summary>
        public List<RequestParam> requestStatus { get; set; }
        public ExampleVerification tradeStatus { get; set; }
    }

    public class RequestParam
    {
        /// <summary>
        /// 请求参数
        /// </summary>
        public string key { get; set; }
        /// <summary>
        /// 值有outNo:自补单号，requestType：请求类型，post和get
        /// </summary>
        public string value { get; set; }
    }
    /// <summary>
    /// success and fail list the status values that end polling either way; any other value means
    /// the query should be sent again.
    /// </summary>
    public class ExampleVerification
    {
        public string key { get; set; }
        public List<string> fail { get; set; }
        public List<string> success { get; set; }
    }
}
