/*
 * Signs a staff member into a shop and prepares the app for that shop. Go checks the three inputs
 * and posts the login request. Only after the server accepts it does Go reset the app's
 * singletons, write session, staff and shop data to LocalData, load shop data through an inline
 * InitShopDataTask and fetch the shop configuration. When opened from settings, Go stops there.
 * Otherwise it also stores the staff record, queues a background member download, registers the
 * payment terminal and opens the websocket. Go returns RESULT_OK, RESULT_OFFLINE or -999, and any
 * Error along the way fails the task instead.
 */
using System;
using Ride.abcp;
using Ride.hardware.osd;
using Ride.hardware.printer;
using Ride.module.database.dbhelper;
using Ride.module.order;
using Ride.module.order.@event;
using Ride.module.product;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.net.result;
using Ride.net.util;
using Ride.net.websocket;
using Ride.util;

namespace Ride.module.runnable.task;

public class LoginTask : BaseTask<int>
{
    public const int RESULT_OK = 0;
    /// <summary>
    /// Returned when the login request throws or yields null; the task still succeeds, so callers
    /// must check Data rather than IsSucceed to notice that the server could not be reached.
    /// </summary>
    public const int RESULT_OFFLINE = 1;
    private readonly string _password;
    private readonly string _shopId;
    private readonly string _staffNo;
    /// <summary>
    /// Set from showSetting; when true, Go returns as soon as the configuration is loaded and skips
    /// the staff record, member download, websocket and payment sign-in.
    /// </summary>
    private bool isShowSetting;
    private bool isTouch;

    public LoginTask(string shopId, string staffNo, string psw, bool isTouch = false, bool showSetting = false)
    {
        _shopId = shopId;
        _staffNo = staffNo;
        _password = psw;
        isShowSetting = showSetting;
        this.isTouch = isTouch;
    }

    /// <summary>
    /// Invoked directly on the thread that runs Go, not through RunOnUIThread, so a handler that
    /// touches the UI must marshal the call itself.
    /// </summary>
    public Action<string> LoadingHint { get; set; }

    protected override int Go()
    {
        // Each empty input fails the task through Error before any network call is made.
        if (IsEmpty(_shopId)) Error("店铺编号不能为空");
        if (IsEmpty(_staffNo)) Error("员工号或手机号不能为空");
        if (IsEmpty(_password)) Error("密码不能为空");
        LoadingHint?.Invoke("正在验证登录，请稍后...");

        // The value from EncryptUtils.MD5, not the typed password, is sent as password; the same
        // value is later stored under Sign and in LocalStaffInfo.
        var pswMd5 = EncryptUtils.MD5(_password);
        var requestMap = Map("shop_id", _shopId)
            .Put("name", _staffNo)
            .Put("password", pswMd5);
        // Debug builds send a fixed industry plus env=debug; other builds choose the industry from
        // Debug.isAiScaleTouch.
        if (Debug.debug)
        {
            requestMap.Put("industry", "零售");
            requestMap.Put("env", "debug");
        }
        else
        {
            requestMap.Put("industry", Debug.isAiScaleTouch ? "美客生鲜" : "美客零售");
        }
        // A thrown exception and a null response both end Go with RESULT_OFFLINE before any local
        // state is reset.
        LoginResult result = null;
        try
        {
            result = HttpRequester.PostSync<LoginResult>(ApiClient.LOGIN, requestMap, 10, "");
        }
        catch (Exception e)
        {
            return RESULT_OFFLINE;
        }

        if (result is null)
            return RESULT_OFFLINE;
        if (result != null)
        {
            // A response code of "966" ends Go with -999, before CheckResult runs and before any
            // state is touched.
            if (result.getCode().Equals("966"))
            {
                return -999;
            }
        }

        // Any other failure reported by the server throws here and carries the server's message.
        CheckResult(result);
        // The shop, product, order, auth and setting singletons are cleared only after the login
        // is accepted, so a rejected login leaves existing state untouched.
        Init();
        LoadingHint?.Invoke("正在加载店铺配置，请稍后...");
        LocalData.Init(_shopId);
        LocalData.Put("SESSIONS_ID", result.sessionid);
        LocalData.Put("TOKEN", result.jwt_token);
        LocalData.Put("TICKET_PRO_SUFFIX", result.print_ticket_product_append);
        ShopConfigUtils.Get().saveStaffInfo(result.staff);
        //save shop
        var shop = result.shoplist[0];
        LoadingHint?.Invoke("正在加载促销活动，请稍后...");
        // Runs synchronously on this thread, and CheckResult turns its failure into a failed
        // login. It uses the shop id from the response, while LocalData.Init above used the typed
        // _shopId.
        var infoTask = new InitShopDataTask(shop.id).Exec();
        CheckResult(infoTask);
        var info = infoTask.Data;
        ShopConfigUtils.Get().saveShop(info.shop);
        ShopConfigUtils.Get().saveShopConfig(info.shop_conf);
        LocalData.Put("STAFF_LIST", JsonUtils.ToJson(result.staff_list));
        LocalData.PutObj("AUTH_LIST", result.process_auth_list);
        LocalData.PutObj("STAFF_AUTH_LIST", result.staff_permission_config);
        LocalData.Put("ALI_MCH_ID", result.ali_mch_id);
        LocalData.Put("AUTH_APP_ID", result.auth_app_id);

        LocalData.Put("Sign", pswMd5);
        LocalData.Put("PSW", _password);
        LocalData.Put("STAFF_NO", _staffNo);

        try
        {
            // Any failure of this query is ignored; Debug.MkResult is set only when the response's
            // result field matches the expected text.
            GetMKResult mk = RequesterMKPostUtils.PostSync<GetMKResult>(DomainUtils.HOST_MK + "/api/query",
                Map("cmd", "获取售后信息"));
            if (mk.result.NotEmpty())
            {
                if (mk.result.Equals("成功"))
                {
                    Debug.MkResult = mk.data;
                }
            }
        }
        catch (Exception e)
        {
            //ignore
        }

        // Can stop the login through Error when a configuration response reports failure.
        InitShopSetConfig();

        var shopInfo = new LocalStaffInfo
        {
            shopid = _shopId,
            staffid = _staffNo,
            psw = "",
            pswMd5 = pswMd5,
            token = result.jwt_token,
            sessionsid = result.sessionid,
            shopInfo = info
        };
        // In settings mode, Go returns here, after configuration is saved but before the staff
        // record and later steps.
        if (isShowSetting)
            return RESULT_OK;
        // Besides storing the staff record, this queues the member download, which runs after Go
        // returns.
        SetShopInfo(shopInfo);

        // SetTqTerminal saves the channel info before DirectPayChannelUtils.SignInToPay runs
        // further down.
        SetTqTerminal();
        SetQzSign();
        GetDefPriceTagTempList();

        GetDomainNameUtil.InitTimerV2();
        LogHelper.OpRecord("员工登录：" + _staffNo);
        WebSocketManager.Get().Open();
        Reporter.Get().put("登录成功");
        LoadingHint?.Invoke("正在加载店铺配置，请稍后...");
        DirectPayChannelUtils.Get().SignInToPay();
        if (GlobalSetting.Get().DeviceSetting.PrintType == 3)
        {
            PrintManager.Get().PrintFormatText("打印设备连接成功");
        }
        return RESULT_OK;
    }

