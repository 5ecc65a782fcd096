/*
 * Provides the settings panel for the AI scale. The four bool properties read and write straight
 * through to the shared AISetting object from GlobalSetting, and raise PropertyChanged so XAML
 * bindings stay in sync. InitData must run before InitView, because every handler and RefreshUI
 * dereference mSetting. InitView wires the brand combo box, the enable checkbox and the action
 * buttons to AIScaleManager and its dialogs, then calls RefreshUI to load the saved values. The
 * chosen brand is written back to the setting only when the control unloads.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Ride.hardware.scale.aiscale;
using Ride.module.product.model;
using Ride.module.setting;
using Ride.util;
using Ride.view.dialog;
using Ride.view.window;

namespace Ride.view.control.settingwindow
{
    /// <summary>
    /// AiSettingFragment.xaml 的交互逻辑
    /// </summary>
    public partial class AiSettingFragment : BaseUserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the AISetting instance owned by GlobalSetting, not a copy, so every property
        /// setter below changes the global setting at once.
        /// </summary>
        private AISetting mSetting;
        /// <summary>
        /// Captured once in InitView from the saved setting. Later combo box selections do not
        /// update it, so the brand checks on the buttons use the brand that was loaded when the
        /// view was built.
        /// </summary>
        private String scaleBrandName;

        /// <summary>
        /// Each of these wrappers writes into mSetting and then raises PropertyChanged with its own
        /// name, so a two-way binding and the saved setting never drift apart.
        /// </summary>
        public Boolean QtOpenAIScale
        {
            get => this.mSetting.SetOpenAI;
            set
            {
                this.mSetting.SetOpenAI = value;
                this.OnPropertyChanged("QtOpenAIScale");
            }
        }

        public Boolean IsReportAIProName
        {
            get => mSetting.IsReportAIProName;
            set
            {
                mSetting.IsReportAIProName = value;
                OnPropertyChanged("IsReportAIProName");
            }
        }

        public Boolean OnlyOneAutoJoin
        {
            get => mSetting.OnlyOneAutoJoin;
            set
            {
                mSetting.OnlyOneAutoJoin = value;
                OnPropertyChanged("OnlyOneAutoJoin");
            }
        }

        public Boolean ResultIsShowDialog
        {
            get => mSetting.ResultIsShowDialog;
            set
            {
                mSetting.ResultIsShowDialog = value;
                OnPropertyChanged("ResultIsShowDialog");
            }
        }



        public AiSettingFragment()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Takes the shared AI setting. InitView, RefreshUI and the Unloaded handler all assume
        /// this has already run.
        /// </summary>
        protected override void InitData()
        {
            this.mSetting = GlobalSetting.Get().AiSetting;
        }

        protected override void InitView()
        {
            //初始化控件绑定事件
            scaleBrandName = this.mSetting.AIScaleType;
            // The fixed brand choices. The visibility and brand checks compare the combo box Text
            // against these strings, plus alias values that are not offered in this list.
            this.AIScaleType.ItemsSource = new System.Collections.Generic.List<String>() { "食方", "佰伦斯","小象/三青鸟","创智链" };
            // Both check and uncheck run Changed, so the brand-specific panels show or hide as
            // soon as the checkbox toggles.
            this.cbOpenAIScale.Checked += this.Changed;
            this.cbOpenAIScale.Unchecked += this.Changed;

            //选中事件出发之后延迟调用，同时进行判断
            this.AIScaleType.SelectionChanged += (sender, args) =>
            {
                // Changed reads the combo box Text, not the selected item. The 200 ms delay gives
                // Text time to take the new selection before the visibility is recomputed.
                PostDelay(() => this.Changed(sender, args),200);
            };

            //激活售卖灵AIC-150服务
            this.btActiveCzlAi.Click += (sender, args) =>
            {
                //首先判断该服务是否已经激活，已激活则提示不用再次激活
                try
                {
                    // If the active-state query throws, the exception is swallowed and the
                    // activation dialog still opens, so a failed check is treated as "not active".
                    // The early return on success leaves args.Handled unset.
                    if (AIScaleManager.Get().IsAIActive())
                    {
                        Toast.Success("服务已经激活，无需再次激活");
                        return;
                    }
                }
                catch(Exception e)
                {
                    e.ToString();
                }
                //弹窗来激活
                CzlAIActiveDialog czlAIActiveDialog = new CzlAIActiveDialog();
                czlAIActiveDialog.ShowDialog();
                args.Handled = true;
            };

            // Only a click that leaves the box checked shows the re-login warning. Unchecking, or
            // an indeterminate null state, returns silently.
            this.cbOpenAIScale.Click += (sender, args) => {
                if (!this.cbOpenAIScale.IsChecked.HasValue || !this.cbOpenAIScale.IsChecked.Value)
                    return;
                Toast.Waring("请重新登陆以便重启服务");
                args.Handled = true;
            };

            //食方官方激活服务
            this.btInstallSFAi.Click += (sender, args) =>
            {
                try
                {
                    string strBasePath = AppDomain.CurrentDomain.BaseDirectory;
                    // The installer path is built from the application base directory. A missing
                    // file makes Process.Start throw, and the catch reports that exact relative
                    // path to the user.
                    string fPath = strBasePath + "extend\\sf\\AIScale(3.5.7.388)-Server-x64-VO.exe";
                    System.Diagnostics.Process.Start(fPath);
                }
                catch (Exception e)
                {
                    Toast.Waring("打开食方AI插件安装包失败，请检查安装路径下的extend/sf/AIScale(3.5.7.388)-Server-x64-VO.exe是否存在");
                }

                args.Handled = true;
            };
            this.btActive.Click += (sender, args) =>
            {
                // The same guard starts each of the six learning-data buttons. An empty name, or
                // anything other than the first brand or its alias, stops with a warning and marks
                // the click handled.
                if (StringExtensions.IsEmpty(this.scaleBrandName) || !this.scaleBrandName.EqualsAnyOne("食方", "客无忧AI1.0"))
                {
                    Toast.Waring("此功能目前只支持食方品牌");
                    args.Handled = true;
                    return;
                }
                //首先判断该服务是否已经激活，已激活则提示不用再次激活
                try
                {
                    if (AIScaleManager.Get().IsAIActive())
                    {
                        Toast.Success("服务已经激活，无需再次激活");
                        return;
                    }
                }
                catch (Exception e)
                {
                    e.ToString();
                }
                //弹窗来激活
                AIActiveDialog aiActiveDialog = new AIActiveDialog();
                aiActiveDialog.ShowDialog();
                args.Handled = true;
            };
            this.btCancel.Click += (sender, args) =>
            {
                if (StringExtensions.IsEmpty(this.scaleBrandName) || !this.scaleBrandName.EqualsAnyOne("食方", "客无忧AI1.0"))
                {
                    Toast.Waring("此功能目前只支持食方品牌");
                    args.Handled = true;
                    return;
                }
                // The deregistration runs only in the confirm callback. Any exception from
                // ReleaseRegister is discarded, and no success toast is shown.
                this.AlertDialog("确定要注销当前服务吗", () =>
                {
                    try
                    {
                        AIScaleManager.Get().ReleaseRegister();
                    }
                    catch(Exception e)
                    {
                    }
                }, null, "确定", "取消");
                args.Handled = true;
            };
            this.btClearData.Click += (sender, args) =>
            {
                if (StringExtensions.IsEmpty(this.scaleBrandName) || !this.scaleBrandName.EqualsAnyOne("食方", "客无忧AI1.0"))
                {
                    Toast.Waring("此功能目前只支持食方品牌");
                    args.Handled = true;
                    return;
                }
                this.AlertDialog("确定要清空学习数据吗", () =>
                {
                    // A true return from CleatLearningData is reported as success. False gives a
                    // retry prompt, and both outcomes are shown only after the user confirms.
                    if (AIScaleManager.Get().CleatLearningData())
                        Toast.Success("清空成功");
                    else
                        Toast.Waring("清空失败，请重新尝试");
                }, null, "确定", "取消");
                args.Handled = true;
            };
            this.btClearDataByCode.Click += (sender, args) =>
            {
                if (StringExtensions.IsEmpty(this.scaleBrandName) || !this.scaleBrandName.EqualsAnyOne("食方", "客无忧AI1.0"))
                {
                    Toast.Waring("此功能目前只支持食方品牌");
                    args.Handled = true;
                    return;
                }

                // 授权密码
                ClearDataByCode();

                args.Handled = true;
            };
            this.btEduceData.Click += (sender, args) =>
            {
                if (StringExtensions.IsEmpty(this.scaleBrandName) || !this.scaleBrandName.EqualsAnyOne("食方", "客无忧AI1.0"))
                {
                    Toast.Waring("此功能目前只支持食方品牌");
                    args.Handled = true;
                    return;
                }
                ReturnEduceMessage info = AIScaleManager.Get().EduceLearningData();
                // A status of 0 means success, and the toast then shows the exported file path.
                // Any other status shows the returned message.
                if (info.status.Equals(0))
                {
                    Toast.Success("导出成功，文件路径为：" + info.file,10);
                } else
                {
                    Toast.Waring("导出失败：" + info.message);
                }
                args.Handled = true;
            };
            this.btImportData.Click += (sender, args) =>
            {
                if (StringExtensions.IsEmpty(this.scaleBrandName) || !this.scaleBrandName.EqualsAnyOne("食方", "客无忧AI1.0"))
                {
                    Toast.Waring("此功能目前只支持食方品牌");
                    args.Handled = true;
                    return;
                }
                Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();  //选择文件
                string filePath = "";
                if (fileDialog.ShowDialog() == true)
                {
                    filePath = fileDialog.FileName;
                }
                // Backslashes become forward slashes before the path goes to ImportLearningData.
                // For example, C:\data\a.db becomes C:/data/a.db.
                filePath = filePath.Replace("\\", "/");
                string resultCode = AIScaleManager.Get().ImportLearningData(filePath);
                // Only the exact string "Success" counts as success. Any other return value is
                // appended to the failure toast.
                if (resultCode.Equals("Success"))
                {
                    Toast.Success("导入成功");
                } else
                {
                    Toast.Waring("导入失败："+resultCode);
                }
                args.Handled = true;
            };

            // Runs after all handlers are attached, so setting the checkbox and the combo box here
            // also fires Changed through those handlers.
            this.RefreshUI();

            //先确保不会其他地方更改AISetting中值
            this.Unloaded += (sender, args) => {
                // The combo box Text is copied back only when it differs from the saved type, so
                // the setting is persisted when the panel goes away.
                if (!this.mSetting.AIScaleType.Equals(this.AIScaleType.Text))
                    this.mSetting.AIScaleType = this.AIScaleType.Text;
            };

        }

        /// <summary>
        /// Shares the visibility rule with RefreshUI. Both panels need the checkbox to be
        /// explicitly checked; a null IsChecked counts as unchecked.
        /// </summary>
        private void Changed(object sender, RoutedEventArgs args)
        {
            String ss = this.AIScaleType.Text;
            // Example: with the box checked and the fourth brand chosen, spAIConfig collapses and
            // the activation button below becomes visible. With the first brand chosen, the
            // reverse happens.
            this.spAIConfig.Visibility = (!this.cbOpenAIScale.IsChecked.HasValue || !this.cbOpenAIScale.IsChecked.Value || StringExtensions.IsEmpty(ss) || !ss.EqualsAnyOne("食方", "客无忧AI1.0")) ? Visibility.Collapsed : Visibility.Visible;
            this.btActiveCzlAi.Visibility = (!this.cbOpenAIScale.IsChecked.HasValue || !this.cbOpenAIScale.IsChecked.Value || StringExtensions.IsEmpty(ss) || !ss.EqualsAnyOne("创智链", "客无忧AI2.0")) ? Visibility.Collapsed : Visibility.Visible;
        }


        private static void ClearDataByCode()
        {
            CleatLearningDataByCodeDialog  dialog = new CleatLearningDataByCodeDialog();
            dialog.ShowDialog();
        }
        /// <summary>
        /// Reassigning each property to its own stored value changes nothing in the setting. It
        /// only raises PropertyChanged, so bound controls pick up the saved state.
        /// </summary>
        private void RefreshUI()
        {
            this.QtOpenAIScale = this.mSetting.SetOpenAI;
            this.IsReportAIProName = this.mSetting.IsReportAIProName;

            this.OnlyOneAutoJoin = this.mSetting.OnlyOneAutoJoin;
            this.ResultIsShowDialog = this.mSetting.ResultIsShowDialog;                        

            //根据配置文件设置当前下拉列表选中项
            this.AIScaleType.Text = this.mSetting.AIScaleType;

            //根据配置文件初始化显示
            String ss = this.AIScaleType.Text;
            this.spAIConfig.Visibility = (!this.cbOpenAIScale.IsChecked.HasValue || !this.cbOpenAIScale.IsChecked.Value || StringExtensions.IsEmpty(ss) || !ss.EqualsAnyOne("食方", "客无忧AI1.0")) ? Visibility.Collapsed : Visibility.Visible;
            this.btActiveCzlAi.Visibility = (!this.cbOpenAIScale.IsChecked.HasValue || !this.cbOpenAIScale.IsChecked.Value || StringExtensions.IsEmpty(ss) || !ss.EqualsAnyOne("创智链", "客无忧AI2.0")) ? Visibility.Collapsed : Visibility.Visible;


        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses the null-conditional call, so raising the event with no subscribers does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
