/*
 * Callback contract for payment UI actions: single payments, item selection, member login and
 * logout, hang-up and pay clicks, data changes and price input.
 */
using Ride.module.order.model;


namespace Ride.module.order.@event
{
    public interface PayActionWatcher
    {
        void OnPayOnce(PayMethod payMethod);
        void OnPayItemSelected(PayItemModel payItem);

        void OnMemberLogin(Ride.module.member.model.Member member);
        void OnMemberLogout(Ride.module.member.model.Member member);
        void OnClickHangUp();
        void OnClickPay();

        void OnOrderDataChanged();
        void OnInputPriceChanged(string payMethod, string value);
    }
}
