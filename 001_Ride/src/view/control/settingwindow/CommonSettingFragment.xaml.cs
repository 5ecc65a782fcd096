/*
 * Shows the general cashier settings, lets the user change them, and copies them to and from a
 * server by shop. InitData takes the shared CommonSetting object. Each bool property reads and
 * writes that object directly, and RefreshUI pushes every stored value into the bindings and combo
 * boxes. Combo-box texts are copied back into the setting only when the control unloads.
 * Practice-mode orders for a chosen date can be synced through SyncOfflineOrderTask, which reports
 * progress to the progress bar and totals to a toast.
 */
using HandyControl.Controls;
using Newtonsoft.Json;
using Ride.module.database.dbhelper;
using Ride.module.order.model;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.setting.model;
using Ride.net.result;
using Ride.util;
using Ride.view.dialog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using static Ride.module.setting.model.CommonSettingModel;

namespace Ride.view.control.settingwindow
{
    /// <summary>
    /// 通用设置
    /// </summary>
    public partial class CommonSettingFragment : BaseUserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared settings object taken from GlobalSetting in InitData. It is null until InitData
        /// runs, so any property getter or RefreshUI call before then throws.
        /// </summary>
        private CommonSetting mSetting;
        /// <summary>
        /// Date picked in DatePicker, formatted with the current culture and used as the key for
        /// QuerybyDate. When empty, SyncPracticeOrder fills it with today's date.
        /// </summary>
        public string mDate;
        /// <summary>
        /// Holds the most recent sync task. Each SyncPracticeOrder call with orders present
        /// replaces it with a new one.
        /// </summary>
        private SyncOfflineOrderTask mTaskSyncOfflineOrder;
        /// <summary>
        /// Each property below forwards to the same-named member of mSetting. It raises
        /// PropertyChanged on every set, even when the value is unchanged. RefreshUI depends on
        /// that to refresh the bindings.
        /// </summary>
        public bool SaveStaffNo
        {
            get => mSetting.SaveStaffNo;
            set
            {
                mSetting.SaveStaffNo = value;
                OnPropertyChanged(nameof(SaveStaffNo));
            }
        }

        public bool InStoreAutoAccept
        {
            get => mSetting.InStoreAutoAccept;
            set
            {
                mSetting.InStoreAutoAccept = value;
                OnPropertyChanged(nameof(InStoreAutoAccept));
            }
        }

        public bool DeliveryAutoAccept
        {
            get => mSetting.DeliveryAutoAccept;
            set
            {
                mSetting.DeliveryAutoAccept = value;
                OnPropertyChanged(nameof(DeliveryAutoAccept));
            }
        }

        public bool StoreAutoAccept
        {
            get => mSetting.StoreAutoAccept;
            set
            {
                mSetting.StoreAutoAccept = value;
                OnPropertyChanged(nameof(StoreAutoAccept));
            }
        }

        public bool FullScreen
        {
            get => mSetting.FullScreen;
            set
            {
                mSetting.FullScreen = value;
                OnPropertyChanged(nameof(FullScreen));
            }
        }

        public bool IsShowVipCoupon
        {
            get => mSetting.IsShowVipCoupon;
            set
            {
                mSetting.IsShowVipCoupon = value;
                OnPropertyChanged(nameof(IsShowVipCoupon));
            }
        }

        public bool IsAllowNoNumAdd
        {
            get => mSetting.IsAllowNoNumAdd;
            set
            {
                mSetting.IsAllowNoNumAdd = value;
                OnPropertyChanged(nameof(IsAllowNoNumAdd));
            }
        }

        public bool IsSecondaryConfirmation
        {
            get => mSetting.IsSecondaryConfirmation;
            set
            {
                mSetting.IsSecondaryConfirmation = value;
                OnPropertyChanged(nameof(IsSecondaryConfirmation));
            }
        }

        public bool IsAutoSyncTime
        {
            get => mSetting.IsAutoSyncTime;
            set
            {
                mSetting.IsAutoSyncTime = value;
                OnPropertyChanged(nameof(IsAutoSyncTime));
            }
        }

        public bool IsShowMenu
        {
            get => mSetting.IsShowMenu;
            set
            {
                mSetting.IsShowMenu = value;
                OnPropertyChanged(nameof(IsShowMenu));
            }
        }

        public bool FullKeyBoard
        {
            get => mSetting.FullKeyBoard;
            set
            {
                mSetting.FullKeyBoard = value;
                OnPropertyChanged(nameof(FullKeyBoard));
            }
        }

        public bool FuzzyQuery
        {
            get => mSetting.FuzzyQuery;
            set
            {
                mSetting.FuzzyQuery = value;
                OnPropertyChanged(nameof(FuzzyQuery));
            }
        }

