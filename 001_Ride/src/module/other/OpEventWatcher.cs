/*
 * Callback contract for pay-dialog, setting-dialog and keyword member-search events.
 */
namespace Ride.module.other
{
    public interface OpEventWatcher
    {
        void OnOpenPayDialog();
        void OnOpenSettingDialog();
        void OnSearchMember(string keyword);
    }
}
