using System.Collections.Generic;
using Ride.net.sfresult;

namespace Ride.module.product.model
{
    /// <summary>
    /// AI scale match result. requestId is passed back when the chosen product is learned.
    /// </summary>
    public class ReturnProMessage
    {
        public string requestId { get; set; }
        public List<ReturnPro> data { get; set; }

        public ReturnProMessage()
        {
        }

        public ReturnProMessage(SfMatchResult result)
        {
            requestId = result.requestId;
            data = result.data;
        }
    }
}