    /// <summary>
    /// Stores the default price-tag templates in PrintTagDao. A null or empty list stores nothing,
    /// and every exception is caught and ignored, so the login never fails at this step.
    /// </summary>
    private void GetDefPriceTagTempList()
    {
        GetPrintTagListResult listResult = null;
        try
        {
            listResult = HttpRequester.PostSync<GetPrintTagListResult>(ApiClient.PRODUCT_IOT_DEFPRICE_TAG_TEMPLIST,
                Map());
            if (listResult.IsSucceed())
            {
                var products = listResult.result.data;
                if (products is null || products.Count == 0)
                    return;

                DaoManager.Get().PrintTagDao().Insert(listResult.result.data);
            }
        }
        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// Runs only when Debug.isBelveRio is set. Unlike the neighbouring helpers it has no try/catch,
    /// so an exception here fails the whole login after state has already been written.
    /// </summary>
    private void SetQzSign()
    {
        if (!Debug.isBelveRio)
            return;
        var paramsMap = Map("shop_id", ShopConfigUtils.Get().GetShopId());
        var data =
            HttpRequester.PostSync<LorsaliaResult<GetQzSignResult>>(ApiClient.QZ_CONFIG, paramsMap, 10, "");
        if (data.IsSucceed())
        {
            LocalData.QZSignId = data.data.dining_hall_id;
        }
    }
    //创建终端
    private void SetTqTerminal()
    {
        // Registers a payment terminal from the server's mno and serialNo under _shopId;
        // exceptions and unsuccessful responses are ignored.
        try
        {
            var data =
                HttpRequester.PostSync<GetTqTerminalResult>(ApiClient.CREAT_TQ_TERNIBAL, Map(), 10, "");
            if (data.IsSucceed())
            {
                LogHelper.Info("获取终端结果：" + JsonUtils.ToJson(data));
                var terminal = new DirectPayChannelInfo
                {
                    mno = data.result.mno,
                    serialNo = data.result.serialNo,
                    firmNo = "333",
                    shopid = _shopId
                };
                DirectPayChannelUtils.Get().SetChannelInfo(terminal, _shopId);
            }
        }
        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// Does the same as assigning LoadingHint directly.
    /// </summary>
    public void SetListing(Action<string> action)
    {
        LoadingHint = action;
    }

    /// <summary>
    /// Loads the shop config list and the shop settings. A network exception leaves that result
    /// null and skips its save, but a response that reports failure stops the login through Error.
    /// </summary>
    private void InitShopSetConfig()
    {
        GetShopConfigListResult getShopConfigListResult = null;
        GetConfigResult res = null;
        try
        {
            getShopConfigListResult =
                HttpRequester.PostSync<GetShopConfigListResult>(ApiClient.GET_SHOP_CONFIG_LIST, Map());
        }
        catch (Exception e)
        {
        }

        if (getShopConfigListResult is not null && !getShopConfigListResult.IsSucceed())
            Error(getShopConfigListResult.errmsg);
        if (getShopConfigListResult is not null)
            ShopConfigUtils.Get().SaveShopConfigList(getShopConfigListResult.result.current);
        try
        {
            res = HttpRequester.PostSync<GetConfigResult>(ApiClient.GET_CONFIG, Map());
        }
        catch (Exception e)
        {
        }


        if (res is not null && !res.IsSucceed())
            Error(res.errmsg);
        if (res is not null)
            ShopConfigUtils.Get().SaveShopSetConfig(res.result);
        // A cash_ip in the settings response starts the OSD display; a missing or empty one skips
        // it.
        var cashIp = res?.result?.cash_ip;
        if (cashIp.NotEmpty()) InitOsd(cashIp);
    }


    /// <summary>
    /// setIP runs even for an empty ip; init, the 16-line setting and the event registration run
    /// only for a non-empty one.
    /// </summary>
    private static void InitOsd(string ip)
    {
        OsdManager.Get().setIP(ip);
        if (string.IsNullOrEmpty(ip)) return;
        OsdManager.Get().init(ip);
        OsdManager.Get().setLineNum(16);
        OsdContentMarker.Get().RegisterEventWatcher();
    }
    /// <summary>
    /// All resets share one try block, so a throw skips the resets after it but does not stop the
    /// login.
    /// </summary>
    private static void Init()
    {
        try
        {
            ShopConfigUtils.SetEmpty();
            ProPool.SetEmpty();
            DaoManager.SetEmpty();
            HangupOrderManager.SetEmpty();
            OrderManager.SetEmpty();
            AuthManager.SetEmpty();
            GlobalSetting.SetEmpty();
            OsdManager.Get().SetEmpty();
            OrderEventBus.Get().Init();
            QtUtils.Get().Init();
        }
        catch (System.Exception e)
        {
            LogHelper.Error(e, "登录初始化异常");
        }
    }

    /// <summary>
    /// The staff record is inserted first and is not guarded; only queuing the member task is
    /// wrapped, and its failure is only logged.
    /// </summary>
    private void SetShopInfo(LocalStaffInfo info)
    {
        DaoManager.Get().LocalStaffInfoDao().Insert(info);

        try
        {
            TaskManager.Get().Add2Stack(new SimpleTask(LoadShopVip));
        }
        catch (Exception e)
        {
            LogHelper.Warn($"本地保存会员失败：{e.Message}");
        }
    }

    /// <summary>
    /// Downloads member records page by page into SaveShopVipInfoDao, at most once per calendar
    /// day.
    /// </summary>
    private void LoadShopVip()
    {
        var isLocading = JsonUtils.FromJson<string>(LocalData.Get("IS_LOCADING_MEMBER"));
        var curTime = DateTime.Now.ToShortDateString();
        // Today's short date is written before the download starts, so a failed or interrupted
        // download is not retried until the next day.
        if (isLocading.NotEmpty() && isLocading.Equals(curTime))
            return;
        else LocalData.PutObj("IS_LOCADING_MEMBER", curTime);
        var i = 1;
        // total starts at 2 only so the loop is entered; after each page it is replaced by the
        // server's last_page.
        var total = 2;
        var param = Map();
        var errTimes = 0;
        var updateTime = JsonUtils.FromJson<string>(LocalData.Get("LAST_MEMBER_UPDATA_TIME"));
        while (i <= total)
        {
            param.Clear();
            param.Put("_page_size", "2000");
            param.Put("_page", i + "");
            // Every page request carries the same stored update time.
            param.Put("updateTime", updateTime);
            GetMemberListResult result = null;

            try
            {
                result = HttpRequester.PostSync<GetMemberListResult>(ApiClient.GET_VIP_GRADELIST, param);
                Sleep(500);
                CheckResult(result);
            }
            catch (Exception e)
            {
                // A failure on page 1 ends the download at once. Later pages are retried after two
                // seconds, and because errTimes is checked before it is incremented, the twelfth
                // failure in a row ends the download (11 retries). A successful page resets the
                // count.
                if (i <= 1 || errTimes > 10)
                    return;
                errTimes++;
                Sleep(2000);
                continue;
            }

            var listResult = result.result;
            // An empty page ends the download.
            if (listResult.list.data is null || listResult.list.data.Count <= 0)
            {
                return;
            }

            var list = listResult.list.data;
            DaoManager.Get().SaveShopVipInfoDao().Insert(list);
            errTimes = 0;
            total = result.result.list.last_page;
            // For example, with last_page 3 the pages come back with current_page 1, 2 and 3, so i
            // becomes 2, 3 and then 4, and the loop ends after the third page.
            i = result.result.list.current_page;
            if (i <= total)
            {
                i++;
            }
            else
            {
                var lastUpdateTime =DateUtils.getTimeStampSeconds().ToString()  ;
                LocalData.PutObj("LAST_MEMBER_UPDATA_TIME",lastUpdateTime);
            }
        }
    }
}