        public bool IsFuzzyQueryMember
        {
            get => mSetting.IsFuzzyQueryMember;
            set
            {
                mSetting.IsFuzzyQueryMember = value;
                OnPropertyChanged(nameof(IsFuzzyQueryMember));
            }
        }

        public bool IsCreatMember
        {
            get => mSetting.IsCreatMember;
            set
            {
                mSetting.IsCreatMember = value;
                OnPropertyChanged(nameof(IsCreatMember));
            }
        }

        public bool OpenWeighingMode
        {
            get => mSetting.OpenWeighingMode;
            set
            {
                mSetting.OpenWeighingMode = value;
                OnPropertyChanged(nameof(OpenWeighingMode));
            }
        }

        public bool AutoTakeWeight
        {
            get => mSetting.AutoTakeWeight;
            set
            {
                mSetting.AutoTakeWeight = value;
                OnPropertyChanged(nameof(AutoTakeWeight));
            }
        }

        public bool ContinuousTakeWeight
        {
            get => mSetting.ContinuousTakeWeight;
            set
            {
                mSetting.ContinuousTakeWeight = value;
                OnPropertyChanged(nameof(ContinuousTakeWeight));
            }
        }

        public bool NoAutoTakeWeightIfCodeIsThirteen
        {
            get => mSetting.NoAutoTakeWeightIfCodeIsThirteen;
            set
            {
                mSetting.NoAutoTakeWeightIfCodeIsThirteen = value;
                OnPropertyChanged(nameof(NoAutoTakeWeightIfCodeIsThirteen));
            }
        }

        public bool AllowLooseProChangeNum
        {
            get => mSetting.AllowLooseProChangeNum;
            set
            {
                mSetting.AllowLooseProChangeNum = value;
                OnPropertyChanged(nameof(AllowLooseProChangeNum));
            }
        }

        public bool IsJudgeDate
        {
            get => mSetting.IsJudgeDate;
            set
            {
                mSetting.IsJudgeDate = value;
                OnPropertyChanged(nameof(IsJudgeDate));
            }
        }

        public bool PracticeMode
        {
            get => mSetting.PracticeMode;
            set
            {
                mSetting.PracticeMode = value;
                OnPropertyChanged(nameof(PracticeMode));
            }
        }

