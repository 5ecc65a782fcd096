/*
 * A WebSocketSharp server-side behaviour that only logs open, message, close and error events
 * through Logger, calling each base handler first. It reads no message content and changes no
 * state.
 */
using Ride.util;
using WebSocketSharp;
using WebSocketSharp.Server;
using Logger = Ride.util.Logger;

namespace Ride.net.websocket {
    public class WebSocketEvent : WebSocketBehavior {
        public const string Log = "WebSocketEvent >>>>> ";

        protected override void OnOpen() {
            base.OnOpen();
            Logger.Net($"{Log}OnOpen");
        }

        protected override void OnMessage(MessageEventArgs e) {
            base.OnMessage(e);
            Logger.Net($"{Log}OnMessage");
        }

        protected override void OnClose(CloseEventArgs e) {
            base.OnClose(e);
            Logger.Net($"{Log}OnClose");
        }

        protected override void OnError(WebSocketSharp.ErrorEventArgs e) {
            base.OnError(e);
            Logger.Error($"{Log}OnError");
        }
    }
}
