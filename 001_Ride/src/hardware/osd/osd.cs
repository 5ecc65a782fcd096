/*
 * Declares an IP-addressed OSD display contract. Content set and clear report OK, ERROR or CANCEL
 * through a callback.
 */
using System;

namespace Ride.hardware.osd
{
    public enum Result
    {
        OK = 0,
        ERROR = 1,
        CANCEL = 2,
    };

    public interface Osd
    {
        bool init(string ip);
        bool setIP(string ip);
        void exit();
        bool setLineNum(int num);
        void setContent(string content, bool clear, Action<Result> callback);
        void clearContent(Action<Result> callback);

        bool enable();
        int port();
    }

}
