/*
 * Gives one shared access point to the settings groups. Get() creates the GlobalSetting instance
 * on first call. Each group property builds its settings object on first read and returns that
 * same object afterwards. SetEmpty() drops the instance, so the next Get() yields a new
 * GlobalSetting whose groups are rebuilt when accessed. References obtained before the reset keep
 * pointing at the old objects.
 */
namespace Ride.module.setting {
    public class GlobalSetting {
        private static GlobalSetting sInstance;

       private CashierSetting mCashierSetting;

        public CashierSetting CashierSetting
            => mCashierSetting ?? (mCashierSetting = new CashierSetting { });

        private ShoppingCartSetting _mShoppingCartSetting;

        public ShoppingCartSetting ShoppingCartSetting
            => _mShoppingCartSetting ?? (_mShoppingCartSetting = new ShoppingCartSetting { });

        private SecondaryScreenSetting _mSecondaryScreenSetting;

        public SecondaryScreenSetting SecondaryScreenSetting
            => _mSecondaryScreenSetting ?? (_mSecondaryScreenSetting = new SecondaryScreenSetting { });

        private AISetting _mAiSetting;

        public AISetting AiSetting
            => _mAiSetting ?? (_mAiSetting = new AISetting { });

        private DeviceSetting _mDeviceSetting;

        public DeviceSetting DeviceSetting
            => _mDeviceSetting ?? (_mDeviceSetting = new DeviceSetting { });

        private CommonSetting _mCommonSetting;

        public CommonSetting CommonSetting
            => _mCommonSetting ?? (_mCommonSetting = new CommonSetting { });

        private TouchMainSetting _mTouchMainSetting;

        public TouchMainSetting TouchMainSetting
            => _mTouchMainSetting ?? (_mTouchMainSetting = new TouchMainSetting { });

        /// <summary>
        /// Private, so instances come only from Get().
        /// </summary>
        private GlobalSetting() {
        }

        public static GlobalSetting Get() {
            return sInstance ?? (sInstance = new GlobalSetting { });
        }

        public static void SetEmpty() {
            sInstance = null;
        }
    }
}
