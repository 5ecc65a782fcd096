/*
 * Keeps one process-wide WebSocketSharp client connected to the push endpoint and forwards its
 * open, message, close and error events to registered watchers. Open re-enables reconnection and
 * calls Connect, which builds the URL from the device serial and shop id, replaces the socket and
 * starts an asynchronous connect. The close handler, and a missing shop outside debug mode,
 * schedule the next Connect on a one-shot timer with a growing delay. Disconnect switches that off
 * before closing, and the static mCurrentStatus is written from the socket callbacks.
 */
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using WebSocketSharp;
using Logger = Ride.util.Logger;

namespace Ride.net.websocket {
    public class WebSocketManager {
        public const int STATUS_CONNECTED = 0;
        public const int STATUS_CONNECTING = 1;
        public const int STATUS_RECONNECT = 2;
        public const int STATUS_DISCONNECTED = 3;

        private static WebSocketManager sInstance;
        private WebSocket mWebSocket;

        /// <summary>
        /// Counts consecutive failed attempts. It is multiplied by RECONNECT_INTERVAL for the next
        /// delay and reset to 0 on open, Open and Disconnect.
        /// </summary>
        private int mCountRetry = 0;

        #region 连接相关字段/常量
        /// <summary>
        /// Public and static. Only CONNECTED and DISCONNECTED are assigned here.
        /// </summary>
        public static int mCurrentStatus = STATUS_DISCONNECTED;
        private static int RECONNECT_INTERVAL = 10000; //重连间隔时长
        private static int RECONNECT_MAX_TIME = 40000; //最大重连间隔时长
        private static string BASE_URL = "ws://ws.push-vendor.example/ws";
        #endregion

        #region 获取订单字段
        private static int MAX_MSG_LIMIT = 80; //消息队列最大数量
        #endregion

        #region 推送相关字段
        /// <summary>
        /// Cleared by Disconnect and set by Open. Connect and the close handler check it before
        /// scheduling another attempt.
        /// </summary>
        private bool mNeedReconnect = true; //服务器被重启后是否需要重连
        #endregion

        /// <summary>
        /// 请求监听器
        /// </summary>
        private List<WebSocketWatcher> mListWatcher = new List<WebSocketWatcher>();

        /// <summary>
        /// 构造方法
        /// </summary>
        private WebSocketManager() { }

        public static WebSocketManager Get() {
            return sInstance ?? (sInstance = new WebSocketManager());
        }

        #region 连接相关

