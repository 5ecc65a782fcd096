/*
 * Member holds a member's account data, mostly as text, and converts it on demand. Numeric text is
 * parsed through DecimalUtils, the discount rate is rescaled in offline mode, and the card number
 * is chosen and can be masked for display. A member can also copy itself and compare itself with
 * another member field by field. VipPayInfoModel flattens an order into lists of products and
 * payments, next to the order number, shop id and price. Tiket_info holds two bonus figures and
 * shoppe_code.
 */
using System.Collections.Generic;
using System.Linq;
using Ride.util;

namespace Ride.module.member.model {
    public class Member {
        public string name { get; set; } //客户姓名
        public string vip_no { get; set; }
        public string card_no { get; set; } //会员卡号
        public string bt_no { get; set; }
        public string tel { get; set; } //会员电话
        public string wallet { get; set; } //储值钱包
        public string cash_balance { get; set; } = "";
        public string present_wallet { get; set; } //赠送钱包
        public float bonus { get; set; } //积分
        public string allow_debt { get; set; } //是否允许欠账
        public string debt { get; set; } // 欠账
        public float discount_rate { get; set; } // 折扣
        public string vip_price_index { get; set; }
        public string grade_id { get; set; }
        public int count_card { get; set; } //购物卡数量
        public string birthday { get; set; }
        public string password { get; set; } = "";
        public string plus_expire_time { get; set; }
        public string original_password { get; set; } = "";
        public string start_time { get; set; }
        public string expire_time { get; set; } //会员过期时间
        public string login_times { get; set; }
        public string update_bonus { get; set; } //会员积分修改
        public string consume_bonus { get; set; } //消耗积分

        public int getVipPriceIndex() {
            return util.DecimalUtils.ParseInt(vip_price_index);
        }

        public float getDiscountRate() {
            // Example: in offline mode a stored 8.5 becomes 0.85, while 0.9, 1 and 10 pass
            // unchanged because both bounds are strict. Online mode returns the trimmed value as
            // it is.
            float disc = util.DecimalUtils.Trim(discount_rate, 2);
            //根据讨论的结果再加上前台的判断
            if (global.Global.sOfflineMode && disc > 1 && disc < 10) {
                disc = disc / 10;
            }
            return disc;
        }

        public float getPresentWallet() {
            return util.DecimalUtils.Trim(present_wallet);
        }

        public float getCashWallet() {
            return util.DecimalUtils.Trim(cash_balance);
        }

        public int getLoginTimes() {
            return util.DecimalUtils.ParseInt(login_times);
        }

        public string right_rule_nums { get; set; }
        public string right_rule_period { get; set; }
        public string right_is_valid { get; set; }
        public bool is_InputVipNoQueryVip { get; set; } = false;

        public int GetRightRuleNum() {
            return util.DecimalUtils.ParseInt(right_rule_nums);
        }

        public bool RightIsValid() {
            // Only the exact text 1 counts as valid; null, empty or any other value gives false.
            return !util.TextUtils.isEmpty(right_is_valid) && right_is_valid.Equals("1");
        }

        /// <summary>
        /// Copies most fields. debt, plus_expire_time, start_time, expire_time and consume_bonus
        /// stay null, and activity_product_left_num starts as a new empty list. join_activity_data
        /// is the same list object as in the source, so changes to it show in both members.
        /// </summary>
        public Member copy() {
            var m = new Member {
                name = name,
                vip_no = vip_no,
                card_no = card_no,
                bt_no = bt_no,
                tel = tel,
                wallet = wallet,
                password = password,
                present_wallet = present_wallet,
                cash_balance = cash_balance,
                bonus = bonus,
                allow_debt = allow_debt,
                discount_rate = discount_rate,
                vip_price_index = vip_price_index,
                original_password = original_password,
                count_card = count_card,
                update_bonus = update_bonus,
                birthday = birthday,
                grade_id = grade_id,
                right_is_valid = right_is_valid,
                right_rule_period = right_rule_period,
                right_rule_nums = right_rule_nums,
                join_activity_data = join_activity_data,
                login_times = login_times,
                is_location_member = is_location_member

            };

            m.update_bonus = update_bonus;
            m.is_InputVipNoQueryVip = is_InputVipNoQueryVip;
            return m;
        }

