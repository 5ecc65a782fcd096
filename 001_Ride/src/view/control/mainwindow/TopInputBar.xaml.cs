/*
 * Top bar of the main window: it removes characters from the search text one at a time and shows
 * the logged-in member, with the phone number and name partly masked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ride.module.order;
using Ride.module.order.model;
using Ride.view.window;

namespace Ride.view.control.mainwindow
{
    public partial class TopInputBar : UserControl
    {
        /// <summary>
        /// Taken once when the control is created; RefreshUI reads this reference and does not ask
        /// OrderManager again.
        /// </summary>
        private Order mOrder = OrderManager.Get().GetOrder();
        
        public TopInputBar()
        {
            InitializeComponent();
        }

        public void BackSpace()
        {
            var content = crlSearch.Text;
            int length = content.Length;
            // Empty text is left alone, a single character is cleared, and longer text loses its
            // last character.
            if (length == 1)
            {
                crlSearch.Clear();
            }
            else if (length > 1)
            {
                crlSearch.Text = content.Substring(0, length - 1);
            }
        }
        

        public void RefreshUI()
        {
            var isLogin = mOrder.isLogined();
            string tvInfo = "会员登录";
            if (isLogin)
            {
                crlMemberContainer.Visibility = Visibility.Visible;
                tvInfo = mOrder.member.tel;
                // Example: "13812345678" becomes "138****5678"; numbers shorter than 11 characters
                // are shown in full.
                if (tvInfo.Length >= 11)
                {
                    tvInfo = tvInfo.Substring(0, 3) + "****" + tvInfo.Substring(7, 4);
                }
                tvInfo += "  ";
                var len = mOrder.member.name.Length;
                // A name of two characters is shown whole, and an empty or one-character name is
                // left out. Longer names keep only the first and last character, with a star for
                // each one between, so "ABCD" becomes "A**D".
                switch (len)
                {
                    case 2:tvInfo += mOrder.member.name.Substring(0, 2);break;
                    case 0:
                    case 1:
                        break;
                    default:
                        tvInfo += mOrder.member.name.First();
                        for(int i = 0; i < len-2;i++)
                        {
                            tvInfo += "*";
                        }
                        tvInfo += mOrder.member.name.Last();
                        break; 
                }
                ivMember.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/icon/ic_member_white.png", UriKind.Relative));
            }
            tvMemberInfo.Text = tvInfo??"";
        }
    }
}
