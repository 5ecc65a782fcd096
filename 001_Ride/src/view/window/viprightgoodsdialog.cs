/*
 * Dialog that lists a member's recharge gift groups, one row per group, and hands the chosen group
 * back to the caller. InitData flattens each group's products into multi-line strings for the
 * name, barcode, unit and gift-count columns. It also shows member details and, when rights are
 * valid, the remaining count. Confirmation comes from selecting the same row again,
 * double-clicking or pressing Enter; all three call Comfirm. Comfirm looks the group up by id,
 * closes the dialog and passes the group to Action.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.product.model;
using Ride.util;
using Ride.view.dialog;

namespace Ride.view.window
{
    /// <summary>
    /// 会员充值后赠送的商品
    /// 商品赠送可选
    /// </summary>
    public partial class VipRightGoodsDialog : BaseDialog
    {
        /**
         * 表格数据列表
         */

        public List<Data> DataList { get; set; }

        /// <summary>
        /// Source groups; row Data.Id values point back into this list when confirming.
        /// </summary>
        public List<RightsProductGroup> mListGroup;

        private Member mMember;

        private RightsProductGroup mSelectedGroup;

        /// <summary>
        /// Id of the last selected row; a second selection of the same id counts as confirmation.
        /// </summary>
        private string mSelectedId;

        /// <summary>
        /// Invoked with the chosen group after the dialog closes; may be left null.
        /// </summary>
        public Action<RightsProductGroup> Action;

        /// <summary>
        /// Gift quantities keyed by "groupId_barcode", for example group g1 and barcode 123 give
        /// "g1_123".
        /// </summary>
        private Map<string,float> mMapGiftNum;

        public VipRightGoodsDialog(Member member, List<RightsProductGroup> listGroup,Map<string,float> mapGiftNum,Window window = null) : base(window)
        {
            this.mListGroup = listGroup;
            mMember = member;
            this.mMapGiftNum = mapGiftNum;
            InitializeComponent();
        }

        protected override void InitData()
        {
            ViewOnClick.OnClickDown(crlBack, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });
            DataList = new List<Data>();
            if (mListGroup != null)
            {
                var index = 0;
                foreach (var g in mListGroup)
                {
                    var item = new Data();
                    string nameStr = ""; string codeStr = ""; string unitStr = ""; string giftNum = "";
                    int i = 0;
                    foreach (Product p in g.proList)
                    {
                        // Products are numbered from 1 inside each group, e.g. "1. A\r\n2. B";
                        // Trim removes the final line break.
                        nameStr += String.Format("{0}. {1}\r\n", ++i, p.name);
                        codeStr += p.bar_code + "\r\n";
                        unitStr += p.unit_name + "\r\n";
                        string stKey = g.id + "_" + p.bar_code;
                        // When mMapGiftNum is null, the ?? shows 0 for that product.
                        giftNum +=String.Format("{0}\r\n",mMapGiftNum?.Get(stKey) ?? 0);
                    }
                    item.Id = g.id;
                    // Row numbers are 1-based across groups, independent of the per-product
                    // counter i.
                    item.Index = (++index).ToString()??"";
                    item.GroupName = g.name;
                    item.Name = nameStr.Trim();
                    item.Barcode = codeStr.Trim();
                    item.Unit = unitStr.Trim();
                    item.GiftNum = giftNum.Trim();
                    DataList.Add(item);
                }
            }

            lv.ItemsSource = DataList;
            lv.Items.Refresh();
            lv.SelectionChanged += (sender, args) =>
            {
                if (args.AddedItems.Count > 0)
                {
                    if (args.AddedItems[0] is Data select)
                    {
                        // Re-selecting the row already recorded in mSelectedId confirms it; any
                        // other row is only recorded.
                        if (!string.IsNullOrEmpty(mSelectedId) && mSelectedId.Equals(select.Id))
                        {
                            Comfirm();
                        }
                        else
                        {
                            mSelectedId = select.Id;
                        }
                    }
                }
                args.Handled = true;
            };
            // Double-click sets the id itself and confirms, so it works without a prior selection.
            lv.MouseDoubleClick += (sender, args) =>
            {
                if (sender is ListView view)
                {
                    if (view.SelectedValue is Data select)
                    {
                        mSelectedId = select.Id;
                        Comfirm();
                    }
                    
                }
                args.Handled = true;
            };
            lv.Focus();
            // Preselecting row 0 fires SelectionChanged and records the first group's id, so Enter
            // right after opening confirms the first group.
            if (mListGroup != null && mListGroup.Count>0)
                lv.SelectedIndex = 0;
            {
                // This block runs regardless of the preceding if, so member info is always filled
                // in.
                var m = mMember;
                this.tvMemberInfo.Text = "会员卡号：" + m.GetMaskCordNo() + "\t 会员姓名：" + m.name;

                // The remaining-count hint is set only when the member's rights are valid;
                // otherwise tvHint keeps its XAML text.
                if (m.RightIsValid())
                    this.tvHint.Text = $"会员充值赠送权益：剩余{m.GetRightRuleNum()}次，（{m.right_rule_period}）";
            }

            // Enter is bound to Comfirm for this dialog, replacing any existing Enter binding.
            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.Return,Comfirm,KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }
        
        private void Comfirm()
        {
            RightsProductGroup proGroup = null;
            if (!string.IsNullOrEmpty(mSelectedId))
            {
                // The first group with a matching id wins; later duplicates are ignored.
                foreach (RightsProductGroup g in mListGroup.Where(g => g.id.Equals(mSelectedId)))
                {
                    proGroup = g;
                    break;
                }
            }

            if (proGroup == null)
            {
                ToastWaring("先选择赠送商品");
                return;
            }

            // The dialog closes before Action runs, so the callback acts after this window is
            // gone.
            Close();
            Action?.Invoke(proGroup);
        }
    }
    /**
     * 001选择&ProductName&ProductBarcode
     */
    public class Data
    {
        public string Index { get; set; }

        public string GroupName { get; set; }

        public string Name { get; set; }

        public string Barcode { get; set; }

        public string Unit { get; set; }

        public string GiftNum { get; set; }

        /// <summary>
        /// A field rather than a property, so WPF bindings cannot show it; it is used only to find
        /// the selected group.
        /// </summary>
        public string Id;
    }

}
