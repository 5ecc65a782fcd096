/*
 * Keeps a bounded list of distinct strings. Add skips items already present and trims the oldest
 * half once the list grows past the limit.
 */
using System.Collections.Generic;

namespace Ride.net.websocket {
    /// <summary>
    /// 消息队列，根据条件，去掉队列中过长的消息，以及重复消息
    /// </summary>
    public class FilterMsgList : List<string> {

        private static int MAX_MSG_LIMIT = 80;

        /// <summary>
        /// 增加消息
        /// </summary>
        /// <param name="item"></param>
        public new void Add(string item) {
            //队列中存在多余80条消息时，删除队列的前一半
            if (this.Contains(item)) return;

            // Trims only when Count exceeds 80. At 81 entries the first 40 are removed, leaving 41
            // before the new item is appended.
            if (Count > MAX_MSG_LIMIT) {
                RemoveRange(0, MAX_MSG_LIMIT / 2);
            }

            base.Add(item);
        }

    }
}
