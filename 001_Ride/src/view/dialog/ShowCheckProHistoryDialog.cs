/*
 * Shows the deposit history of one product for one card number. InitData posts vip_no, proid and
 * sku_no to the deposit-record endpoint. On success it binds the returned list to
 * lvCheckProHistory and shows the record count. On failure it shows a warning with the server's
 * message. InitView wires the close controls and writes the product header.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using log4net;
using Ride.module.hotkey;
using Ride.module.product.model;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Ride.view.window;
using HandyControl.Data;

namespace Ride.view.dialog
{
    /// <summary>
    /// 查询商品寄存记录
    /// </summary>
    public partial class ShowCheckProHistoryDialog : BaseDialog
    {
        private CheckPro mCheckPro;
        private string mCardNo;
        
        public ShowCheckProHistoryDialog(string cardNo, CheckPro pro, Window window) : base(window)
        {
            mCheckPro = pro;
            mCardNo = cardNo;
            InitializeComponent();
        }

        protected override void InitData()
        {
            var param = Map("vip_no", mCardNo);
            param.Put("proid", mCheckPro.proid);
            param.Put("sku_no", mCheckPro?.sku_no);
            HttpRequester.Post<GetCheckProListResult>(ApiClient.GET_DEPOSIT_RECORD, param, data =>
            {
                if (data.IsSucceed())
                {
                    lvCheckProHistory.ItemsSource = data.result;
                    // For example, three returned records display as 共3次记录.
                    tbCont.Text = "共"+$"{data.result.Count}"+"次记录";
                }
                else
                {
                    ToastWaring("获取商品寄存记录失败：" + data.getErrMsg(), 2);
                }
            }, null);
        }

        public override void InitView()
        {
            ViewOnClick.OnClickDown(bdClose, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });
            btEnter.Click += (sender, args) =>
            {
                Close();
                args.Handled = true;
            };
            // The header joins the name and bar code with "/", then adds a tab and the record
            // label.
            tbProInfo.Text = mCheckPro?.name + "/" + mCheckPro?.bar_code + "\t寄存记录";
        }
    }
}
