/*
 * Callback contract for the WebSocket lifecycle: open, text message, error exception, close.
 */
using System;

namespace Ride.net.websocket
{
    public interface WebSocketWatcher
    {
        void OnOpen();
        void OnMessage(string msg);
        void OnError(Exception exception);
        void OnClose();
    }
}
