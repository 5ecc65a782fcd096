/*
 * Hands out one shared instance of each data-access object through a lazily created singleton
 * manager. Each accessor checks its cached field, builds the DAO on the first call and returns the
 * same object afterwards; ShopConfigDao differs in that it is rebuilt whenever the requested shop
 * id differs from the cached one. SetEmpty drops cached DAOs and the singleton itself, so the next
 * Get starts from a fresh manager whose fields are all empty. References that callers took before
 * SetEmpty remain ordinary usable objects that the manager simply no longer tracks.
 */
using System;

namespace Ride.module.database.dbhelper
{
    public class DaoManager
    {
        /// <summary>
        /// The single manager; null until the first Get and again after SetEmpty.
        /// </summary>
        private static DaoManager sInstance;
        private ProductDao _mDaoProJson;
        private PrintTagDao _mPrintTagDao;
        private OfflineOrderDao _mDaoOfflineOrder;
        private OnlineOrderLocalDao _mOnlineOrderLocalDao;
        private LocalStaffInfoDao _mLocalStaffInfoDao;
        private SaveOrderForUnusualDao _mSaveOrderForUnusualDao;
        private TqRefundOrderDao _mTqRefundOrderDao;
        private ExceptionOrdersDao _mExceptionOrdersDao;
        private OrderOfPracticeDao _mOrderOfPracticeDao;
        private HangupOrderDao _mDaoHangupOrder;
        private ShoppingCartProDao _mDaoShoppingCartPro;
        private PromotionPlanDao _mDaoPromotionPlan;
        private PromotionActivityDao _mDaoPromotionActivity;
        private PrinterDao _mDaoPrinter;
        private ShopConfigDao _mDaoShopConfig;
        private OpLogDao _opLogDao;
        private OpDetailLogDao _opDetailLogDao;
        private SaveShopVipInfoDao _mSaveShopVipInfoDao;
        private LocalOrderMemberInfoDao _mLocalOrderMemberInfoDao;
        private BatchInStockDao _mBatchInStockDao;
        private InventoryAdjustDao _mInventoryAdjustDao;
        private LotCountDao _mLotCountDao;
        private DomainNameLogDao _mDomainNameLogDao;
        private DomainNameDao _mDomainNameDao;

        /// <summary>
        /// Private so that Get is the only way to obtain a manager.
        /// </summary>
        private DaoManager()
        {
        }

        public static DaoManager Get()
        {
            // Creates the manager on the first call and caches it; later calls return that same
            // object until SetEmpty clears it.
            return sInstance != null ? sInstance : (sInstance = new DaoManager());
        }

        public ProductDao ProductDao()
        {
            // Lazy caching as in the accessors below: the first call constructs the DAO and stores
            // it in its field, and every later call returns that stored instance.
            return _mDaoProJson != null ? _mDaoProJson : (_mDaoProJson = new ProductDao());
        }

        public LotCountDao LotCountDao()
        {
            return _mLotCountDao != null ? _mLotCountDao : (_mLotCountDao = new LotCountDao());
        }

        public InventoryAdjustDao InventoryAdjustDao()
        {
            return _mInventoryAdjustDao != null ? _mInventoryAdjustDao : (_mInventoryAdjustDao = new InventoryAdjustDao());
        }

        public BatchInStockDao BatchInStockDao()
        {
            // One BatchInStockDao is shared by all callers of this manager until SetEmpty clears
            // the field or the manager.
            return _mBatchInStockDao != null ? _mBatchInStockDao : (_mBatchInStockDao = new BatchInStockDao());
        }

        public PrintTagDao PrintTagDao()
        {
            return _mPrintTagDao != null ? _mPrintTagDao : (_mPrintTagDao = new PrintTagDao());
        }

        public OfflineOrderDao OfflineOrderDao()
        {
            return _mDaoOfflineOrder != null ? _mDaoOfflineOrder : (_mDaoOfflineOrder = new OfflineOrderDao());
        }

        public SaveOrderForUnusualDao SaveOrderForUnusualDao()
        {
            return _mSaveOrderForUnusualDao != null ? _mSaveOrderForUnusualDao : (_mSaveOrderForUnusualDao = new SaveOrderForUnusualDao()); 
        }

        public OnlineOrderLocalDao OnlineOrderLocalDao()
        {
            return _mOnlineOrderLocalDao != null ? _mOnlineOrderLocalDao : (_mOnlineOrderLocalDao = new OnlineOrderLocalDao());
        }

        public LocalStaffInfoDao LocalStaffInfoDao()
        {
            return _mLocalStaffInfoDao != null ? _mLocalStaffInfoDao : (_mLocalStaffInfoDao = new LocalStaffInfoDao());
        }

        public TqRefundOrderDao TqRefundOrderDao()
        {
            return _mTqRefundOrderDao != null ? _mTqRefundOrderDao : (_mTqRefundOrderDao = new TqRefundOrderDao());
        }

