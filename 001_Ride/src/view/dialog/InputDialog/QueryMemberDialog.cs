/*
 * Looks up a member by number or phone, closes the dialog and passes the found Member to the
 * action set through setOKAction. The number can be typed, read from an IC card (the dialog
 * registers as a ReaderWatcher) or supplied by the face-login callback, and each of these ends in
 * OnClickConfirm. In offline mode the local database is searched. Online, a QueryMemberTask is
 * queued, and when it fails the cashier may register a phone number as a new member or fall back
 * to local records. OnClosed unregisters the reader and cancels face login.
 */
using Newtonsoft.Json;
using RestSharp;
using Ride.abcp;
using Ride.hardware.reader;
using Ride.module.database.dbhelper;
using Ride.module.member.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.setting;
using Ride.net;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.util;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Ride.view.dialog.InputDialog
{
    public class QueryMemberDialog : BaseKeyboardInputDialog, ReaderWatcher
    {
        private Action<Member> mOKAction;
        /// <summary>
        /// Blocks a second lookup while one is running. It is cleared on the offline path and at
        /// the start of the task callback.
        /// </summary>
        private bool mIsLoading;

        public QueryMemberDialog(string defValue = "", Window owner = null) : base(defValue, owner)
        {
        }

        public override void InitView()
        {
            base.InitView();

            // Opens the reader only if it is not already running and registers this dialog.
            // OnClosed undoes the registration.
            ICReaderManager.Get().OpenIfNotRunning();
            ICReaderManager.Get().RegisterWatcher(this);

            tvTitle.Text = "请输入会员号";
            tvHint.Text = "会员编号/手机号码";
            mAllowInputDot = false;

            // Face login runs alongside typing. Its callback is ignored once the dialog is closed,
            // and it is moved to the UI thread before it fills the box and confirms.
            QtUtils.Get().callFaceLogin("login", (suc, msg,no) => {
                if (isClosed) return;
                RunOnUiThread(() => {
                    if (suc)
                    {
                        tvInput.Text = no;
                        OnClickConfirm();
                    } else
                    {
                        ToastWaring(msg);
                    }
                });
            });
        }

        public override void OnClickConfirm()
        {
            base.OnClickConfirm();
            if (mIsLoading) return;
            string vipno = tvInput.Text;
            mIsLoading = true;


            // The offline lookup is synchronous. A record counts as found only when its vip_no is
            // non-empty, and it is then flagged is_location_member.
            if (@global.Global.sOfflineMode)
            {
                mIsLoading = false;
                var member = DaoManager.Get().SaveShopVipInfoDao().QueryOrderByVipNo(vipno);
                if (member.vip_no.NotEmpty())
                {
                    Close();
                    member.is_location_member = true;
                    mOKAction?.Invoke(member);
                }
                else
                {
                    tvHint.Text = "未找到该会员";
                }
                return;
            }

            TaskManager.Get().Enqueue(new QueryMemberTask(vipno), result =>
            {
                // mIsLoading is cleared before the isClosed check, so a late result on a closed
                // dialog still releases the guard.
                mIsLoading = false;
                if(isClosed) return;
                if (result.IsSucceed)
                {
                    result.Data.is_InputVipNoQueryVip = true;
                    Close();
                    mOKAction?.Invoke(result.Data);
                }
                else
                {
                    string errMsg = result.ErrMsg;
                    // A disabled member stops here: the server message is shown and there is no
                    // local fallback.
                    if(errMsg.EqualsAnyOne("该会员已禁用"))
                    {
                        tvHint.Text = errMsg;
                        return;
                    }
                    // Registration is offered only when IsCreatMember is on and the input matches
                    // the 11-digit phone pattern, such as 13800000000. Other inputs just show the
                    // error.
                    if (errMsg.EqualsAnyOne("找不到该会员","查询不到会员") && GlobalSetting.Get().CommonSetting.IsCreatMember)
                    {
                        bool isPhone=Regex.IsMatch(vipno, "^1[3|4|5|7|8][0-9]\\d{8}$");
                        if (isPhone)
                        {
                            CreatMember(vipno);
                        }
                        else
                        {
                            Toast.Waring(errMsg);
                            tvHint.Text = errMsg;
                        }
                        return;
                    }
                    //询问查询本地会员
                    this.AlertDialog("服务器查询会员失败，是否从本地查找会员?", () =>
                    {
                        // Any other failure asks before searching local records, using the same
                        // found/not-found rule as offline mode.
                        RunOnUiThread(() =>
                        {
                            
                            var member = DaoManager.Get().SaveShopVipInfoDao().QueryOrderByVipNo(vipno);
                            if (member.vip_no.NotEmpty())
                            {
                                Close();
                                member.is_location_member = true;
                                mOKAction?.Invoke(member);
                            }
                            else
                            {
                                tvHint.Text = "未找到该会员";
                            }
                        });
                        
                    });
                }
            });

        }

        /// <summary>
        /// After confirmation, posts a create request whose vip_info is JSON with the phone as both
        /// tel and name. On success the phone is put back in the box and OnClickConfirm repeats the
        /// lookup. There is no error callback.
        /// </summary>
        private void CreatMember(string phone)
        {
            this.AlertDialog("该手机号" + phone + "未注册会员，是否立即注册", () =>
            {

                var request = Map("op", "create");
                JsonObject info = new JsonObject();
                info["tel"] = phone;
                info["name"] = phone;
                var vip_info = JsonConvert.SerializeObject(info);
                request.Put("vip_info", vip_info);

                HttpRequester.Post<BaseResult>(ApiClient.CREAT_MAMBER_INFO, request,
                result =>
                {
                    if (result.IsSucceed())
                    {
                        tvInput.Text = phone;
                        OnClickConfirm();
                    }
                    else
                    {
                        ToastWaring(result.getErrMsg());
                    }
                }, null);
            }
            );

        }

        public void setOKAction(Action<Member> action)
        {
            mOKAction = action;
        }

        protected override void OnClosed(EventArgs e)
        {
            ICReaderManager.Get().UnRegisterWatcher(this);
            QtUtils.Get().cancelFaceLogin();
            base.OnClosed(e);
        }

        public void OnReadSuc(string data)
        {
            // Card data is moved to the UI thread and ignored once the dialog is closed. Otherwise
            // it is looked up like typed input.
            RunOnUiThread(() =>
            {
                if(!isClosed)
                {
                    tvInput.Text = data;
                    OnClickConfirm();
                }
            });
        }

        public void OnReadFail(string errMsg)
        {
            RunOnUiThread(() =>
            {
                ToastWaring(errMsg);
            });
        }
    }
}
