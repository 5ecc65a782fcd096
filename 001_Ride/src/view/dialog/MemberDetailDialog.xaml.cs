/*
 * Shows one member's details for a card number and lets staff edit them, recharge, upgrade to Plus
 * and manage deposited products. InitData queues an asynchronous member query, and its result
 * fills the property controls through Apply. mMember stays null until that query succeeds, and the
 * recharge, upgrade, bonus and save actions do nothing while it is null. tbSaveCount holds a count
 * followed by a one-character unit suffix; it is filled by synchronous requests in AfterInit and
 * after the deposit dialogs close, and MemberGetPro parses it. Child dialogs that change wallet or
 * Plus status trigger LoadMember again when they close, so the shown values refresh.
 */
using RestSharp;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.Resources;
using Ride.module.runnable.task;
using Ride.module.member.model;
using Ride.net.result;
using Ride.util;
using Ride.module.runnable;
using Ride.view.control;
using Ride.view.window;
using Ride.module.runnable.task.result;
using Ride.net.RestCsharp;
using Ride.net;
using Ride.module.hotkey;
using System.Windows.Controls.Primitives;

namespace Ride.view.dialog {
    public partial class MemberDetailDialog : BaseDialog {
        /// <summary>
        /// Requested card number; Apply compares the loaded member against it, and the deposit,
        /// history and write-off dialogs query by it even before a member is loaded.
        /// </summary>
        private string mCardNo;
        /// <summary>
        /// Member from the latest successful query, read by the edit, recharge, upgrade and bonus
        /// actions.
        /// </summary>
        private Member mMember;

        public MemberDetailDialog(string cardNo, Window owner = null) : base(owner)  {
            mCardNo = cardNo;
           
            InitializeComponent();
        }

        /// <summary>
        /// An empty card number gives a warning and Close; otherwise the query starts and the
        /// add-VIP shortcut is bound to the Plus upgrade dialog, replacing any action already on
        /// that key.
        /// </summary>
        protected override void InitData() {
            string cardNo = mCardNo;
            if(string.IsNullOrEmpty(cardNo)) {
                ToastWaring("会员卡号不能为空");
                Close();
            }

            LoadMember(cardNo);
            Map<Key, Action> hotKeyMap = new Map<Key, Action>();
            hotKeyMap.Put(
                MainShotCut.Get().AddVip, ShowUpgradePlusDialog, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, hotKeyMap);
        }

        /// <summary>
        /// The callback returns early once the dialog is closed, so a late result never writes to
        /// controls. Success passes the data to Apply, and failure shows the error and closes the
        /// dialog.
        /// </summary>
        private void LoadMember(string cardNo) {
            TaskManager.Get().Enqueue(new QueryMemberTask(cardNo), 
                delegate(TaskResult<Member> result) {
                    if(isClosed) {
                        return;
                    }

                    if(result.IsSucceed) {
                        Apply(result.Data);
                    }else {
                        ToastWaring(result.ErrMsg);
                        Close();
                    }
                });
        }

        /// <summary>
        /// A null member leaves the view unchanged; a member whose vip_no differs from the
        /// requested card number gets a "not found" warning and Close.
        /// </summary>
        private void Apply(Member member) {
            if(member == null) {
                return;
            }

            if(!member.vip_no.Equals(mCardNo)) {
                ToastWaring("未找到该会员");
                Close();
            }

            mMember = member;

            crlNameProp.PropValue = member.name;
            crlCardNoProp.PropValue = member.vip_no;
            // The card number's side button opens the recharge dialog in bind mode for the loaded
            // member.
            crlCardNoProp.ClickRightBtnAction = 
                delegate(object o, RoutedEventArgs args) {
                    if(mMember == null) {
                        return;
                    }

                    new MemberRechargeDialog(this, mMember) {
                        mForBind = true
                    }.ShowAndStartBind();

                    args.Handled = true;
                };
            crlBirthdayProp.PropValue = member.birthday;
            crlVipPsw.Text = member.original_password;
            crlPlusExpireProp.PropValue = member.plus_expire_time;
            crlWalletProp.PropValue = DecimalUtils.Format(member.wallet);
            crlWalletProp.ClickRightBtnAction = 
                delegate(object o, RoutedEventArgs args) {
                    ShowRechargeDialog();
                    args.Handled = true;
                };
            // discount_rate is scaled by ten for display, e.g. 0.85 gives 8.5 before Trim2Str
            // formats it to two decimal places.
            crlDiscountProp.PropValue = DecimalUtils.Trim2Str(member.discount_rate * 10f, 2);
            crlDebtLimitProp.PropValue = DecimalUtils.Format(member.allow_debt);
            crlTelProp.PropValue = member.tel;

            tvBonus.Text = "会员积分：" + DecimalUtils.Format(member.bonus);
            tvDebtPrice.Text = "会员挂账：" + DecimalUtils.Format(member.debt);
        }
        
