/*
 * Callback contract for order events. It covers member login and logout, item add, delete and
 * edit, added payment methods, data changes, pre-finish and finish, automatic and manual clear,
 * payment errors, and unregistering a watcher.
 */
using Ride.module.member.model;
using Ride.module.order.model;

namespace Ride.module.order.@event
{
    public interface OrderEventWatcher
    {
        void OnMemberLogin(Member member);
        void OnMemberLogout(Member member);

        /**
         * 新增商品数量有变动
         **/
        void OnAddedPro(OrderPro pro);

        /**
         * 删除商品数量有变动
         **/
        void OnDelPro(OrderPro pro);

        /**
         * 编辑商品价格、数量有变动
         **/
        void OnEditPro(OrderPro pro);

        /**
         * 添加付款方式
         **/
        void OnAddPayMethod(PayMethod payMethod);

        void OnOrderDataChanged();

        void OnPreFinish(Order order);
        void OnFinish(Order order);
        void OnClear(Order order);
        void OnManualClear(Order order);

        void OnPayError(PayMethod payMethod, string msg);

        void OnUnregister(OrderEventWatcher watcher);
    }
}
