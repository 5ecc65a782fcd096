/*
 * Collects a refund reason from free text plus any number of preset reasons ticked in a list, and
 * passes the combined string to the callback set with SetListion. In the shown code, only Enter or
 * the confirm control call it; Escape and the back and close controls just close.
 */
using Ride.hardware.scangun;
using Ride.module.hotkey;
using Ride.net.result;
using Ride.util;
using Ride.view.window;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ride.view.dialog {
    /// <inheritdoc cref="BaseDialog" />
    /// <summary> 填写退款原因。</summary>
    public partial class WriteRefundReasonDialog : BaseDialog {
        public List<CancelData> mCancelDataList;                         // 退款理由列表
        public Action<string> okAction;                        // 确认执行
        public string refundReason;                     // 退款原因

        public WriteRefundReasonDialog(Window owner, List<CancelData> list) : base(owner) {
            mCancelDataList = list;
            InitializeComponent();
        }

        protected override void InitData() {
            var map = new Map<Key, Action>();
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Return, OnEnter, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }

        public override void InitView() {
            lbSelectRefundReason.ItemsSource = mCancelDataList;
            ViewOnClick.OnClickDown(crlBack, (sender, args) => {
                Close();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(gClose, (sender, args) => {
                Close();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(gEnter, (sender, args) => {
                OnEnter();
                args.Handled = true;
            });
            lbSelectRefundReason.PreviewMouseLeftButtonUp += (sender, args) => {
                var listBoxItem = ItemsControl.ContainerFromElement(lbSelectRefundReason, args.OriginalSource as DependencyObject) as ListBoxItem;
                if (listBoxItem == null) return;
                // Clicking a row toggles its ischeck flag instead of selecting it, and Refresh
                // redraws the rows so the tick follows the flag.
                listBoxItem.IsSelected = false;
                var data = listBoxItem.DataContext as CancelData;
                if (data != null) {
                    data.ischeck = !data.ischeck;
                    lbSelectRefundReason.Items.Refresh();
                }

                args.Handled =true;
            };
        }

        private void OnEnter() {
            refundReason = tbRefundReason.Text;
            var ischeckList = mCancelDataList.Where(cancelData => cancelData.ischeck).ToList();
            // Checked reasons are appended after the typed text in list order, with no separator:
            // "broken" with "A" and "B" ticked gives "brokenAB".
            if (ischeckList!=null&&ischeckList.Count > 0) {
                foreach (var cancelData in ischeckList) {
                    refundReason += cancelData.reason;
                }
            }
            // The dialog closes before the callback runs; okAction has no null check, so
            // SetListion must be called before the user confirms.
            Close();
            okAction.Invoke(refundReason);
        }

        /// <summary>
        /// 设置输入完成触发监听！
        /// </summary>
        /// <param name="action"></param>
        public void SetListion(Action<string> action) {
            okAction = action;
        }
    }
}
