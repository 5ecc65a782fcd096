/*
 * Holds string constants used as keys for stored values: shop and staff data, login and password
 * flags, settings sections, product and promotion version markers, menus and key bindings. Only
 * the string value acts as the key, and several differ from their constant names, such as "Sign"
 * and "CUR_PRO_UPDATE_TIME". Each is a const, so the literal is copied into callers at compile
 * time, and a changed value takes effect only in rebuilt code. A changed value also no longer
 * finds entries saved under the old string.
 */
namespace Ride.util
{
    public static class LocalDataKey
    {
        public const string SHOP_ID = "SHOP_ID";
        /// <summary>
        /// The key string is "Sign", not "PSW_MD5", so it and PSW name two distinct entries.
        /// </summary>
        public const string PSW_MD5 = "Sign";
        public const string PSW = "PSW";
        public const string IS_REMEMBER_PSW = "IS_REMEMBER_PSW";
        public const string SERVE_TEL = "SERVE_TEL";
        public const string IS_MEIKE_SCALE_TYPE = "IS_MEIKE_SCALE_TYPE";

        public const string STAFF_NO = "STAFF_NO";

        /// <summary>
        /// A separate entry from STAFF_NO and PSW; setting those two does not change this one.
        /// </summary>
        public const string STAFF_NO_AND_PSW = "STAFF_NO_AND_PSW";

        public const string SHOP_DATA = "SHOP_DATA";
        public const string SHOP_CONFIG = "SHOP_CONFIG";
        public const string STAFF = "STAFF";

        public const string STAFF_LIST = "STAFF_LIST";
        public const string CATE_LIST = "CATE_LIST";

        /// <summary>
        /// Distinct from CATE_LIST, so both category entries can exist side by side.
        /// </summary>
        public const string GET_CATELIST_V2 = "GET_CATELIST_V2";

        public const string SET_PRESET_PRODUCT = "SET_PRESET_PRODUCT";
        public const string SESSIONS_ID = "SESSIONS_ID";
        public const string TOKEN = "TOKEN";
        public const string HANGUP_NO = "HANGUP_NO";
        public const string GET_ORDER_NO = "GET_ORDER_NO";
        public const string WAIT_DEALWITH_ORDER_NO = "WAIT_DEALWITH_ORDER_NO";
        public const string HMG_FAIL_PAY_INFO = "HMG_FAIL_PAY_INFO";
        public const string IS_TQ_PAY = "IS_TQ_PAY";

        /// <summary>
        /// Kept apart from TOTAL_MICRO_PAY_COUNT; each count lives under its own key.
        /// </summary>
        public const string TOTAL_PAY_COUNT = "TOTAL_PAY_COUNT";

        public const string IS_LOADING_ALLPRO = "IS_LOADING_ALLPRO";

        public const string TOTAL_MICRO_PAY_COUNT = "TOTAL_MICRO_PAY_COUNT";

        public const string MONITOR_DATETIME = "MONITOR_DATETIME";
        public const string TODAY_NOW_DATETIME = "TODAY_NOW_DATETIME";

        public const string IS_LOCADING_MEMBER = "IS_LOCADING_MEMBER";

        public const string LAST_MEMBER_UPDATA_TIME = "LAST_MEMBER_UPDATA_TIME";

        public const string WARNIG_RATIO = "WARNIG_RATIO";


        public const string ORDER_NUM = "ORDER_NUM";

        //散称
        public const string CODE_LESS_PRO_MODE = "CODE_LESS_PRO_MODE";//散称模式

        public const string CODE_LESS_PRO_CASUAL_MODE_IS_KG = "CODE_LESS_PRO_CASUAL_MODE_IS_KG";

        //TOUCH_DESKTOP_FULLKEY_BOARD
        public const string TOUCH_SCREEN_IS_SHOW_FULLKEY_BOARD = "TOUCH_SCREEN_IS_SHOW_FULLKEY_BOARD ";//是否显示全屏触屏键盘

        public const string TOUCH_SCREEN_IS_SHOW_WEIGHINT_MODE = "TOUCH_SCREEN_IS_SHOW_WEIGHINT_MODE";//是否显示称重模式