        /// <summary>
        /// Modal recharge; when it closes the member is queried again so wallet and debt show the
        /// new amounts.
        /// </summary>
        private void ShowRechargeDialog() {
            if(mMember == null) {
                return;
            }

            MemberRechargeDialog dialog = new MemberRechargeDialog(this, mMember);
            dialog.Closed += delegate(object sender, EventArgs args) {
                LoadMember(mMember.card_no);
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// Reached from the radio button and from the hotkey; reloads the member when the upgrade
        /// dialog closes so the Plus expiry updates.
        /// </summary>
        private void ShowUpgradePlusDialog() {
            if(mMember == null) {
                return;
            }

            UpgradeVipDialog dialog = new UpgradeVipDialog(mMember.getCardNo(), this);
            dialog.Closed += delegate(object sender, EventArgs args) {
                LoadMember(mMember.getCardNo());
            };
            dialog.ShowDialog();
        }

        public override void InitView() {
            base.InitView();
            HideTitleBar();

            // The password starts masked, matching mIsShowPsd's default of false.
            SetPswType();

            //会员升级title
            rbUpgradePlus.Content = "开通/续费Plus会员(" + MainShotCut.Get().AddVip + ")";

            // The picked date is only written into the birthday field; nothing is sent until Save.
            crlBirthdayProp.ClickRightBtnAction = 
                delegate(object o, RoutedEventArgs args) {
                    PickDateDialog dialog = new PickDateDialog(this) {
                        SelectedAction = (dt) => {
                            crlBirthdayProp.PropValue = DateUtils.SimpleFormat(dt);
                            return true;
                        }
                    };

                    dialog.ShowDialog();
                    args.Handled = true;
                };

            // The eye icon flips mIsShowPsd and switches the password box between clear and masked
            // text.
            ViewOnClick.OnClickDown(imgShowPsd, delegate(object sender, MouseButtonEventArgs args) {
                mIsShowPsd = !mIsShowPsd;
                if(mIsShowPsd) {
                    ClearPswType();
                }else {
                    SetPswType();
                }
                args.Handled = true;
            });
            //点击返回按钮 
            ViewOnClick.OnClickDown(crlBack, delegate(object sender, MouseButtonEventArgs e) {
                Close();
                e.Handled = true;
            });
            //会员寄存商品
            ViewOnClick.OnClickDown(bdSavePro, delegate(object sender, MouseButtonEventArgs e) {
                MemberSavePro(); 
                e.Handled = true;
            });
            //会员取商品
            ViewOnClick.OnClickDown(bdGetPro, delegate(object sender, MouseButtonEventArgs e) {
                MemberGetPro();
                e.Handled = true;
            });
            btnSave.Click += delegate(object sender, RoutedEventArgs args) {
                Save();
                args.Handled = true;
            };
            //查询充值记录
            btRechargeHistory.Click += delegate(object sender, RoutedEventArgs args) {
                ShowRechargeHistory();
                args.Handled = true;
            };
            btBalanceChangeHistory.Click += delegate(object sender, RoutedEventArgs args) {
                ShowBalanceChangeHistory();
                args.Handled = true;
            };
            btnRecharge.Click += delegate(object sender, RoutedEventArgs args) {
                ShowRechargeDialog();
                args.Handled = true;
            };
            rbUpgradePlus.Click += delegate(object sender, RoutedEventArgs args) {
                ShowUpgradePlusDialog();
                args.Handled = true;
            };
            btRedactBouns.Click += delegate(object sender, RoutedEventArgs args) {
                RedactMemberBouns();
                args.Handled = true;
            };
            btWriteOff.Click += delegate(object sender, RoutedEventArgs args) {
                // Uses mCardNo rather than mMember, so it opens even before the member query
                // finishes.
                new ShowDebtDetailListDialog(this, mCardNo).ShowDialog();
                args.Handled = true;
            };
        }

        /// <summary>
        /// True while the password is shown as plain text; only the eye icon handler changes it.
        /// </summary>
        private bool mIsShowPsd;

        public void SetPswType() {
            // The placeholder is reset to empty each time the box changes mode.
            crlVipPsw.SetValue(HandyControl.Controls.InfoElement.PlaceholderProperty, "");
            ViewUtils.SetPasswordType(crlVipPsw);
        }

        public void ClearPswType() {
            crlVipPsw.SetValue(HandyControl.Controls.InfoElement.PlaceholderProperty, "");
            ViewUtils.SetClearPasswordType(crlVipPsw);
        }

        public void MemberSavePro() {
            MemberSaveProDialog dialog = new MemberSaveProDialog(mCardNo, null) {

            };
            // After the deposit dialog closes, the count is re-queried synchronously with a limit
            // of 10; on failure tbSaveCount keeps its old text.
            dialog.Closed += delegate (object sender, EventArgs args) {
                ParamsMap param = Map(
                    "vip_no", mCardNo);
                GetDepositProNumResult res = HttpRequester.PostSync<GetDepositProNumResult>(
                    ApiClient.GET_DEPOSIT_PRO_COUNT,
                    param, 10);
                if(res.IsSucceed()) tbSaveCount.Text = res.result + "件";
            };
            dialog.ShowDialog();
        }

        public void MemberGetPro() {
            // Drops the last character (the unit suffix) and tests the number, e.g. "3件" becomes
            // "3", which is above zero and opens the dialog, while "0件" gives the warning.
            bool result = DecimalUtils.Trim(tbSaveCount.Text.Substring(0, tbSaveCount.Text.Length - 1), 2) > 0;
            if (!result) {
                ToastWaring("会员没有寄存商品");
            } else {
                MemberGetProDialog dialog = new MemberGetProDialog(mCardNo, this) {

                };
                // Refreshes the deposit count the same way MemberSavePro does once products have
                // been taken out.
                dialog.Closed += delegate (object sender, EventArgs args) {
                    ParamsMap param = Map(
                        "vip_no", mCardNo);
                    GetDepositProNumResult res = HttpRequester.PostSync<GetDepositProNumResult>(
                        ApiClient.GET_DEPOSIT_PRO_COUNT,
                        param, 10);
                    if (res.IsSucceed()) tbSaveCount.Text = res.result + "件";
                };
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// 修改会员积分
        /// </summary>
        private void RedactMemberBouns() {
            if(mMember == null) {
                return;
            }

            // No Closed handler here, so the bonus label keeps its old value until the next
            // LoadMember.
            new RedactMemberBounsDialog(mMember, this).ShowDialog();
        }

        private void ShowBalanceChangeHistory() {
            new BalanceChangeHistoryDialog(mCardNo, this).ShowDialog();
        }

        protected override void AfterInit() {
            base.AfterInit();
            // Fills the deposit count synchronously before the dialog is used.
            ParamsMap param = Map(
            "vip_no", mCardNo);
            GetDepositProNumResult res = HttpRequester.PostSync<GetDepositProNumResult>(
                ApiClient.GET_DEPOSIT_PRO_COUNT,
                param, 10);
            if (res.IsSucceed()) tbSaveCount.Text = res.result + "件";

            string Open_PLUS_membership = AuthManager.Get().GetStaffAuth("Open_PLUS_membership");
            // Hides the Plus upgrade button when the staff permission value is the negative one.
            if (Open_PLUS_membership.Equals("否")) rbUpgradePlus.Visibility = Visibility.Collapsed;
        }

        private void ShowRechargeHistory() {
            new RechargeHistoryDialog(mCardNo, this).ShowDialog();
        }

        private void Save() {
            // Saving needs a loaded member; the fields are then read from the controls as
            // currently edited.
            Member member = mMember;
            if(member == null) {
                ToastWaring("错误的会员，请重新查询");
                return;
            }

            string cardNo = crlCardNoProp.PropValue;
            string name = crlNameProp.PropValue;
            string tel = crlTelProp.PropValue;
            string birthday = crlBirthdayProp.PropValue;
            // The discount is read as the displayed text, which is the tenfold-scaled value from
            // Apply.
            string discount = crlDiscountProp.PropValue;
            string debtLimit = crlDebtLimitProp.PropValue;

            ParamsMap param1 = new ParamsMap();
            param1.Put("vip_no", cardNo);

            // Only a changed password needs the password-setting right. Without it, a modal
            // permission request runs; its listener sets comeOn, and because ShowDialog blocks
            // until that dialog closes, comeOn is checked afterwards and the save stops if
            // permission was not granted.
            if (!crlVipPsw.Text.Equals(member.original_password)) {
                //如果当前员工没有会员密码设置的权限
                if (AuthManager.Get().unable("密码设置")) {
                    //新建一个结果回调
                    bool comeOn = false;
                    ApplyForRightDialog rightDialog = new ApplyForRightDialog(this, "密码设置");
                    rightDialog.SetListener((param) => { comeOn = true; });
                    rightDialog.ShowDialog();   ///弹窗授权
                                            //如果结果回调不为true 则结束函数接下来的操作
                    if (!comeOn) return;
                }
            }
            // new_password is sent even when unchanged; the whole body goes as one JSON string
            // under "params", next to vip_no taken from the card field.
            JsonObject body1 = new JsonObject() {
                ["name"] = name,
                ["tel"] = tel,
                ["birthday"] = birthday,
                ["discount_rate"] = discount,
                ["debt_limit"] = debtLimit,
                ["new_password"] = crlVipPsw.Text
            };
            param1.Put("params", JsonUtils.ToJson(body1));
            // Asynchronous post whose callbacks are skipped once the dialog has closed; both the
            // success and failure toasts show the server's errmsg, and transport errors show the
            // error text. mMember is not reloaded after saving.
            HttpRequester.Post<VipPayInfoResult>(ApiClient.UPDATE_VIP_INFO, param1, 
                delegate(VipPayInfoResult data) {
                    if(isClosed) {
                        return;
                    }

                    if(data.IsSucceed()) {
                        ToastSuccess(data.errmsg);
                    }else {
                        ToastWaring(data.errmsg);
                    }
                },
                delegate(string err) {
                    if(isClosed) {
                        return; 
                    }
                    ToastWaring(err);
                });
        }

        /// <summary>
        /// Growl notifications are sent to this dialog's panel while it is active and released from
        /// it when it loses focus.
        /// </summary>
        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            //激活时把通知栏放到这个界面
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);
        }
        protected override void OnDeactivated(EventArgs e) {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);
        }
    }
}