        public string getCardNo() {
            // vip_no is used when it has text; otherwise card_no is returned, even when it is null
            // or empty.
            return !string.IsNullOrEmpty(vip_no) ? vip_no : card_no;
        }

        public string GetMaskCordNo() {
            var cardNo = getCardNo();
            // The card number must not be null. A number longer than five characters keeps its
            // first three and last two characters around four stars: 1234567890 gives 123****90,
            // and 123456 gives 123****56. Numbers of five characters or fewer are returned
            // unchanged.
            if (cardNo.Length > 5) {
                cardNo = cardNo.Substring(0, 3) + "****" + cardNo.Substring(cardNo.Length - 2, 2);
            }

            return cardNo;
        }

        public string GetGradeId() {
            return util.TextUtils.isEmpty(grade_id) ? "" : grade_id;
        }

        public bool Equale(Member member) {
            // Only fields that have text on this member are compared, so empty fields act as
            // wildcards. If this member holds only tel 5551 and the other member also has tel
            // 5551, the result is true whatever their names are. Against a null member, any filled
            // field gives false, while a member with all fields empty matches even null.
            var rst = !vip_no.NotEmpty() || vip_no.Equals(member?.vip_no);
            if (card_no.NotEmpty() && !card_no.Equals(member?.card_no)) rst = false;
            if (tel.NotEmpty() && !tel.Equals(member?.tel)) rst = false;
            if (name.NotEmpty() && !name.Equals(member?.name)) rst = false;
            if (password.NotEmpty() && !password.Equals(member?.password)) rst = false;
            return rst;
        }

        public bool is_location_member { get; set; } = false; //是否是地址簿

        public List<JoinActivityData> join_activity_data { get; set; } = new List<JoinActivityData>();

        public List<LimitSurplus> activity_product_left_num { get; set; } =
            new List<LimitSurplus>();
    }

    /// <summary>
    /// The bonus values here are floats, while Member keeps update_bonus and consume_bonus as text.
    /// </summary>
    public class Tiket_info {
        public float update_bonus { get; set; }
        public float consume_bonus { get; set; }
        public string shoppe_code { get; set; }
    }

    public class VipPayInfoModel {
        /// <summary>
        /// Needs an order whose pro_list and pay_list are both set. Products and payments keep the
        /// order's sequence. Each product takes its per-unit real price, quantity and promotion id,
        /// and each payment's price is formatted as text by Trim2Str.
        /// </summary>
        public VipPayInfoModel(Ride.module.order.model.Order order, string shop_id, string price) {
            no = order.getNo();
            this.shop_id = shop_id;
            this.price = price;
            pro = new List<Pro>();
            foreach (var orderPro in order.pro_list.Select(orderPro => new Pro {
                proid = orderPro.ProId,
                price = orderPro.GetSingleRealPrice(),
                num = orderPro.Num,
                activity_id = orderPro.PromotionId
            })) {
                pro.Add(orderPro);
            }

            pay_list = new List<Pay>();
            foreach (var pay in order.pay_list.Select(pay => new Pay {
                name = pay.name, price = util.DecimalUtils.Trim2Str(pay.price), type = pay.type, pay_no = pay.pay_no
            })) {
                pay_list.Add(pay);
            }
        }

        public string no { get; set; }
        public string shop_id { get; set; }
        public string price { get; set; }
        public List<Pro> pro { get; set; }
        public List<Pay> pay_list { get; set; }

        public class Pro {
            public string proid { get; set; }
            public float num { get; set; }
            public float price { get; set; }
            public string activity_id { get; set; }
        }

        public class Pay {
            public string name { get; set; }
            public string price { get; set; }
            public string type { get; set; }
            public string pay_no { get; set; }
        }
    }
}