        public CommonSettingFragment()
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            this.mSetting = GlobalSetting.Get().CommonSetting;
            // The displayed strings are the values stored in the setting, through the Unloaded
            // handler and RefreshUI. Renaming an entry changes what gets persisted and what
            // earlier stored text is matched against.
            this.cbAutoSyncTimeInterval.ItemsSource = new List<string> { "不同步", "5秒", "10秒", "30秒", "1分", "3分", "5分", "10分", "30分" };
            this.cbLooseCode13.ItemsSource = new List<string> { "13位金额码", "13位重量码" };
            this.LooseCode18NumUnit.ItemsSource = new List<string> { "kg", "500g", "g" };
            this.cbLooseCode18.ItemsSource = new List<string> { "18位重量码(金额 + 重量)", "18位金额码(重量 + 金额)" };
        }

        protected override void InitView()
        {
            // Both buttons open a confirmation dialog first. The network call runs only if the
            // user confirms.
            this.rbUploading.Click += (o, e) =>
            {
                Uploading();
            };
            this.rbDownload.Click += (o, e) =>
            {
                DownLoad();
            };

            // Loads the stored values into the checkboxes and combo boxes before the remaining
            // handlers are attached.
            RefreshUI();

            // Attached after RefreshUI. Moving it earlier could make restoring a stored true value
            // be logged as if the cashier had just turned practice mode on.
            this.cbPracticeMode.Checked += (sender, args) =>
            {
                LogHelper.OpRecord("收银员开启练习模式");
                Reporter.Get().put("开启练习模式");
            };

            this.DatePicker.SelectedDateChanged += (sender, args) =>
            {
                // Ignores events that carry no new DateTime, for example when the selection is
                // cleared.
                if ((args.AddedItems.Count == 0 || !(args.AddedItems[0] is DateTime dateTime))) return;

                // mDate is kept even when that date has no orders. A later sync then queries the
                // same date and shows its own "nothing to sync" warning.
                this.mDate = dateTime.ToString(System.Globalization.CultureInfo.CurrentCulture);
                var dao = DaoManager.Get().OrderOfPracticeDao();
                var mDataList = dao.QuerybyDate(mDate);
                if (mDataList != null && mDataList.Count > 0) return;

                Toast.Waring("当前日期并无练习订单数据");
            };

            this.btSynchronousData.Click += (sender, args) =>
            {
                SyncPracticeOrder();
                // Marks the routed Click as handled so it does not bubble to parent elements.
                args.Handled = true;
            };

            this.Unloaded += (sender, args) =>
            {
                // The combo boxes are not bound, so their texts are written into mSetting only
                // here, when the control unloads. Each text is copied when the stored value is
                // empty or differs from the combo text.
                if (StringExtensions.IsEmpty(mSetting.IsAutoSyncTimeInterval) || !mSetting.IsAutoSyncTimeInterval.Equals(this.cbAutoSyncTimeInterval.Text))
                {
                    mSetting.IsAutoSyncTimeInterval = this.cbAutoSyncTimeInterval.Text;
                }

                if (StringExtensions.IsEmpty(mSetting.IsLooseCode13) || !mSetting.IsAutoSyncTimeInterval.Equals(this.cbLooseCode13.Text))
                {
                    mSetting.IsLooseCode13 = this.cbLooseCode13.Text;
                }

                if(StringExtensions.IsEmpty(mSetting.LooseCode18NumUnit) || !mSetting.LooseCode18NumUnit.Equals(this.LooseCode18NumUnit.Text))
                {
                    mSetting.LooseCode18NumUnit = this.LooseCode18NumUnit.Text;
                }

                if (StringExtensions.IsEmpty(mSetting.IsLooseCode18) || !mSetting.IsAutoSyncTimeInterval.Equals(this.cbLooseCode18.Text))
                {
                    mSetting.IsLooseCode18 = this.cbLooseCode18.Text;
                }
            };
        }

        private void SyncPracticeOrder()
        {
            if (StringExtensions.IsEmpty(this.mDate))
            {
                // DateTime.Now.Date has its time set to midnight, the same as a date picked in the
                // DatePicker. Both therefore give the same culture-formatted string for
                // QuerybyDate.
                this.mDate = DateTime.Now.Date.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }

            var dao = DaoManager.Get().OrderOfPracticeDao();
            var mDataList = dao.QuerybyDate(mDate);
            var size = mDataList.Count;
            if (size > 0)
            {
                // The task receives the practice orders for mDate. Its progress and done callbacks
                // are set before ExecAsync starts it.
                mTaskSyncOfflineOrder = new SyncOfflineOrderTask(mDataList, true)
                {
                    ProgressAction = (cur, total) =>
                    {
                        // Skips the update once the control is closed. The UI change itself is
                        // sent to the UI thread.
                        if (!this.isClosed)
                        {
                            RunOnUiThread(() =>
                            {
                                // The percentage is cur/total*100 computed in float. For example,
                                // cur 3 of total 12 gives 25, and the text shows 3.
                                this.ProgressBar.Value = (double)((float)cur / total * 100);
                                this.ProgressBar.Text = cur.ToString();
                            });
                        }
                    }
                };

                mTaskSyncOfflineOrder.SetDoneAction(res =>
                {
                    if (res.IsSucceed)
                    {
                        var data = res.Data;
                        // The result data holds the succeeded count at index 0 and the failed
                        // count at index 1.
                        var succeedCount = data[0];
                        var errorCount = data[1];
                        var msg = string.Format("订单同步完成：成功{0}笔，失败{1}笔", succeedCount, errorCount);
                        // A fully successful sync shows a success toast. If any order failed, for
                        // example 8 succeeded and 2 failed, the same message is shown as a warning
                        // instead.
                        if (errorCount == 0)
                        {
                            Toast.Success(msg);
                        }
                        else
                        {
                            Toast.Waring(msg);
                        }

                        RunOnUiThread(() =>
                        {
                            if (this.isClosed) return;

                            this.ProgressBar.Value = 100;
                            // The text shows the total processed, succeeded plus failed, and then
                            // the bar is collapsed.
                            this.ProgressBar.Text = (succeedCount + errorCount).ToString();
                            this.ProgressBar.Visibility = Visibility.Collapsed;
                        });
                    }
                    else
                    {
                        // On failure the task's error message is shown, and the progress bar is
                        // left as it is.
                        Toast.Waring(res.ErrMsg);
                    }
                });

                Toast.Info("正在同步练习订单..");
                // The bar is made visible before ExecAsync so progress callbacks have something to
                // show.
                this.ProgressBar.Visibility = Visibility.Visible;
                mTaskSyncOfflineOrder.ExecAsync();
            }
            else
            {
                Toast.Waring("当前并无可同步的订单");
            }
        }

        private void RefreshUI()
        {
            // Each property is assigned its own stored value. This looks like a no-op, but every
            // setter raises PropertyChanged, which makes the bound controls re-read from mSetting.
            FullScreen = mSetting.FullScreen;
            IsShowMenu = mSetting.IsShowMenu;
            SaveStaffNo = mSetting.SaveStaffNo;
            PracticeMode = mSetting.PracticeMode;
            FullKeyBoard = mSetting.FullKeyBoard;
            InStoreAutoAccept = mSetting.InStoreAutoAccept;
            DeliveryAutoAccept = mSetting.DeliveryAutoAccept;
            StoreAutoAccept = mSetting.StoreAutoAccept;
            FuzzyQuery = mSetting.FuzzyQuery;
            IsFuzzyQueryMember = mSetting.IsFuzzyQueryMember;
            IsCreatMember = mSetting.IsCreatMember;
            AutoTakeWeight = mSetting.AutoTakeWeight;
            ContinuousTakeWeight = mSetting.ContinuousTakeWeight;
            NoAutoTakeWeightIfCodeIsThirteen = mSetting.NoAutoTakeWeightIfCodeIsThirteen;
            AllowLooseProChangeNum = mSetting.AllowLooseProChangeNum;
            IsJudgeDate = mSetting.IsJudgeDate;
            OpenWeighingMode = mSetting.OpenWeighingMode;
            IsShowVipCoupon = mSetting.IsShowVipCoupon;
            IsAllowNoNumAdd = mSetting.IsAllowNoNumAdd;
            IsSecondaryConfirmation = mSetting.IsSecondaryConfirmation;
            IsAutoSyncTime = mSetting.IsAutoSyncTime;
            // The combo boxes get the stored strings directly, since they are not bound to
            // properties.
            this.cbAutoSyncTimeInterval.Text = mSetting.IsAutoSyncTimeInterval;
            this.cbLooseCode13.Text = mSetting.IsLooseCode13;
            this.cbLooseCode18.Text = mSetting.IsLooseCode18;
            this.LooseCode18NumUnit.Text = mSetting.LooseCode18NumUnit;
        }


        /******************************************通知UI改变START***********************************************/
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Raised by every property setter. The null-conditional call does nothing when no
            // binding is listening.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            // Returns false and raises nothing when value equals field under the default comparer,
            // for example when true is written over true.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }


        /******************************************通知UI改变END***********************************************/

        public void Uploading()
        {
            // Uploads what is persisted locally under SETTING_COMMON, not the unsaved values in
            // mSetting. The dialog text warns the user about this.
            AlertDialog("请确保当前配置已在本地生效，否则上传的则是上次配置", () =>
            {
                CommonSettingModel common = new CommonSettingModel();
                // The stored JSON is parsed into CommonSettingModel and serialized again. Only
                // members of that model are sent.
                common = JsonUtils.FromJson<CommonSettingModel>(LocalData.Get("SETTING_COMMON", ""));
                var requestdata = JsonUtils.ToJson(common);
                string shopsId = Ride.module.shop.ShopConfigUtils.Get().GetShop().id;

                // The server keys the configuration by shop id plus the fixed key "commonSetting".
                // DownLoad uses the same pair to read it back.
                Map<string, string> map = new Map<string, string>();
                map.Put("shop_id", shopsId);
                map.Put("key", "commonSetting");
                map.Put("data", requestdata);
                // A blocking POST run inside the dialog callback. Only success is reported, and a
                // failed upload shows nothing.
                var res = Ride.net.RestCsharp.HttpRequester.PostSync<LorsaliaResult<string>>(Ride.net.ApiClient.UPLOADCONFIG, map);
                if (res.IsSucceed()) Toast.Success("上传成功");
            });
        }

        public void DownLoad()
        {
            AlertDialog("为确保配置生效，提示成功后，请重新登录", () =>
            {
                string shopsId = Ride.module.shop.ShopConfigUtils.Get().GetShop().id;

                Map<string, string> map = new Map<string, string>();
                map.Put("shop_id", shopsId);
                map.Put("key", "commonSetting");
                // Fetches the configuration stored for this shop and key. A failed request shows a
                // retry warning and changes nothing.
                var res = Ride.net.RestCsharp.HttpRequester.PostSync<LorsaliaResult<string>>(Ride.net.ApiClient.LOADCONFIG, map);
                if (!res.IsSucceed())
                {
                    Toast.Waring("下载失败，请重试");
                    return;
                }
                var data = res.data;
                // An empty payload means nothing has been uploaded for this shop yet, so no
                // settings are changed.
                if (StringExtensions.IsEmpty(data))
                {
                    Toast.Waring("当前暂无收银机上传配置");
                    return;
                }

                var comonConfig = JsonUtils.FromJson<CommonSettingModel>(data);
                // SaveSomeSetting applies the downloaded model to the global CommonSetting.
                // RefreshUI then re-reads mSetting into the bindings and combo boxes.
                Ride.module.setting.GlobalSetting.Get().CommonSetting.SaveSomeSetting(comonConfig);
                RefreshUI();
                Toast.Success("下载成功");
            });
        }
    }
}