        public const string SUN_LOGIN_CLIENT_PATH = "SUN_LOGIN_CLIENT_PATH";

        public const string IGNORE_UPDATE_VERSION = "IGNORE_UPDATE_VERSION";

        public const string QUICK_MENU_LIST = "QUICK_MENU_LIST";

        /// <summary>
        /// Holds the same string as QUICK_NEWMENU_LIST_V2, so both constants address one stored
        /// entry, and a write through either replaces what the other reads.
        /// </summary>
        public const string QUICK_NEWMENU_LIST = "QUICK_NEWMENU_LIST_V2";

        public const string QUICK_NEWMENU_LIST_V2 = "QUICK_NEWMENU_LIST_V2";

        //版本更新--------

        /// <summary>
        /// 本地可用的产品库版本
        /// </summary>
        public const string PRO_VER_ID_LOCAL = "PRO_VER_ID_LOCAL";

        /// <summary>
        /// 临时产品库版本
        /// </summary>
        public const string PRO_VER_ID_TEMP = "PRO_VER_ID_TEMP";

        /// <summary>
        /// The promotion version has its own key, separate from the local and temporary
        /// product-library versions above.
        /// </summary>
        public const string PROMOTION_VER_ID = "PROMOTION_VER_ID";

        /// <summary>
        /// 最近的产品库更新时间
        /// </summary>
        public const string LATEST_PRO_UPDATE_TIME = "CUR_PRO_UPDATE_TIME";

        public const string BRAND_TITLE = "BRAND_TITLE";

        public const string TICKET_PRO_SUFFIX = "TICKET_PRO_SUFFIX";

        public const string SERIAL_NO = "SERIAL_NO";


        /// <summary>
        /// 设置
        /// </summary>
        public const string LOCAL_CONFIG = "LOCAL_CONFIG";//本地设置配置缓存
        public const string SHOP_SET_CONFIG = "SHOP_SET_CONFIG";//线上远程配置缓存
        public const string SHOP_CONF_LIST = "SHOP_CONF_LIST";//线上远程配置明细缓存
        public const string AUTH_LIST = "AUTH_LIST";
        public const string STAFF_AUTH_LIST = "STAFF_AUTH_LIST";
        public const string ALI_MCH_ID = "ALI_MCH_ID";
        public const string AUTH_APP_ID = "AUTH_APP_ID";
        public const string DOMAIN_MAP = "DOMAIN_MAP";

        public const string OSD_IP = "OSD_IP";
        public const string DIRECT_PAY_CHANNEL_INFO = "DIRECT_PAY_CHANNEL_INFO";
        /// <summary>
        /// Each settings section has its own key, so the cashier, login, cart, secondary screen,
        /// AI, device and common sections are stored as separate entries.
        /// </summary>
        public const string SETTING_CASHIER = "SETTING_CASHIER";
        public const string SETTING_LOGIN = "SETTING_LOGIN";
        public const string SETTING_SHOPPING_CART = "SETTING_SHOPPING_CART";
        public const string SETTING_SECONDARY_SCREEN = "SETTING_SECONDARY_SCREEN";
        public const string SETTING_AI = "SETTING_AI";
        public const string SETTING_DEVICE = "SETTING_DEVICE";
        public const string SETTING_COMMON = "SETTING_COMMON";

        /// <summary>
        /// 触屏机设置缓存
        /// </summary>
        public const string SETTING_TOUCHU_MAIN = "SETTING_TOUCHU_MAIN";

        /// <summary>
        /// Key-binding entries are kept per screen: main, touch main, pay and hand-over each use a
        /// separate key.
        /// </summary>
        public const string KEY_BIND_MAIN = "KEY_BIND_MAIN";

        public const string KEY_BIND_TOUCHMAIN = "KEY_BIND_TOUCHMAIN";

        public const string KEY_BIND_PAY = "KEY_BIND_PAY";

        public const string KEY_BIND_HAND_OVER = "KEY_BIND_HAND_OVER";
    }
}