        /// <summary>
        /// 连接 websocket
        /// </summary>
        private void Connect() {
            // Returns early when CONNECTED or when reconnecting is switched off; a call while an
            // earlier attempt is pending builds a new socket.
            if (!mNeedReconnect) return;
            if (mCurrentStatus == STATUS_CONNECTED) return;

            Map<string, string> mapParams = new Map<string, string>();
            mapParams.Put("sn", DeviceUtils.getSN());

            Shop shop = ShopConfigUtils.Get().GetShop();
            // Outside debug mode, a missing shop ends this attempt and schedules a retry with the
            // same backoff as the close handler.
            if (shop == null && !Debug.debug) {
                mCurrentStatus = STATUS_DISCONNECTED;

                if (!mNeedReconnect) return;

                mCountRetry++;
                // mCountRetry is incremented first, so the waits run 10, 20, 30 and 40 s. A fifth
                // failure gives 50 s, which is clamped to 40 s.
                int delayTime = mCountRetry * RECONNECT_INTERVAL;
                MyPostDelay(Connect, delayTime > RECONNECT_MAX_TIME ? RECONNECT_MAX_TIME : delayTime);
                return;
            }

            mapParams.Put("shop_id", shop.id);

            String baseUrl = BASE_URL;

            if (Debug.Is_Test)
                baseUrl = "ws://192.168.0.202:8089/ws";

            if (mapParams.Count > 0) {
                baseUrl += "?";
                // Each pair is added as "&key=value", and Substring(1) then drops the leading "&",
                // giving a query such as "?sn=...&shop_id=...".
                String param = mapParams.Aggregate("", (current, pair) => current + $"&{pair.Key}={pair.Value}");
                baseUrl += param.Substring(1);
            }

            Logger.Log(WebSocketEvent.Log + $" TryConnect Url:{baseUrl}");

            mWebSocket?.Close();
            mWebSocket = new WebSocket(baseUrl);

            // Watchers are notified after the retry is scheduled. Because Disconnect clears
            // mNeedReconnect before closing, a deliberate close only notifies them.
            mWebSocket.OnClose += (sender, args) => {
                Logger.Log(WebSocketEvent.Log + $"OnClose  Reason:{args.Reason}");
                mCurrentStatus = STATUS_DISCONNECTED;

                if (mNeedReconnect) {
                    mCountRetry++;
                    int delayTime = mCountRetry * RECONNECT_INTERVAL;
                    MyPostDelay(Connect, delayTime > RECONNECT_MAX_TIME ? RECONNECT_MAX_TIME : delayTime);
                }

                foreach (WebSocketWatcher watcher in mListWatcher) {
                    watcher.OnClose();
                }

            };
            // Pings are raised through OnMessage, where the empty-data check below drops those
            // that carry no payload.
            mWebSocket.EmitOnPing = true;

            mWebSocket.OnOpen += (sender, args) => {
                Logger.Log(WebSocketEvent.Log + $"OnOpen  Url:{baseUrl}");

                // A successful open resets the backoff, so the next failure waits 10 s again.
                mCountRetry = 0;
                mCurrentStatus = STATUS_CONNECTED;

                foreach (WebSocketWatcher watcher in mListWatcher) {
                    watcher.OnOpen();
                }
            };

            mWebSocket.OnMessage += (sender, args) => {
                String message = args.Data;

                Logger.Log(WebSocketEvent.Log + $"OnMessage Msg:{message}");

                if (string.IsNullOrEmpty(message)) return;

                // Any non-empty message counts as the link being up.
                mCurrentStatus = STATUS_CONNECTED;

                foreach (WebSocketWatcher watcher in mListWatcher) {
                    watcher.OnMessage(message);
                }
            };

            mWebSocket.OnError += (sender, args) => {
                Logger.Error(WebSocketEvent.Log + $"OnError ErrMsg:{JsonUtils.ToJson(args.Message)}");
                // Marks the link down but schedules no retry; only the close handler and the
                // missing-shop branch call MyPostDelay.
                mCurrentStatus = STATUS_DISCONNECTED;

                foreach (WebSocketWatcher watcher in mListWatcher) {
                    watcher.OnError(args.Exception);
                }

            };

            mWebSocket.ConnectAsync();
        }

        /// <summary>
        /// 断开websocket
        /// </summary>
        public void Disconnect() {
            // Cleared before closing so that the close handler that follows does not schedule a
            // new attempt.
            mNeedReconnect = false;
            mCountRetry = 0;
            mWebSocket?.CloseAsync();
        }

        /// <summary>
        /// 重新连接 websocket
        /// </summary>
        public void Open() {
            // Resets the backoff and re-enables reconnection before trying, so a manager stopped
            // by Disconnect can be started again.
            mCountRetry = 0;
            mNeedReconnect = true;
            Connect();
        }
        #endregion

        #region 发送消息延时
        /// <summary>
        /// 延时消息
        /// </summary>
        /// <param name="action"></param>
        /// <param name="delay"></param>
        private void MyPostDelay(Action action, int delay = 100) {
            Timer timer = new Timer(delay);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the action runs off
            // the caller's thread. Stopping the timer first makes it fire once.
            timer.Elapsed += (o, e) => {
                timer.Stop();
                action.Invoke();
            };
            timer.Start();
        }
        #endregion

        #region 监听器
        /// <summary>
        /// 注册监听器
        /// </summary>
        public void RegisterWatcher(WebSocketWatcher watcher) {
            // Contains uses the watcher's equality, so registering the same instance twice keeps a
            // single entry.
            if (!mListWatcher.Contains(watcher)) mListWatcher.Add(watcher);
        }

        /// <summary>
        /// 注销所有监听器
        /// </summary>
        public void UnRegisterAll() {
            mListWatcher.Clear();
        }
        #endregion
    }
}
