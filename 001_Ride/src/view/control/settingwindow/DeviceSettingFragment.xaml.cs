/*
 * Backs the cash register's device settings page: receipt printer, cash drawer, scale, LED display
 * and receipt options, all stored on the shared DeviceSetting object taken from GlobalSetting.
 * Bound properties read and write that object directly and raise PropertyChanged so the XAML
 * bindings refresh. Unbound combo boxes and text boxes are filled by RefreshUI and copied back
 * when the page unloads. InitData sets mSetting and the radio-button lists that InitView,
 * RefreshUI and the unload handler all rely on, so it has to run before them. The page can also
 * upload or download the stored device JSON for the current shop under the key "DeviceSetting",
 * and it shows live scale weight through the ScaleWeighListener callbacks.
 */
using Ride.abcp;
using Ride.hardware.led;
using Ride.hardware.scale;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.setting;
using Ride.module.setting.model;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;


namespace Ride.view.control.settingwindow
{
    /// <summary>
    /// DevceSettingFragment.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceSettingFragment : BaseUserControl, INotifyPropertyChanged, ScaleWeighListener
    {
        /// <summary>
        /// The same instance as GlobalSetting.Get().DeviceSetting, assigned in InitData, so every
        /// write through the properties below reaches the shared setting at once. It is null until
        /// InitData runs, and any property read before then would throw.
        /// </summary>
        private DeviceSetting mSetting;
        /// <summary>
        /// Paper-width buttons, used only to attach Checked handlers in RefreshUI. The width is
        /// picked by comparing the sender with each button, not by its position in this list.
        /// </summary>
        private List<RadioButton> mListRadioButtonSpe;
        /// <summary>
        /// Connection-type buttons. Each button maps to a PrintType number by explicit comparison
        /// in RefreshUI: LPT 0, USB 1, network 2, serial 3.
        /// </summary>
        private List<RadioButton> mListRadioButtonType;

        /// <summary>
        /// Every bool and string property here follows one pattern: the getter reads mSetting, and
        /// the setter writes mSetting and then raises PropertyChanged under the property's own name
        /// so the bound control updates.
        /// </summary>
        public bool EnableFaceLogin
        {
            get { return mSetting.EnableFaceLogin; }
            set { 
                mSetting.EnableFaceLogin = value;
                this.OnPropertyChanged("EnableFaceLogin");
            }
        }

        /// <summary>
        /// The bound name differs from the stored field DirectCallFacePay, so bindings must use
        /// EnableDirectFaceVerify.
        /// </summary>
        public bool EnableDirectFaceVerify
        {
            get { return mSetting.DirectCallFacePay; }
            set {
                mSetting.DirectCallFacePay = value;
                this.OnPropertyChanged("EnableDirectFaceVerify");
            }
        }

        public bool CutPaper
        {
            get { return mSetting.CutPaper; }
            set { 
                mSetting.CutPaper = value;
                this.OnPropertyChanged("CutPaper");
            }
        }

        public bool ReceiptPayableFontsize
        {
            get { return mSetting.ReceiptPayableFontsize; }
            set {
                mSetting.ReceiptPayableFontsize = value;
                this.OnPropertyChanged("ReceiptPayableFontsize");

            }
        }

        public bool ReceiptChangePriceFontsize
        {
            get { return mSetting.ReceiptChangePriceFontsize; }
            set {
                mSetting.ReceiptChangePriceFontsize = value;
                this.OnPropertyChanged("ReceiptChangePriceFontsize");
            }
        }

        public bool ReceiptIsPrintBarcode
        {
            get { return mSetting.ReceiptIsPrintBarcode; }
            set {
                mSetting.ReceiptIsPrintBarcode = value;
                this.OnPropertyChanged("ReceiptIsPrintBarcode");
            }
        }

        public bool IsShowDjChecked { get => mSetting.IsShowDjChecked;
            set {
                mSetting.IsShowDjChecked = value;
                this.OnPropertyChanged("IsShowDjChecked");
            }
        }

        public bool IsShowMemberCardNo { get => mSetting.IsShowMemberCardNo;
            set {
                mSetting.IsShowMemberCardNo = value;
                this.OnPropertyChanged("IsShowMemberCardNo");
            }
        }

        public bool OrderFinishIsPrintReceive { get => mSetting.OrderFinishIsPrintReceive;
            set {
                mSetting.OrderFinishIsPrintReceive = value;
                this.OnPropertyChanged(nameof(OrderFinishIsPrintReceive));
            }
        }


        /// <summary>
        /// Bound as text to an editable combo box. The setter parses the text and caps it at 20, so
        /// "35" is stored as 20 and "4" stays 4. This code sets no lower bound.
        /// </summary>
        public string ExtraFeedLineCount
        {
            get { return mSetting.ExtraFeedLineCount.ToString() ?? ""; }
            set
            {
                var i = DecimalUtils.ParseInt(value);
                if (i > 20)
                {
                    i = 20;
                }
                this.mSetting.ExtraFeedLineCount = i;
                this.OnPropertyChanged("ExtraFeedLineCount");
            }
        }

        /// <summary>
        /// Same parse-and-cap rule as ExtraFeedLineCount: any value above 20 becomes 20.
        /// </summary>
        public string FinishOrderPrintCount
        {
            get { return mSetting.FinishOrderPrintCount.ToString() ?? ""; }
            set
            {
                var i = DecimalUtils.ParseInt(value);
                if (i > 20)
                {
                    i = 20;
                }
                this.mSetting.FinishOrderPrintCount = i;
                this.OnPropertyChanged("FinishOrderPrintCount");
            }
        }

        /// <summary>
        /// Each time this is set to true, QtUtils.Get().Init() runs. That includes RefreshUI
        /// restoring a stored true, so opening or refreshing the page with the option on
        /// initializes again.
        /// </summary>
        public bool QtViceEnable
        {
            get => mSetting.QtViceEnable;
            set
            {
                mSetting.QtViceEnable = value;
                if (value)
                {
                    QtUtils.Get().Init();
                }
                this.OnPropertyChanged("QtViceEnable");
            }
        }

        public bool QtOpenAIScale
        {
            get => mSetting.QtOpenAIScale;
            set
            {
                mSetting.QtOpenAIScale = value;
                this.OnPropertyChanged(nameof(QtOpenAIScale));
            }
        }

        public String ReceiptBottomInfo
        {
            get => mSetting.ReceiptBottomInfo;
            set
            {
                mSetting.ReceiptBottomInfo = value;
                this.OnPropertyChanged(nameof(ReceiptBottomInfo));
            }
        }

        public String NetPrinterIp
        {
            get => this.mSetting.NetPrinterIp;
            set
            {
                this.mSetting.NetPrinterIp = value;
                this.OnPropertyChanged("NetPrinterIp");
            }
        }

        public int NetPrinterPort
        {
            get => this.mSetting.NetPrinterPort;
            set
            {
                this.mSetting.NetPrinterPort = value;
                this.OnPropertyChanged("NetPrinterPort");
            }
        }

        /// <summary>
        /// Setting this to true also calls QtUtils.Get().Init(), the same as QtViceEnable.
        /// </summary>
        public bool OnlyKeepWeight
        {
            get => this.mSetting.OnlyKeepWeight;
            set
            {
                this.mSetting.OnlyKeepWeight = value;
                if (value)
                {
                    QtUtils.Get().Init();
                }

                this.OnPropertyChanged(nameof(OnlyKeepWeight));
            }
        }

        /// <summary>
        /// Registers this page as a scale weight listener each time it is shown (the settings window
        /// keeps one page per tab, which unregisters when it unloads), but only when a scale brand
        /// is stored and it is not the "无" (none) entry. Any failure is only logged, so the page
        /// still opens without a working scale.
        /// </summary>
        public DeviceSettingFragment()
        {
            // Attached before InitializeComponent and run on every Loaded, so the page registers
            // with the scale each time it is shown.
            this.Loaded += (sender, args) =>
            {
                try
                {
                    var scale = GlobalSetting.Get().DeviceSetting.ScaleBrand;
                    // The NotEmpty check comes first so Equals is never called on an empty brand.
                    if (scale.NotEmpty() && !scale.Equals("无"))
                    {
                        ScaleManager.Get().RegisterWatcher(this, true);
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Warn("初始化称失败", e.Message);
                }
            };


            InitializeComponent();
        }

        protected override void InitData()
        {
            // Holds a reference, not a copy, so Reset and DownLoad changing GlobalSetting's
            // DeviceSetting are visible here.
            this.mSetting = GlobalSetting.Get().DeviceSetting;

            mListRadioButtonSpe = new List<RadioButton>()
            {
                rb58, rb80, rb76
            };
            mListRadioButtonType = new List<RadioButton>()
            {
                rbLpt, rbUsb, rbNet, rbSer
            };
        }

        protected override void InitView()
        {
            this.rbUploading.Click += (o, e) =>
            {
                this.Uploading();
            };

            this.rbDownload.Click += (o, e) =>
            {
                this.DownLoad();
            };
            // The scale info rows and the scale baud-rate box are shown only when one of the two
            // touch flags in Debug is set.
            if (!Debug.isTouchModel && !Debug.isAiScaleTouch)
            {
                this.scaleInfo1.Visibility = this.scaleInfo2.Visibility = this.scaleInfo3.Visibility =
                 this.cbbScaleRate.Visibility = Visibility.Collapsed;
            }


            // Digit-only input passes through untouched. An empty string also passes, because All
            // is true for no characters. Any other text is blocked with Handled, and 100 ms later
            // a warning is shown and the property is reassigned from the stored count, so the box
            // reverts. For example, typing "a" into "4" leaves "4".
            this.cbbFeedLineCount.PreviewTextInput += (sender, args) =>
            {
                if (args.Text.All(char.IsDigit))
                {
                    return;
                }

                args.Handled = true;
                var comboBox = sender as ComboBox;
                if (comboBox == null)
                {
                    return;
                }

                this.PostDelay(() =>
                {
                    Toast.Waring("只能输入整数", 2);
                    this.ExtraFeedLineCount = mSetting.ExtraFeedLineCount.ToString();
                }, 100, true);
            };
            
            // Same digit filter as the feed-line box, reverting to the stored
            // FinishOrderPrintCount.
            this.cbbFinishOrderPrintCount.PreviewTextInput += (sender, args) =>
            {
                if (args.Text.All(char.IsDigit))
                {
                    return;
                }

                args.Handled = true;
                var comboBox = sender as ComboBox;
                if (comboBox == null)
                {
                    return;
                }

                this.PostDelay(() =>
                {
                    Toast.Waring("只能输入整数", 2);
                    this.FinishOrderPrintCount = mSetting.FinishOrderPrintCount.ToString();
                }, 100, true);
            };

            // Both events go to bro, so QtContainer shows or hides as the checkbox changes.
            this.cbQtEnable.Checked += bro;
            this.cbQtEnable.Unchecked += bro;

            // Runs after the input filters are attached and before the unload handler, filling
            // every control from mSetting.
            this.RefreshUI();

            // Copies the unbound controls back into mSetting when the page leaves. Each field is
            // compared first and written only when it differs. The string settings must be
            // non-null here, because Equals is called on them.
            this.Unloaded += (sender, args) =>
            {
                if (!this.mSetting.CashBoxDevicePort.Equals(this.cbbCashBoxDevicePort.Text))
                {
                    this.mSetting.CashBoxDevicePort = this.cbbCashBoxDevicePort.Text;
                }

                if (!this.mSetting.ScalePort.Equals(this.cbbScalePort.Text))
                {
                    this.mSetting.ScalePort = this.cbbScalePort.Text;
                }

                if (!this.mSetting.ScaleBrand.Equals(this.cbScaleBrand.Text))
                {
                    this.mSetting.ScaleBrand = this.cbScaleBrand.Text;
                }

                if (!this.mSetting.NetPrinterIp.Equals(this.tbNetPrinterIp.Text))
                {
                    this.mSetting.NetPrinterIp = this.tbNetPrinterIp.Text;
                }

                // The bottom text is copied back only when the stored value is non-empty and
                // differs from the box.
                if (this.mSetting.ReceiptBottomInfo.NotEmpty() && !this.mSetting.ReceiptBottomInfo.Equals(this.tbBottomInfo.Text))
                {
                    this.mSetting.ReceiptBottomInfo = this.tbBottomInfo.Text;
                }

                // The port is stored only when the text parses as an int, so "abc" leaves the old
                // port unchanged.
                if (int.TryParse(this.tbNetPrinterPort.Text, out var netPort) && !this.mSetting.NetPrinterPort.Equals(netPort))
                {
                    this.mSetting.NetPrinterPort = netPort;
                }

                if (!this.mSetting.LedPort.Equals(this.cbbLedPort.Text))
                {
                    this.mSetting.LedPort = this.cbbLedPort.Text;
                }

                if (!this.mSetting.UsbPriceTagPrinterName.Equals(this.cbbTagPrint.Text))
                {
                    this.mSetting.UsbPriceTagPrinterName = this.cbbTagPrint.Text;
                }


                if (!this.mSetting.LedBaudRate.Equals(this.cbbLedBaudRate.Text))
                {
                    this.mSetting.LedBaudRate = this.cbbLedBaudRate.Text;
                }

                if (!this.mSetting.EleScaleRate.Equals(this.cbbScaleRate.Text))
                {
                    this.mSetting.EleScaleRate = this.cbbScaleRate.Text;
                }

                if (!this.mSetting.PrinterDevicePort.Equals(this.cbbPrinterDevicePort.Text))
                {
                    this.mSetting.PrinterDevicePort = this.cbbPrinterDevicePort.Text;
                }

                if (!this.mSetting.UsbPrinterName.Equals(this.cbbUsbPrint.Text))
                {
                    this.mSetting.UsbPrinterName = this.cbbUsbPrint.Text;
                }

                // Goes through the property rather than mSetting, so the cap of 20 also applies to
                // text typed into the box.
                if (!this.ExtraFeedLineCount.Equals(this.cbbFeedLineCount.Text))
                {
                    this.ExtraFeedLineCount = this.cbbFeedLineCount.Text;
                }

                if (!this.FinishOrderPrintCount.Equals(this.cbbFinishOrderPrintCount.Text))
                {
                    this.FinishOrderPrintCount = this.cbbFinishOrderPrintCount.Text;
                }

                // Pairs with the registration made in the Loaded handler.
                ScaleManager.Get().UnregisterWatcher(this, false);
            };

            this.bgnReset.Click += (o, e) =>
            {
                Reset();
            };

            // Both port and baud rate must be chosen before LedUtils is asked to run its test.
            this.btnTestLed.Click += (sender, args) =>
            {
                var port = this.cbbLedPort.Text;
                var baud = this.cbbLedBaudRate.Text;
                if (port.IsEmpty() || baud.IsEmpty())
                {
                    Toast.Waring("请先选择端口和波特率", 2);
                    return;
                }

                LedUtils.Get().Test(port, baud);
            };
            // An empty port only shows a warning. Otherwise an OpenCashBoxTask is queued on
            // TaskManager with the chosen port.
            this.btnTestCashBox.Click += (sender, args) =>
            {
                var port = this.cbbCashBoxDevicePort.Text;
                if (string.IsNullOrEmpty(port))
                {
                    Toast.Waring("请先选择端口", 2);
                }
                else
                {
                    TaskManager.Get().Add2Stack(new OpenCashBoxTask(null), port, 50);
                }

                args.Handled = true;
            };
            // Brand, port and baud rate are written into mSetting before the port check, so they
            // stay stored even when the test is refused for an empty port.
            this.btnScalePortTest.Click += (sender, args) =>
            {
                this.mSetting.ScaleBrand = this.cbScaleBrand.Text;
                this.mSetting.ScalePort = this.cbbScalePort.Text;
                this.mSetting.EleScaleRate = this.cbbScaleRate.Text;

                var port = this.cbbScalePort.Text;
                if (string.IsNullOrEmpty(port))
                {
                    Toast.Waring("请先选择端口", 2);
                }
                else
                {
                    // Unregistering and then registering the page again restarts the scale link.
                    // IsRunning is read straight afterwards to choose between the success and
                    // failure toast.
                    ScaleManager.Get().UnregisterWatcher(this, true);
                    ScaleManager.Get().RegisterWatcher(this, true);
                    var flag = ScaleManager.Get().IsRunning();
                    if (flag)
                    {
                        Toast.Success("秤已打开", 2);
                    }
                    else
                    {
                        Toast.Waring("开启失败", 2);
                    }
                }

                args.Handled = true;
            };
        }

        /// <summary>
        /// After the user confirms, the shared DeviceSetting is reset in place, and RefreshUI
        /// reloads the controls from that same object.
        /// </summary>
        private void Reset()
        {
            AlertDialog(
                "是否恢复该页默认设置？", () =>
                {
                    GlobalSetting.Get().DeviceSetting.Reset();
                    this.RefreshUI();
                });
        }

        /// <summary>
        /// Fills every control from mSetting. The serial-port list starts with "无" at index 0 as
        /// the "none" entry.
        /// </summary>
        private void RefreshUI()
        {
            var listPorts = new List<string>(System.IO.Ports.SerialPort.GetPortNames());
            listPorts.Insert(0, "无");

            var set = this.mSetting;
            this.cbbCashBoxDevicePort.Text = set.CashBoxDevicePort;
            this.cbbScalePort.Text = set.ScalePort;
            this.cbScaleBrand.Text = set.ScaleBrand;
            this.cbbPrinterDevicePort.Text = set.PrinterDevicePort;
            this.cbbLedPort.Text = set.LedPort;
            this.cbbLedBaudRate.Text = set.LedBaudRate;
            this.cbbScaleRate.Text = set.EleScaleRate;
            this.tbNetPrinterIp.Text = set.NetPrinterIp;
            this.tbBottomInfo.Text = set.ReceiptBottomInfo;
            this.tbNetPrinterPort.Text = set.NetPrinterPort.ToString("0");
            // The LED and scale boxes get copies made before the LPT entries are added, so they
            // list only "无" and the serial ports.
            this.cbbLedPort.ItemsSource = new List<string>(listPorts);
            this.cbbScalePort.ItemsSource = new List<string>(listPorts);
            this.cbbLedBaudRate.ItemsSource = new List<string>()
            {
                "无", "2400", "4800", "9600", "19200", "38400", "56000", "57600", "115200", "128000", "256000",
            };
            this.cbbScaleRate.ItemsSource = new List<string>()
            {
                "无", "2400", "4800", "9600", "19200", "38400", "56000", "57600", "115200", "128000", "256000",
            };
            this.cbScaleBrand.ItemsSource = new List<string>()
            {
                "无",
                "托利多",
                "顶尖",
                "海石",
                "大华通讯称",
                "大华通讯协议(净重：5位,单价：5位,总价：6位)",
                "大华通讯协议(净重：5位)",
                "大华通讯协议(计价通讯)",
                "大华应答式协议",
                "七华",
                "中崎",
                "佰伦斯",
                "中科英泰",
                "辉宏",
                "龙飞",
                "Ariva称",
            };
            // Inserting lpt2 and then lpt1 at index 1 yields "无", "lpt1", "lpt2" followed by the
            // serial ports. For example, COM1 and COM3 give 无, lpt1, lpt2, COM1, COM3.
            listPorts.Insert(1, "lpt2");
            listPorts.Insert(1, "lpt1");


            // The printer and cash drawer boxes share this single list instance.
            this.cbbPrinterDevicePort.ItemsSource = listPorts;
            this.cbbCashBoxDevicePort.ItemsSource = listPorts;
            this.cbbFeedLineCount.ItemsSource = new List<string>()
            {
                "0", "2", "4", "6", "8"
            };

            this.cbbFinishOrderPrintCount.ItemsSource = new List<string>()
            {
                "1", "2", "3", "4", "5"
            };

            // Text is set before ItemsSource. If reading the installed printers throws, the
            // exception is swallowed, the boxes keep the stored names as text, and they have no
            // item list.
            this.cbbUsbPrint.Text = set.UsbPrinterName;
            this.cbbTagPrint.Text = set.UsbPriceTagPrinterName;
            try
            {
                this.cbbUsbPrint.ItemsSource = System.Drawing.Printing.PrinterSettings.InstalledPrinters;
                this.cbbTagPrint.ItemsSource = System.Drawing.Printing.PrinterSettings.InstalledPrinters;
            }
            catch (Exception)
            {
            }


            // Assigning values read from the same object leaves them unchanged, but raises
            // PropertyChanged so bound checkboxes refresh after Reset or DownLoad. QtViceEnable
            // and OnlyKeepWeight also run their Init call when the value is true.
            this.CutPaper = set.CutPaper;
            this.ReceiptPayableFontsize = set.ReceiptPayableFontsize;
            this.ReceiptChangePriceFontsize = set.ReceiptChangePriceFontsize;
            this.ReceiptIsPrintBarcode = set.ReceiptIsPrintBarcode;
            this.IsShowDjChecked = set.IsShowDjChecked;
            this.IsShowMemberCardNo = set.IsShowMemberCardNo;
            this.OrderFinishIsPrintReceive = set.OrderFinishIsPrintReceive;
            this.QtViceEnable = set.QtViceEnable;
            this.EnableFaceLogin = set.EnableFaceLogin;
            this.OnlyKeepWeight = set.OnlyKeepWeight;
            EnableDirectFaceVerify = set.DirectCallFacePay;
            
     

            this.ExtraFeedLineCount = set.ExtraFeedLineCount.ToString();
            this.FinishOrderPrintCount = set.FinishOrderPrintCount.ToString();
            // Any PrintSpe other than "58mm" or "76mm" selects the 80 mm button.
            switch (set.PrintSpe)
            {
                case "58mm":
                    this.rb58.IsChecked = true;
                    break;
                case "76mm":
                    this.rb76.IsChecked = true;
                    break;
                default:
                    this.rb80.IsChecked = true;
                    break;
            }

            foreach (var radioButton in mListRadioButtonSpe)
            {
                // Every RefreshUI call adds another handler to each button. All of them write the
                // same value for the same sender, so stacked handlers agree. A null sender counts
                // as 58 mm.
                radioButton.Checked += (sender, args) =>
                {
                    if (sender == null || sender.Equals(rb58))
                    {
                        set.PrintSpe = "58mm";
                    }
                    else if (sender.Equals(rb76))
                    {
                        set.PrintSpe = "76mm";
                    }
                    else
                    {
                        set.PrintSpe = "80mm";
                    }
                };
            }

            // A PrintType outside 0–3 leaves every connection button unchecked.
            switch (set.PrintType)
            {
                case 0:
                    this.rbLpt.IsChecked = true;
                    break;
                case 1:
                    this.rbUsb.IsChecked = true;
                    break;
                case 2:
                    this.rbNet.IsChecked = true;
                    break;
                case 3:
                    this.rbSer.IsChecked = true;
                    break;
            }

            foreach (var radioButton in mListRadioButtonType)
            {
                // Same stacking as the width handlers. Any sender that is not LPT, USB or network
                // maps to 3.
                radioButton.Checked += (sender, args) =>
                {
                    if (sender == null || sender.Equals(rbLpt))
                    {
                        set.PrintType = 0;
                    }
                    else if (sender.Equals(rbUsb))
                    {
                        set.PrintType = 1;
                    }
                    else if (sender.Equals(rbNet))
                    {
                        set.PrintType = 2;
                    }
                    else
                    {
                        set.PrintType = 3;
                    }
                };
            }
        }

        /// <summary>
        /// After confirmation, reads the raw JSON stored locally under "SETTING_DEVICE" and passes
        /// it through DeviceSettingModel so only the model's fields are sent. It then posts that
        /// JSON with the shop id and key. As the dialog says, what is uploaded is the stored
        /// configuration, not unsaved edits on the page.
        /// </summary>
        private void Uploading()
        {
            
            this.AlertDialog("请确保当前配置已在本地生效，否则上传的则是上次配置", () =>
            {
                DeviceSettingModel dfModel = new DeviceSettingModel();
                dfModel = JsonUtils.FromJson<DeviceSettingModel>(LocalData.Get("SETTING_DEVICE", ""), false);
                String data = JsonUtils.ToJson(dfModel);

                string shopId = ShopConfigUtils.Get().GetShop().id;

                Map<string, string> map = new Map<string, string>();

                map.Put("shop_id", shopId, KeyAlreadyExistAction.REPLACE);
                map.Put("key", "DeviceSetting", KeyAlreadyExistAction.REPLACE);
                map.Put("data", data, KeyAlreadyExistAction.REPLACE);
                LorsaliaResult<string> value = HttpRequester.PostSync<LorsaliaResult<string>>(ApiClient.UPLOADCONFIG, map, 10, "");
                // Only success gives feedback; a failed result shows nothing.
                if (value.IsSucceed()) Toast.Success("上传成功", 2);
            });
        }

        /// <summary>
        /// After confirmation, asks the server for the shop's "DeviceSetting" data. A failed
        /// request and an empty payload each show their own warning and stop. Otherwise the JSON is
        /// applied through SaveSomeSetting and the controls are reloaded.
        /// </summary>
        private void DownLoad()
        {
            this.AlertDialog("为确保配置生效，请在提示成功后重新登陆", () =>
            {
                string shopId = ShopConfigUtils.Get().GetShop().id;
                Map<string, string> map = new Map<string, string>();
                map.Put("shop_id", shopId, KeyAlreadyExistAction.REPLACE);
                map.Put("key", "DeviceSetting", KeyAlreadyExistAction.REPLACE);
                LorsaliaResult<string> value = HttpRequester.PostSync<LorsaliaResult<string>>(ApiClient.LOADCONFIG, map, 10, "");
                if (!value.IsSucceed())
                {
                    Toast.Waring("下载失败，请重试", 2);
                    return;
                }

                string strings = value.data;
                if (strings.IsEmpty())
                {
                    Toast.Waring("当前暂无收银机上传配置", 2);
                    return;
                }

                DeviceSettingModel dfModel = JsonUtils.FromJson<DeviceSettingModel>(strings, false);
                // Applied to the shared DeviceSetting, the same object as mSetting, so the
                // RefreshUI that follows shows the downloaded values.
                GlobalSetting.Get().DeviceSetting.SaveSomeSetting(dfModel);
                this.RefreshUI();
                Toast.Success("下载成功", 2);
            });
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no name is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, and returns whether it did.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Converts grams to kilograms before formatting with Format3 and adding "kg", so 1500
        /// becomes 1.5. The update is posted through RunOnUiThread because WPF controls may only be
        /// changed on the UI thread.
        /// </summary>
        public void OnGet(float gWeight)
        {
            RunOnUiThread(() => this.tbScaleWeight.Text = (gWeight / 1000).Format3() + "kg");
        }

        /// <summary>
        /// This page ignores the stable-weight callback.
        /// </summary>
        public void OnKeep(float weight)
        {
        }

        /// <summary>
        /// This page ignores the floating-weight callback.
        /// </summary>
        public void OnFloating()
        {
        }

        /// <summary>
        /// IsChecked is nullable, so an indeterminate (null) state hides the container just like
        /// unchecked.
        /// </summary>
        private void bro(object sender, RoutedEventArgs args)
        {
            this.QtContainer.Visibility =
                this.cbQtEnable.IsChecked.HasValue && this.cbQtEnable.IsChecked.Value
                    ? Visibility.Visible
                    : Visibility.Collapsed;
        }
    }
}