        /// <summary>
        /// Same lazy caching; the ExceptionOrdersDao built here is reused on every later call to
        /// this manager.
        /// </summary>
        public ExceptionOrdersDao exceptionOrdersDao()
        {
            return _mExceptionOrdersDao != null ? _mExceptionOrdersDao : (_mExceptionOrdersDao = new ExceptionOrdersDao());
        }

        public OrderOfPracticeDao OrderOfPracticeDao()
        {
            return _mOrderOfPracticeDao != null ? _mOrderOfPracticeDao : (_mOrderOfPracticeDao = new OrderOfPracticeDao());
        }

        public HangupOrderDao HangupOrderDao()
        {
            return _mDaoHangupOrder != null ? _mDaoHangupOrder : (_mDaoHangupOrder = new HangupOrderDao());
        }

        public ShoppingCartProDao ShoppingCartProDao()
        {
            return _mDaoShoppingCartPro != null ? _mDaoShoppingCartPro : (_mDaoShoppingCartPro = new ShoppingCartProDao());
        }

        public PromotionPlanDao PromotionPlanDao()
        {
            return _mDaoPromotionPlan != null ? _mDaoPromotionPlan : (_mDaoPromotionPlan = new PromotionPlanDao());
        }

        public PromotionActivityDao PromotionActivityDao()
        {
            return _mDaoPromotionActivity != null ? _mDaoPromotionActivity : (_mDaoPromotionActivity = new PromotionActivityDao());
        }

        public PrinterDao PrinterDao()
        {
            return _mDaoPrinter != null ? _mDaoPrinter : (_mDaoPrinter = new PrinterDao());
        }

        public OpLogDao OpLogDao()
        {
            return _opLogDao != null ? _opLogDao : (_opLogDao = new OpLogDao());
        }

        public OpDetailLogDao OpDetailLogDao()
        {
            return _opDetailLogDao != null ? _opDetailLogDao : (_opDetailLogDao = new OpDetailLogDao());
        }

        public SaveShopVipInfoDao SaveShopVipInfoDao()
        {
            return _mSaveShopVipInfoDao != null ? _mSaveShopVipInfoDao : (_mSaveShopVipInfoDao = new SaveShopVipInfoDao());
        }

        public LocalOrderMemberInfoDao LocalOrderMemberInfoDao()
        {
            return _mLocalOrderMemberInfoDao != null ? _mLocalOrderMemberInfoDao : (_mLocalOrderMemberInfoDao = new LocalOrderMemberInfoDao());
        }

        public DomainNameLogDao DomainNameLogDao()
        {
            return _mDomainNameLogDao != null ? _mDomainNameLogDao : (_mDomainNameLogDao = new DomainNameLogDao());
        }

        public DomainNameDao DomainNameDao()
        {
            return _mDomainNameDao != null ? _mDomainNameDao : (_mDomainNameDao = new DomainNameDao());
        }

        /// <summary>
        /// The shop config DAO is tied to one shop id and is cached only while calls keep naming
        /// that shop. Example: after ShopConfigDao("A"), another call with "A" returns the cached
        /// DAO, while ShopConfigDao("B") drops it and builds a new one for "B", which then becomes
        /// the cached one.
        /// </summary>
        public ShopConfigDao ShopConfigDao(string shopId) {
            // ShopId is read only when a cached DAO exists; a null field skips straight to
            // construction below.
            if (this._mDaoShopConfig != null && !this._mDaoShopConfig.ShopId.Equals(shopId)) {
                this._mDaoShopConfig = null;
            }
            return _mDaoShopConfig != null ? _mDaoShopConfig : (_mDaoShopConfig = new ShopConfigDao(shopId));
        }

        public static void SetEmpty()
        {
            // Clears the listed cached DAOs on the old manager before dropping it, so code still
            // holding that manager gets newly built DAOs from those accessors.
            if (sInstance != null) {
                sInstance._mDaoOfflineOrder = null;
                sInstance._mPrintTagDao = null;
                sInstance._mExceptionOrdersDao = null;
                sInstance._mDaoProJson = null;
                sInstance._mDaoHangupOrder = null;
                sInstance._mDaoShoppingCartPro = null;
                sInstance._mDaoPromotionActivity = null;
                sInstance._mDaoPromotionPlan = null;
                sInstance._mDaoPrinter = null;
                sInstance._mDaoShopConfig = null;
                sInstance._opLogDao = null;
                sInstance._opDetailLogDao = null;
                sInstance._mSaveShopVipInfoDao = null;
                sInstance._mLocalOrderMemberInfoDao = null;
                sInstance._mBatchInStockDao = null;
                sInstance._mInventoryAdjustDao = null;
                sInstance._mLotCountDao = null;
                sInstance._mDomainNameLogDao = null;
                sInstance._mDomainNameDao = null;
            }
            // Runs even when no manager exists, so SetEmpty can be called at any time; the next
            // Get builds a new manager.
            sInstance = null;
        }
    }
}
