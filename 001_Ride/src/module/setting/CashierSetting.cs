/*
 * Exposes the checkout options held in a CashierSettingModel as typed properties on top of
 * BaseSetting. Every getter reads the field from the model that GetModel() returns. Every setter
 * writes that field and then calls Save2Local(), so each single assignment makes its own save
 * call. Until something assigns a new value, the getters return the model's declared defaults, or
 * the erase values that the model constructor takes from the shop configuration. LocalDataKey
 * supplies this group's fixed key string to the base class.
 */
using Ride.module.setting.model;
using Ride.module.shop;

namespace Ride.module.setting {
    /// <summary>
    /// No setter compares the old and new values, so assigning the value a property already holds
    /// still calls Save2Local.
    /// </summary>
    public class CashierSetting : BaseSetting<CashierSettingModel> {
        /// <summary>
        /// Stored as plain text, with no check against a list of known payment methods. A fresh
        /// model holds "现金支付".
        /// </summary>
        public string DefPay {
            get => GetModel().def_pay;
            set {
                GetModel().def_pay = value;
                Save2Local();
            }
        }
        /// <summary>
        /// Free text that defaults to "随机生成". The setter stores any string it is given, including
        /// null.
        /// </summary>
        public string OrderCreat {
            get => GetModel().order_creat;
            set {
                GetModel().order_creat = value;
                Save2Local();
            }
        }
        /// <summary>
        /// SimplePayWindow and NewSimplePayWindow are separate flags, and nothing here keeps them
        /// exclusive, so both can be true at once.
        /// </summary>
        public bool SimplePayWindow {
            get => GetModel().simple_pay_window;
            set {
                GetModel().simple_pay_window = value;
                Save2Local();
            }
        }
        public bool NewSimplePayWindow {
            get => GetModel().new_simple_pay_window;
            set {
                GetModel().new_simple_pay_window = value;
                Save2Local();
            }
        }
        public bool IsShoppingCartAutoPay {
            get => GetModel().is_shoppingcart_autopay;
            set {
                GetModel().is_shoppingcart_autopay = value;
                Save2Local();
            }
        }
        public bool IsAutoFillSum {
            get => GetModel().is_autofill_sum;
            set {
                GetModel().is_autofill_sum = value;
                Save2Local();
            }
        }


        public bool WalletPayAfterLogin {
            get => GetModel().wallet_pay_after_login;
            set {
                GetModel().wallet_pay_after_login = value;
                Save2Local();
            }
        }
        public bool MicroPayOpenCashBox {
            get => GetModel().micro_pay_open_cash_box;
            set {
                GetModel().micro_pay_open_cash_box = value;
                Save2Local();
            }
        }

        public bool QuickIsAllowSelectedPro {
            get => GetModel().quick_is_allow_selected_pro;
            set {
                GetModel().quick_is_allow_selected_pro = value;
                Save2Local();
            }
        }
        public bool IsVoiceBroadcast {
            get => GetModel().is_voice_boradcast;
            set {
                GetModel().is_voice_boradcast = value;
                Save2Local();
            }
        }
        /// <summary>
        /// Defaults to true in the model, unlike most flags in this class.
        /// </summary>
        public bool DirectPayAfterCaughtCode {
            get => GetModel().direct_pay_after_caught_code;
            set {
                GetModel().direct_pay_after_caught_code = value;
                Save2Local();
            }
        }
        /// <summary>
        /// The property name and its model field are spelled differently (HintClientPayByFcae and
        /// hint_client_pay_by_face). Renaming either side has to keep these two lines pointing at
        /// each other.
        /// </summary>
        public bool HintClientPayByFcae {
            get => GetModel().hint_client_pay_by_face;
            set {
                GetModel().hint_client_pay_by_face = value;
                Save2Local();
            }
        }

        public bool BankAndCustomIsDirectPay {
            get => GetModel().bank_and_custom_is_direct_pay;
            set {
                GetModel().bank_and_custom_is_direct_pay = value;
                Save2Local();
            }
        }

        public bool IsCloseFinalDialog {
            get => GetModel().is_close_final_dialog;
            set {
                GetModel().is_close_final_dialog = value;
                Save2Local();
            }
        }

        public bool IsShowDiscountCoupon {
            get => GetModel().is_show_discount_coupon;
            set {
                GetModel().is_show_discount_coupon = value;
                Save2Local();
            }
        }

        public bool IsUsedDiscountCouponOnDiscountPrice {
            get => GetModel().is_used_discount_coupon_on_discount_pricce;
            set {
                GetModel().is_used_discount_coupon_on_discount_pricce = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Backed by is_hint_go_to_to_up, which defaults to true.
        /// </summary>
        public bool IsHintGoToTopUp {
            get => GetModel().is_hint_go_to_to_up;
            set {
                GetModel().is_hint_go_to_to_up = value;
                Save2Local();
            }
        }

        public bool IsAllowBankPay {
            get => GetModel().is_allow_bank_pay;
            set {
                GetModel().is_allow_bank_pay = value;
                Save2Local();
            }
        }


        /// <summary>
        /// Switch for the erase group below. The model constructor turns it on only when the shop
        /// config's automatic_zeroing is exactly "是".
        /// </summary>
        public bool AutoEraseEnable {
            get => GetModel().auto_erase_enable;
            set {
                GetModel().auto_erase_enable = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Any int is stored without a range check, so 2 or -1 is saved as given. The model
        /// constructor itself only ever produces 0 or 1.
        /// </summary>
        public int EraseUnit {
            get => GetModel().erase_unit;
            set {
                GetModel().erase_unit = value;
                Save2Local();
            }
        }
        /// <summary>
        /// Free-text mode that defaults to "允许不提示".
        /// </summary>
        public string SellProMode {
            get => GetModel().sell_pro_mode;
            set {
                GetModel().sell_pro_mode = value;
                Save2Local();
            }
        }
        /// <summary>
        /// The model constructor sets this together with EraseUnit. For example, the config text
        /// "元以下的金额四舍五入" yields EraseUnit 1 with EraseRound true.
        /// </summary>
        public bool EraseRound {
            get => GetModel().erase_round;
            set {
                GetModel().erase_round = value;
                Save2Local();
            }
        }

        /// <summary>
        /// EraseOnlyCash (default true) and EraseOnlyMobile (default false) are independent, and
        /// nothing here stops both from being true.
        /// </summary>
        public bool EraseOnlyCash {
            get => GetModel().erase_only_cash;
            set {
                GetModel().erase_only_cash = value;
                Save2Local();
            }
        }

        public bool EraseOnlyMobile {
            get => GetModel().erase_only_mobile;
            set {
                GetModel().erase_only_mobile = value;
                Save2Local();
            }
        }

        /// <summary>
        /// The model constructor sets this to true when the config's automatic_zeroing_checked text
        /// contains "打折后才抹零".
        /// </summary>
        public bool EraseAfterDiscount {
            get => GetModel().erase_after_discount;
            set {
                GetModel().erase_after_discount = value;
                Save2Local();
            }
        }

        public bool AllowCustomPrice {
            get => GetModel().allow_custom_price;
            set {
                GetModel().allow_custom_price = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Independent of AllowCustomPrice: turning this on does not switch custom prices on.
        /// </summary>
        public bool CustomPriceAllowDecimals {
            get => GetModel().custom_price_allow_decimals;
            set {
                GetModel().custom_price_allow_decimals = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Each settings class in this group overrides this with a different constant string.
        /// </summary>
        public override string LocalDataKey() {
            return "SETTING_CASHIER";
        }
    }
}
