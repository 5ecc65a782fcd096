/*
 * Keyboard dialog that asks for a chip ID to bind to a shopping card. On confirm it posts the
 * card's number and the entered chip ID to the bind endpoint and shows server or network errors as
 * warnings. Dot input is turned off, so only digits can be typed.
 */
using Ride.module.member.model;
using Ride.module.shoppingcard;
using Ride.net;
using Ride.net.Result;
using Ride.net.RestCsharp;
using System;

namespace Ride.view.dialog.InputDialog
{
    //绑定购物卡
    public class BindShoppingCardDialog : BaseKeyboardInputDialog
    {
        public BindShoppingCardDialog(ShoppingCard card) : base("", null)
        {
            mCard = card;
        }

        public Action<Member> ActionOk { set; get; }

        public override void InitView()
        {
            base.InitView();
            tvTitle.Text = "绑定购物卡";
            tvHint.Text = "该购物卡未绑定，请输入卡号进行绑定";
            mAllowInputDot = false;
        }

        bool mIsLoading;
        ShoppingCard mCard;

        public override void OnClickConfirm()
        {
            base.OnClickConfirm();
            if (mIsLoading)
            {
                ToastWaring("正在查询..");
                return;
            }

            // The typed text is the chip ID. An empty value stops with a warning before any
            // request is made.
            string chipID = tvInput.Text;

            if (string.IsNullOrEmpty(chipID))
            {
                ToastWaring("");
                return;
            }

            // The card number comes from the card given to the constructor; the chip ID comes from
            // the input.
            var ps = Map("card_no", mCard.no).Put("chip_id", chipID);
            HttpRequester.Post<BaseResult>(ApiClient.BIND_SHOPPING_CARD, ps, res =>
            {
                if (res.IsSucceed())
                {
                    onBindSucceed(mCard);
                }
                else
                {
                    ToastWaring(res.errmsg);
                }
            }, err =>
            {
                ToastWaring(err);
            });
        }

        private void onBindErr()
        {
        }

        private void onBindSucceed(ShoppingCard shoppingCard)
        {
        }
    }
}
