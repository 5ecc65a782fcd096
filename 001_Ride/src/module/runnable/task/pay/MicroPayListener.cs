/*
 * Payment callbacks: an error message, a query message, or success carrying a PayMethod.
 */
using Ride.module.order.model;

namespace Ride.module.runnable.task.pay
{
    public interface MicroPayListener
    {
        void OnPayError(string errMsg);
        void OnQuery(string msg);
        void OnPaySucceed(PayMethod pay);
    }
}
