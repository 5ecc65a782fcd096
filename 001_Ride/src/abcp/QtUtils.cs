/*
 * Drives a customer-facing secondary screen through the AbcpInvoke SDK calls. Init starts the SDK,
 * and afterwards the class pushes pages such as the goods list, face verification, toasts, pay
 * results and member card login, then reads the SDK callbacks. Each page request uses the same
 * envelope: executor, sign, page name and operate type, with the page data serialized as a string
 * under "params", sent under a service code. Enable blocks every page call until a static flag,
 * set from the init callback, is true and the device setting is on. Per-order state (transaction
 * id, face token, barcode, trade number, payment source) is kept in caches keyed by order number;
 * face pay and trade-call reporting write it, and the pay result and failure pages read it back.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Ride.abcp.api;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.runnable;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.util;
using Ride.view;
using System;
using System.Collections.Generic;
using System.IO;
using static Ride.abcp.api.AbcpInvoke;

namespace Ride.abcp
{
    //蜻蜓副屏SDK接入
    //https://dev.alipay.com/openAbilityLibrary/openAbilityDetail?abilityId=20210705183600298879
    public class QtUtils
    {

        /// <summary>
        /// Passed to AbcpInit and to every AbcpStartService call, and also sent as "openApiAppid"
        /// in the pay-call notification.
        /// </summary>
        public const string appId = "YOUR_ALIPAY_APP_ID";

        /// <summary>
        /// b2c and pop look up a page's service code here and fall back to "BPaaSTemplatePosV1" for
        /// unlisted pages. Every listed entry maps to that same code, so listed and unlisted pages
        /// are sent alike. The initializer can use the PAGE_ constants declared below it because
        /// they are compile-time constants.
        /// </summary>
        private static readonly Map<String, String> mServiceCodeMap = new Map<String, String>
        {
                {PAGE_SKU,"BPaaSTemplatePosV1" },
                {PAGE_PAY_RESULT,"BPaaSTemplatePosV1" },
                {PAGE_FACE_VERIFY,"BPaaSTemplatePosV1" },
                {PAGE_TOAST,"BPaaSTemplatePosV1" },
                {PAGE_QRCODE,"BPaaSTemplatePosV1" },
                {PAGE_OPEN_BUSINESS_CARD,"BPaaSTemplatePosV1" },
                {PAGE_SMILE_CARD,"BPaaSTemplatePosV1" },
        };

        /// <summary>
        /// Values sent as the "page" field. cancelFaceLogin picks between the smile-card and
        /// open-business-card pages by the same rule that callFaceLogin uses.
        /// </summary>
        private const String PAGE_SKU = "sku";
        private const String PAGE_PAY_RESULT = "payResult";
        private const String PAGE_FACE_VERIFY = "faceVerify";
        private const String PAGE_TOAST = "toast";
        private const String PAGE_QRCODE = "qrcode";
        private const String PAGE_OPEN_BUSINESS_CARD = "openBusinessCard";
        private const String PAGE_SMILE_CARD = "BPaaSSmileCard";

        /// <summary>
        /// tradeStatus values for formatOrderData. TRADE_CALL also records a trade number,
        /// TRADE_REPORT adds the cached face token, and TRADE_SUC switches the amount to the paid
        /// total and adds finish time, payments and member data.
        /// </summary>
        private const int TRADE_REPORT = 0;
        private const int TRADE_CALL = 1;
        private const int TRADE_SUC = 2;
        private const int TRADE_FAIL = 3;

        /// <summary>
        /// Single shared instance, created on the first Get. The per-order caches below live on it,
        /// so all callers must go through Get to see the same state.
        /// </summary>
        private static QtUtils mInstance;
        public static QtUtils Get()
        {
            return mInstance == null ? mInstance = new QtUtils() : mInstance;
        }

        /// <summary>
        /// The transaction id for each order number, created on the first face-pay attempt and
        /// reused on later attempts. reportPayResult sends it as "transactionId".
        /// </summary>
        private CacheMap<string, string> mapTransActionId = new CacheMap<string, string>(100);
        /// <summary>
        /// Face token kept after a successful face verification, then sent as "ftoken" by
        /// formatOrderData (TRADE_REPORT) and reportPayResult.
        /// </summary>
        private CacheMap<string, string> mapNoFToken = new CacheMap<string, string>(100);
        /// <summary>
        /// Filled only when the face flow reports SCAN_BAR_CODE. If an order number is present
        /// here, reportTradeCall treats the trade as Barcode and skips the pay-call page.
        /// </summary>
        private CacheMap<string, string> mapNoBarcode = new CacheMap<string, string>(100);
        /// <summary>
        /// The trade number written by reportTradeCall and formatOrderData. The failure and result
        /// pages echo it as "tradeNo".
        /// </summary>
        private CacheMap<string, string> mapNoTradeNo = new CacheMap<string, string>(100);
        /// <summary>
        /// The trade source ("Barcode", "AlipayFace" or "Other") recorded in reportTradeCall. It
        /// decides "paymentType" on the failure page and whether reportPayResult shows anything.
        /// </summary>
        private CacheMap<string, string> mapNoPayment = new CacheMap<string, string>(100);
        /// <summary>
        /// Filled asynchronously after a successful init; GetBizTid returns the empty string until
        /// then.
        /// </summary>
        private String mBizTid = "";
        /// <summary>
        /// Returns at once when the screen is disabled or init has already succeeded. Otherwise the
        /// loading work is queued through TaskManager instead of running on the caller's thread.
        /// </summary>
        public void Init()
        {
            if (!GlobalSetting.Get().DeviceSetting.QtViceEnable)
                return;

            if (mIsInitOk) return;
            var task = new SimpleTask(() =>
            {
                try
                {
                    // Each attempt takes its own number. The callback closes over the local copy,
                    // so it judges the attempt that started it even if a later retry has already
                    // incremented mTryCount.
                    mTryCount++;
                    var tryCount = mTryCount;
                    // When the iotsdk folder is missing under the working directory, it is first
                    // restored by copying iotsdk-bk, so the SDK has its files before loading.
                    string dir = Directory.GetCurrentDirectory() + "/iotsdk";
                    DirectoryInfo dirinfo = new DirectoryInfo(dir);
                    if (!dirinfo.Exists)
                    {
                        FileInfo fileInfo = new FileInfo(Directory.GetCurrentDirectory() + "/iotsdk-bk");
                        FileUtils.CopyDir(fileInfo.ToString(), dirinfo.ToString());
                    }

                    JObject jObject = new JObject
                    {
                        {"encode_sys_ansi", 1},
                        {"bpaasSign", "YOUR_BPAAS_SIGN" }
                    };
                    var param = jObject.ToString();

                    // The API file path is set before AbcpInit so that the init call and every
                    // later service call resolve to this dll.
                    AbcpInvoke.SetAPIPathFile(Directory.GetCurrentDirectory() + "/extend/abcp/ant-abcp/bpaas_api.dll");
                    // Of the two callbacks, only the second acts. Code 0 is ignored, and any other
                    // code ends the attempt: 1000 means success and all other codes mean failure.
                    AbcpInvoke.AbcpInit(appId, appVersion, param, (code, subCode, msg, result) =>
                    {
                    }, (code, subCode, msg, result) =>
                    {
                        if (code == 0)
                        {
                        }
                        else
                        {
                            // mIsInitOk is static and read by Enable, so once this callback sets
                            // it to true, all page methods stop returning early.
                            mIsInitOk = code == 1000;

                            if (mIsInitOk)
                            {
                                // The success toast appears only when a retry recovered (tryCount
                                // 2 or more); a first-try success stays silent.
                                if (tryCount > 1)
                                    TaskManager.RunOnUiThread(() =>
                                    {
                                        Toast.SuccessGlobal("蜻蜓sdk初始化成功", 2);
                                    });
                                // The biz tid is fetched only after a successful init, because it
                                // depends on the SDK being up.
                                AbcpInvoke.AbcpGetBizTid((string s) => {
                                    mBizTid = s;
                                });
                            }
                            else
                            {
                                // On failure, Init is posted again after 30 000 ms. The attempt
                                // with tryCount 1 also shows a warning, attempts 2 to 10 retry
                                // silently, and attempt 11 returns without posting, so there are
                                // at most 11 attempts.
                                if (tryCount > 10)
                                    return;
                                TaskManager.PostDelay(Init, 30 * 1000, true);
                                if (tryCount == 1)
                                    TaskManager.RunOnUiThread(() =>
                                    {
                                        Toast.WaringGlobal("蜻蜓sdk初始化失败，可能影响副屏功能使用：" + msg, 2);
                                    });
                            }
                        }

                    });
                }
                catch (Exception e)
                {
                    // Exceptions during setup, such as the folder copy or the SDK call, show a
                    // warning and are logged. This path schedules no retry.
                    TaskManager.RunOnUiThread(() =>
                    {
                        Toast.WaringGlobal("蜻蜓副屏初始化失败，可能影响副屏功能使用：" + e.Message, 2);
                    });
                    LogHelper.Error(e, "蜻蜓初始化异常");
                }
            }
        );
            TaskManager.Get().Add2Stack(task, "file", 50);
        }

        /// <summary>
        /// Version string passed to AbcpInit together with appId.
        /// </summary>
        static String appVersion = "1.0.0.1";
        private int mTryCount = 0;
        /// <summary>
        /// Static and shared by every instance, unlike mTryCount, which is kept per instance.
        /// </summary>
        private static bool mIsInitOk = false;
        /// <summary>
        /// Sends the current order's lines, totals and optional member to the sku page.
        /// </summary>
        public void ShowProMenu(Order order)
        {
            if (!Enable())
                return;

            List<OrderPro> proList = order.pro_list;
            // An empty cart with no logged-in member pops the sku page instead of showing an empty
            // list. If a member is logged in, an empty goods list is still shown together with the
            // member block.
            if (proList.Count == 0 && !order.isLogined())
            {
                pop(PAGE_SKU);
                return;
            }

            JArray jArray = new JArray();
            foreach (var pro in proList)
            {
                var joPro = new JObject();
                // For each line, actualPrice is the real unit price and finActualPrice the real
                // line total. "finPrice" (original total) and "price" (original unit price) are
                // added only when they differ from the real values by more than 0.001, which
                // absorbs float rounding. Example: a unit price of 10 and a real unit price of 8
                // send both; equal prices send only actualPrice.
                float actPrice = pro.GetSingleRealPrice();
                joPro.Add("actualPrice", "￥" + DecimalUtils.Format(actPrice));
                float price = pro.Price;
                float originTotalPrice = pro.GetTotalOriginalPrice();
                float finTotalPrice = pro.GetRealPrice();
                joPro.Add("finActualPrice", "￥" + DecimalUtils.Format(finTotalPrice));
                if (Math.Abs(originTotalPrice-finTotalPrice)>0.001) {
                    joPro.Add("finPrice", "￥" + DecimalUtils.Format(originTotalPrice));
                }
                if (Math.Abs(price - actPrice) > 0.001)
                {
                    joPro.Add("price", "￥" + DecimalUtils.Format(price));
                }
                joPro.Add("name", pro.Name);
                // The quantity goes through Trim2Str with 3, prefixed with "x" and followed by the
                // unit name.
                joPro.Add("number", "x" + DecimalUtils.Trim2Str(pro.Num, 3) + pro.UnitName);
                jArray.Add(joPro);
            }

            // actualAmount is the total minus the discount, e.g. a total of 50 with a discount of
            // 5 gives 45. These trade fields have no currency sign, unlike the per-line prices.
            var orderTotalPrice = order.getTotalPrice();
            var orderTotalDiscount = order.getDiscountsPrice();
            JObject jOrderGlobal = new JObject{
                    {"totalAmount", DecimalUtils.Format(orderTotalPrice)},
                    {"totalDiscount", DecimalUtils.Format(orderTotalDiscount) },
                    {"actualAmount", DecimalUtils.Format(orderTotalPrice-orderTotalDiscount)}
                };

            var jo = new JObject();
            var member = order.member;
            // The member block is added only when the order has a member attached.
            if (member != null)
            {
                var joMember = new JObject {
                        { "no" , member.getCardNo() },
                        {"balance" , DecimalUtils.Format(member.wallet) },
                        {"point" , DecimalUtils.Trim(member.bonus,2) },
                        {"phoneNo" ,member.tel },
                        {"name" ,member.name }
                };
                jo.Add("member", joMember);
            }

            jo.Add("goods", jArray);
            jo.Add("trade", jOrderGlobal);

            // This builds the same envelope as b2c, inline and with a fixed service code. "params"
            // holds the inner object as a compact JSON string, not as a nested object.
            var joMain = new JObject
            {
                {"bpaasExecutor", "dragonfly"},
                {"bpaasSign", "YOUR_BPAAS_SIGN" },
                {"page", PAGE_SKU},
                {"operateType", "show"},
                {"params", jo.ToString(Formatting.None)}
            };

            String param = joMain.ToString(Formatting.None);
            try
            {
                // Both callbacks are empty, so only an exception thrown by the call itself is
                // noticed, and it is logged.
                AbcpStartService(appId, "BPaaSTemplatePosV1", param, (int code, string subCode, string msg, string result) =>
                {
                }, (int code, string subCode, string msg, string result) =>
                {
                }
                );
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "qt_show_menu_err");
            }
        }

        /// <summary>
        /// Shortcut that passes "show" and no callbacks.
        /// </summary>
        public void b2c(String page, JObject param)
        {
            b2c(page, "show", param);
        }

        /// <summary>
        /// Wraps param into the shared envelope, choosing the service code from mServiceCodeMap
        /// with "BPaaSTemplatePosV1" as the fallback. The optional progress and result callbacks
        /// are passed straight to AbcpStartService. An exception from that call is logged as a
        /// warning and not rethrown.
        /// </summary>
        public void b2c(String page, string op, JObject param, CallbackResponse onProcess = null, CallbackResponse callback = null)
        {
            if (!Enable())
                return;

            JObject joMain = new JObject {
                {"bpaasExecutor", "dragonfly"},
                {"bpaasSign", "YOUR_BPAAS_SIGN" },
                {"page", page},
                {"operateType", "show"},
                {"params", param.ToString(Formatting.None)}
            };
            String paramMain = joMain.ToString(Formatting.None);
            String serviceCode = "BPaaSTemplatePosV1";
            if (mServiceCodeMap.ContainsKey(page))
            {
                serviceCode = mServiceCodeMap.Get(page);
            }
            try
            {
                AbcpStartService(appId, serviceCode, paramMain, onProcess, callback);
            }
            catch (Exception e)
            {
                LogHelper.Warn("qtUtilsExp", e);
            }
        }

        /// <summary>
        /// Opens the face-verify page and reports the outcome through action as (success, message,
        /// barcode, uid). When onlyVerify is true, no amount is sent and action is never called.
        /// </summary>
        public void callFacePay(String amount, bool onlyVerify, Action<bool, string, String, String> action)
        {

            if (!Enable())
                return;

            JObject joParam = new JObject {
                {"cashierType" ,"updateAmount"},
                {"expireTime" , "120"}
            };

            if (!onlyVerify)
            {
                joParam.Add("amount", amount);
            }
            // The first attempt for an order number stores a freshly generated id, and every later
            // attempt on that order reuses the stored one. A new id is generated on each call even
            // when it is then discarded.
            String tid = Utils.GenNo("tid");
            var no = OrderManager.Get().GetOrder().getNo();
            if (mapTransActionId.ContainsKey(no))
            {
                tid = mapTransActionId.Get(no);
            }
            else
            {
                mapTransActionId.Put(no, tid);
            }

            JObject joMain = new JObject {
                {"transactionId",tid},
                {"bpaasExecutor", "dragonfly"},
                {"bpaasSign", "YOUR_BPAAS_SIGN" },
                {"page", PAGE_FACE_VERIFY},
                {"operateType", "verify"},
                {"params", joParam.ToString(Formatting.None)}
            };

            String param = joMain.ToString(Formatting.None);
            // In verify-only mode the result callback ignores everything, so callers get no
            // completion signal from this method.
            CallbackResponse callback = null;
            if (onlyVerify)
            {
                callback = new CallbackResponse(
                    (int code, string subCode, string msg, string result) =>
                    {
                    }
                 );
            }
            else
            {
                callback = new CallbackResponse(
                    (int code, string subCode, string msg, string result) =>
                    {
                        try
                        {
                            // The reply is nested three levels deep. The callback code must be
                            // 1000; the "result" field holds a JSON string, and its "extInfo"
                            // holds another JSON string with the code and subCode that decide the
                            // outcome.
                            if (code != 1000)
                            {
                                String errMsg = "接口调用失败：\nsubCode:" + subCode + "\nsubMsg:" + msg;
                                action(false, errMsg, "", "");
                                return;
                            }
                            JObject ret = null;
                            var jsonObject = Ride.util.JsonUtils.FromJson<JObject>(result);
                            if (jsonObject != null && jsonObject.ContainsKey("result"))
                            {
                                ret = Ride.util.JsonUtils.FromJson<JObject>(jsonObject["result"].ToString());
                            }

                            if (ret == null)
                            {
                                String errMsg = "接口调用失败：\nsubCode:" + subCode + "\nsubMsg:" + msg;
                                action(false, errMsg, "", "");
                                return;
                            }
                            var jsonExt = ret.GetValue("extInfo").ToString();
                            var jsonObjExt = Ride.util.JsonUtils.FromJson<JObject>(jsonExt);

                            var extCode = jsonObjExt.GetValue("code").Value<int>();
                            var extSubCode = jsonObjExt.GetValue("subCode").ToString();
                            var extSubMessage = jsonObjExt.GetValue("subMessage").ToString();

                            // The cancel subcodes Z6002 and Z6003 are checked before the extInfo
                            // code, so a cancel is reported as such whatever that code is.
                            if (IsCancel(extSubCode))
                            {
                                action(false, "用户取消刷脸", "", "");
                                return;
                            }
                            if (extCode == 1000)
                            {
                                var alipayUid = jsonObjExt.GetValue("alipayUid").ToString();
                                var barCode = jsonObjExt.GetValue("barCode").ToString();
                                var ftoken = jsonObjExt.GetValue("ftoken").ToString();
                                // On success the face token is cached for the later pay-result
                                // page. The barcode is cached only for SCAN_BAR_CODE, which later
                                // makes reportTradeCall treat the trade as Barcode.
                                mapNoFToken.Put(no, ftoken);
                                if (isScanBarcode(extSubCode))
                                {
                                    mapNoBarcode.Put(no, barCode);
                                }
                                // An empty barcode is a failure, but the uid is still passed to
                                // action.
                                if (string.IsNullOrEmpty(barCode))
                                {
                                    action(false, "付款码为空", barCode, alipayUid);
                                    return;
                                }
                                action(true, "", barCode, alipayUid);
                            }
                            else
                            {
                                // Here the outer callback subCode is checked. When it is "E00000",
                                // the method returns without calling action.
                                if (subCode.Equals("E00000"))
                                {
                                    return;
                                }
                                String errMsg = "接口调用失败：\nsubCode:" + subCode + "\nsubMsg:" + msg;
                                action(false, errMsg, "", "");
                            }

                        }
                        catch (Exception e)
                        {
                            // Any parse error, such as a missing key that makes GetValue return
                            // null, reaches action as a failure carrying the exception message.
                            action(false, e.Message, "", "");
                        }
                    }
                 );
            }
            try
            {
                // No progress callback is passed; only the result callback chosen above is
                // attached.
                AbcpStartService(appId, "BPaaSTemplatePosV1", param, null, callback);
            }
            catch (Exception e)
            {
                LogHelper.Warn("qtUtilsExp", e);
            }
        }


        /// <summary>
        /// Pops whichever login page callFaceLogin would have opened, chosen by the same null check
        /// on serviceParams.
        /// </summary>
        public void cancelFaceLogin()
        {
            if (!Enable() || !GlobalSetting.Get().DeviceSetting.EnableFaceLogin)
                return;
            pop(ShopConfigUtils.Get().GetSetConfig().serviceParams != null ? PAGE_SMILE_CARD : PAGE_OPEN_BUSINESS_CARD);

        }

        /// <summary>
        /// Opens a member login page and reports (success, message, card number or member id)
        /// through action. When the shop config has serviceParams, the "opencard" card path is
        /// used; otherwise the business-card page is used with intent-dependent handling.
        /// </summary>
        public void callFaceLogin(String intent, Action<bool, string, String> action)
        {
            if (!Enable() || !GlobalSetting.Get().DeviceSetting.EnableFaceLogin)
                return;

            var serviceParams = ShopConfigUtils.Get().GetSetConfig().serviceParams;
            if (serviceParams != null)
            {
                var jo = new JObject {
                        { "providerId" , serviceParams.cardProviderId },
                        {"appId" , serviceParams.cardAppId },
                        {"templateId" , serviceParams.templateId },
                        {"callbackType" , "SPI" }
                };

                // "opencard" has no entry in mServiceCodeMap, so b2c uses the fallback service
                // code.
                b2c("opencard", "show", jo, null,
                        (int code, string subCode, string msg, string resultStr) =>
                        {
                            try
                            {

                                String message = "会员登录失败\n请联系收银员重试";
                                if (code != 1000)
                                {
                                    throw new Exception(message);
                                }
                                var jsonObject = Ride.util.JsonUtils.FromJson<JObject>(resultStr);
                                var resultSubCode = jsonObject.GetValue("subCode")?.Value<string>();
                                // Only OK_SUCCESS or "000" go on. Any other or missing subCode
                                // returns silently and action is not called.
                                if (string.IsNullOrEmpty(resultSubCode)
                                        || (!resultSubCode.Equals("OK_SUCCESS") && !resultSubCode.Equals("000"))
                                    )
                                {
                                    return;
                                }
                                // result → extInfo → cardExtInfo → crmMemberInfo are each JSON
                                // strings parsed in turn. A missing piece makes Parse or GetValue
                                // throw, and the catch below reports the failure.
                                jsonObject = jsonObject.GetValue("result")?.Value<JObject>();
                                var subMessage = jsonObject.GetValue("subMessage")?.Value<String>();
                                var extInfoStr = jsonObject.GetValue("extInfo")?.ToString();
                                var jsonObject1 = JObject.Parse(extInfoStr);
                                var cardExtInfoStr = jsonObject1.GetValue("cardExtInfo")?.ToString();
                                var jsonObject2 = JObject.Parse(cardExtInfoStr);
                                var crmMemberInfo = jsonObject2.GetValue("crmMemberInfo")?.ToString();
                                var jsonObject3 = JObject.Parse(crmMemberInfo);
                                var externalCardNo = jsonObject3.GetValue("externalCardNo")?.ToString();
                                // An empty external card number counts as a failure, and
                                // subMessage is appended to the message.
                                if (!externalCardNo.NotEmpty()) throw new Exception(" 登录失败，" + subMessage);
                                action(true, subMessage, externalCardNo);
                            }
                            catch (Exception e)
                            {
                                // On failure the message is logged, shown on the secondary screen
                                // as a toast, and passed to action with an empty id.
                                msg = e.Message;
                                LogHelper.Warn("会员刷脸登录失败：" + msg);
                                toast(msg);
                                action(false, msg, "");
                            }
                        });
            }
            else
            {

                // merchantInfo always carries shop_id and intent. pid and appId are added only
                // when LocalData holds non-empty values, and the whole object is sent as a string.
                var forLogin = intent.Equals("login");
                var jo = new JObject();
                JObject merchantInfo = new JObject();
                var ali_mch_id = LocalData.Get("ALI_MCH_ID", "");
                if (!string.IsNullOrEmpty(ali_mch_id))
                {
                    merchantInfo.Add("pid", ali_mch_id);
                }
                merchantInfo.Add("shop_id", ShopConfigUtils.Get().GetShop().id);
                merchantInfo.Add("intent", intent);
                var auth_app_id = LocalData.Get("AUTH_APP_ID", "");
                if (!string.IsNullOrEmpty(auth_app_id))
                {
                    merchantInfo.Add("appId", auth_app_id);
                }
                jo.Add("merchantInfo", merchantInfo.ToString());
                b2c(PAGE_OPEN_BUSINESS_CARD, "show", jo, null,
                (int code, string subCode, string msg, string resultStr) =>
                    {
                        try
                        {

                            String message = "会员登录失败\n请联系收银员重试";
                            if (code != 1000)
                            {
                                throw new Exception(message);
                            }
                            var jsonObject = Ride.util.JsonUtils.FromJson<JObject>(resultStr);
                            var resultSubCode = jsonObject.GetValue("subCode")?.Value<string>();
                            // The subcodes Z6016 and Z6002 return silently without calling action;
                            // every other subcode goes on to the result check.
                            if (!string.IsNullOrEmpty(resultSubCode)
                                 && (resultSubCode.Equals("Z6016") || resultSubCode.Equals("Z6002"))
                                )
                            {
                                return;
                            }
                            jsonObject = jsonObject.GetValue("result")?.Value<JObject>();

                            // Only a result code of 1000 or 10000 counts as success. A missing
                            // result or code gives null, which fails.
                            int? resultCode = jsonObject?.GetValue("code")?.Value<int>();
                            bool isSucc = resultCode switch
                            {
                                1000 or 10000 => true,
                                _ => false,
                            };
                            if (!isSucc)
                            {
                                throw new Exception(jsonObject?.GetValue("subMessage")?.ToString() ?? message);
                            }

                            var extInfoStr = jsonObject.GetValue("extInfo")?.ToString();
                            var jsonObject1 = JObject.Parse(extInfoStr);
                            // The reply must mark the user as a member; if the flag is missing or
                            // false, login fails.
                            var isMember = jsonObject1.GetValue("member")?.Value<bool>();
                            if (!(isMember ?? false))
                            {
                                throw new Exception(message);
                            }
                            var jsonObject2 = JObject.Parse(jsonObject1.GetValue("memberInfo")?.ToString() ?? string.Empty);
                            // The returned id comes from "vip_no", or from "buyer_id" when intent
                            // is "bind".
                            var extKey = "vip_no";
                            if (intent.Equals("bind"))
                            {
                                extKey = "buyer_id";
                            }
                            var ext = jsonObject2.GetValue(extKey)?.ToString();
                            var loginType = jsonObject1.GetValue("loginType")?.ToString();
                            // MEMBER_LOGIN shows a toast only when the intent is login.
                            // MEMBER_OPEN_CARD always shows one. Any other login type is a
                            // failure.
                            switch (loginType)
                            {
                                case "MEMBER_LOGIN":
                                    var login_succ = "";
                                    if (forLogin)
                                    {
                                        login_succ = "会员登录成功";
                                        toast(login_succ);
                                    }
                                    else
                                    {
                                        login_succ = "会员绑定成功";
                                    }
                                    action(true, login_succ, ext);
                                    break;
                                case "MEMBER_OPEN_CARD":
                                    toast("会员开卡成功");
                                    action(true, "会员开卡成功", ext);
                                    return;
                                default:
                                    throw new Exception(message);
                            }
                        }
                        catch (Exception e)
                        {
                            msg = e.Message;
                            LogHelper.Warn("会员刷脸登录失败：" + msg);
                            toast(msg);
                            action(false, msg, "");
                        }
                    }
                );

            }
        }


        /// <summary>
        /// Takes the name of the last pay entry whose type is "支付". If there is none, the method
        /// name is empty and the trade source becomes "Other".
        /// </summary>
        public void reportTradeCall(Order order, List<PayMethod> payMethodList)
        {
            if (!Enable())
                return;
            var payMethod = "";
            foreach (var pm in payMethodList)
            {
                if (pm.type.Equals("支付"))
                {
                    payMethod = pm.name;
                }
            }
            reportTradeCall(order, payMethod);
        }
        public void reportTradeCall(Order order, String payMethod)
        {
            if (!Enable())
                return;
            // The face-verify page is closed before the trade is reported, so it does not stay
            // over the pay pages.
            cancelFacePay();
            var no = order.getNo();

            JObject joOrder = formatOrderData(TRADE_CALL, order);



            // The trade source is Barcode when a barcode was cached for this order or the method
            // is "刷码支付", AlipayFace for "刷脸支付", and Other otherwise.
            bool isBarCode = mapNoBarcode.ContainsKey(no);
            String tradeSource = "Other";
            if (isBarCode || payMethod.Equals("刷码支付"))
            {
                tradeSource = "Barcode";
            }
            else if (payMethod.Equals("刷脸支付"))
            {
                tradeSource = "AlipayFace";
            }
            joOrder.Add("tradeSource", tradeSource);

            // The trade number is the shop id, an underscore and a timestamp, e.g. shop 12 gives
            // "12_" followed by the timestamp. It replaces the number formatOrderData stored just
            // above.
            String tradeNo = ShopConfigUtils.Get().GetShop().id + "_" + DateUtils.getTimeStamp().ToString();

            // Both values are cached so that reportTradeFail and reportPayResult can echo them for
            // this order.
            mapNoTradeNo.Put(no, tradeNo);
            mapNoPayment.Put(no, tradeSource);
            // Face and cached-barcode trades skip the pay-call page; only other trades call
            // notifyCallPay.
            if (payMethod.Equals("刷脸支付") | isBarCode)
            {
                return;
            }
            notifyCallPay(tradeNo, tradeSource);
        }

        /// <summary>
        /// Closes face verification, then shows the pay result built from the order's pay list.
        /// </summary>
        public void reportTradeSuc(Order order)
        {
            if (!Enable())
                return;
            cancelFacePay();
            reportPayResult(order);
        }

        /// <summary>
        /// Shows a failure result with payStatus 2 and the given message. tradeNo and paymentType
        /// are added only when this order has cached values.
        /// </summary>
        public void reportTradeFail(Order order, string errMsg)
        {
            if (!Enable())
                return;
            cancelFacePay();
            JObject joPayTrade = new JObject {
                    { "payStatus" , 2 },
                    { "subMsg" , errMsg}
            };
            var no = order.getNo();
            if (mapNoTradeNo.ContainsKey(no))
            {
                var tradeNo = mapNoTradeNo.Get(no);
                joPayTrade.Add("tradeNo", tradeNo);
            }

            JObject joMain = new JObject
            {
                {"payTrade",joPayTrade }
            };
            if (mapNoPayment.ContainsKey(no))
            {
                var p = mapNoPayment.Get(no);
                joMain.Add("paymentType", p);
            }

            b2c(PAGE_PAY_RESULT, joMain);
        }

        /// <summary>
        /// Shows the pay result page in its waiting state: payStatus 1, with loading on and a
        /// timeout of 20. payTrade and config are embedded as JSON strings.
        /// </summary>
        private void notifyCallPay(String tradeNo, string tradeSource)
        {
            if (!Enable())
                return;
            JObject joPayTrade = new JObject {
                    { "tradeNo" , tradeNo },
                    { "dynamicIdType" , "pos_pay"},
                    { "openApiAppid" , appId},
                    { "payStatus" , 1}
            };

            JObject joConfig = new JObject();
            bool isShowPosDefaultPayResult = true;
            bool isOpenLoading = true;
            joConfig.Add("isShowPosDefaultPayResult", isShowPosDefaultPayResult);
            joConfig.Add("isOpenLoading", isOpenLoading);
            joConfig.Add("timeout", 20);

            JObject joMain = new JObject {
                    { "payTrade", joPayTrade.ToString() },
                    { "config", joConfig.ToString() },
                    { "paymentType", tradeSource }
            };
            b2c(PAGE_PAY_RESULT, joMain);
        }

        /// <summary>
        /// Builds the trade payload for a status, with amounts run through parse2fen. For
        /// TRADE_CALL it also caches a new trade number for the order.
        /// </summary>
        public JObject formatOrderData(int tradeStatus, Order order)
        {
            String no = order.getNo();
            var totalPrice = order.getTotalPrice();
            JObject joOrder = new JObject {
                    {"tradeStatus" ,tradeStatus},
                    {"orderNo" ,no }
            };

            // A trade number is built on every call but stored only for TRADE_CALL.
            String tradeNo = ShopConfigUtils.Get().GetShop().id + "_" + DateUtils.getTimeStamp().ToString();
            if (TRADE_CALL == tradeStatus)
            {
                mapNoTradeNo.Put(no, tradeNo);
            }

            // The face token is attached only for TRADE_REPORT, and only when face verification
            // cached one for this order.
            if (tradeStatus == TRADE_REPORT && mapNoFToken.ContainsKey(no))
            {
                var mapNoFToken = this.mapNoFToken.Get(no);
                joOrder.Add("ftoken", mapNoFToken);
            }

            String tradeId = DateUtils.getTimeStamp().ToString() ?? "";
            joOrder.Add("tradeId", tradeId);
            float amount = 0;
            // TRADE_SUC reports the amount paid by the pay methods; every other status reports the
            // products' real price.
            if (tradeStatus == QtUtils.TRADE_SUC)
            {
                amount = order.getPayTypePrice();
            }
            else
            {
                amount = order.getProRealPrice();
            }
            joOrder.Add("amount", DecimalUtils.parse2fen(amount));
            joOrder.Add("totalAmount", DecimalUtils.parse2fen(totalPrice));
            var disPrice = order.getDiscountsPrice();
            // discountAmount and changeAmount are added only when their values are above zero; the
            // change is also logged when Debug.debug is set.
            if (disPrice > 0)
            {
                joOrder.Add("discountAmount", DecimalUtils.parse2fen(disPrice));
            }

            if (order.change_price > 0)
            {
                var changeAmount = DecimalUtils.parse2fen(order.change_price);
                if (Debug.debug)
                {
                    LogHelper.Info("qtChange：" + changeAmount.ToString());
                }
                joOrder.Add("changeAmount", changeAmount);
            }

            // Only successful trades carry the finish time, the pay methods, the leading payment
            // name and member data.
            if (tradeStatus == TRADE_SUC)
            {
                joOrder.Add("finishTime", order.finish_time);
                var payMthList = new JsonArray();
                foreach (var payWay in order.pay_list)
                {
                    var joPayMth = new JObject();
                    var payMthName = payWay.name;
                    joPayMth.Add("name", payMthName);
                    joPayMth.Add("type", payWay.type);
                    joPayMth.Add("amount", DecimalUtils.parse2fen(payWay.price));
                    payMthList.Add(joPayMth);
                }
                // Entries sort by rank: Alipay or WeChat -10, a discount 10, others 0. The name of
                // the first entry after sorting becomes "payment".
                int Rank(object o)
                {
                    if (((JObject)o).GetValue("type")?.ToString() == "优惠")
                        return 10;
                    var address = ((JObject)o).GetValue("name")?.ToString();
                    if (address != null && (address.Equals("支付宝支付") || address.Equals("微信支付")))
                        return -10;
                    return 0;
                }
                payMthList.Sort((object o, object o1) => Rank(o) - Rank(o1));
                // The payment name comes from the top-ranked entry. If the list holds only
                // discount entries, a discount's name is used.
                if (payMthList.Count > 0)
                {
                    joOrder.Add("payment", ((JObject)payMthList[0]).GetValue("name")?.ToString());
                }

                var member = order.member;
                if (member != null)
                {
                    var joMember = new JObject
                    {
                        {"name", member.name},
                        {"no", member.getCardNo() },
                        {"balance", DecimalUtils.parse2fen(member.wallet) },
                        {"bonus", member.bonus },
                    };
                    joOrder.Add("member", joMember);
                }
            }
            return joOrder;
        }

        /// <summary>
        /// Looks up the cached trade number by order number. What a missing key returns depends on
        /// CacheMap.Get.
        /// </summary>
        public String getTradeNoPayOrderNo(String no)
        {
            return mapNoTradeNo.Get(no);
        }

        /// <summary>
        /// Shows the final pay result. Discount entries are listed with a currency sign, and the
        /// barcode is the last non-empty auth_code among the "支付" entries.
        /// </summary>
        public void reportPayResult(Order order)
        {
            if (!Enable())
                return;
            var no = order.getNo();
            JsonArray discountList = new JsonArray();
            String barCode = "";
            List<PayMethod> payMethods = order.pay_list;
            foreach (PayMethod pmethod in payMethods)
            {
                var pmethodType = pmethod.type;//优惠 支付
                switch (pmethodType)
                {
                    case "优惠":
                        JObject joDisCount = new JObject {
                                        { "amount" , "￥" + DecimalUtils.Format(pmethod.price)},
                                        { "name", pmethod.name}
                        };
                        discountList.Add(joDisCount);
                        break;
                    case "支付":
                        if (!string.IsNullOrEmpty(pmethod.auth_code))
                        {
                            barCode = pmethod.auth_code;
                        }
                        break;
                }
            }
            // Unlike the discount entries, these amounts carry no currency sign.
            JObject joPayinfo = new JObject{
                { "totalAmount" , DecimalUtils.Format(order.getTotalPrice())},
                { "actualAmount", DecimalUtils.Format(order.getPayTypePrice())},
            };
            if (order.change_price > 0)
            {
                joPayinfo.Add("changeAmount", DecimalUtils.Format(order.change_price));
            }

            joPayinfo.Add("payChannel", "pos_offline");
            if (discountList.Count > 0)
                joPayinfo.Add("discountList", new JArray(discountList));

            JObject joConfig = new JObject
            {
                { "isShowPosDefaultPayResult" , true}
            };

            // The cached source decides payType: Barcode gives "bar_code" and no cached source
            // gives "Other". An AlipayFace trade returns here without showing anything. The
            // timeout sent stays 10 on every path that continues.
            int joConfigTimeout = 10;
            String tradeSource = mapNoPayment.Get(no);
            String mqPayType = "Other";
            if (mapNoPayment.ContainsKey(no))
            {
                switch (tradeSource)
                {
                    case "Barcode":
                        joConfigTimeout = 10;
                        mqPayType = "bar_code";
                        break;
                    case "AlipayFace":
                        mqPayType = "face";
                        return;
                }
            }
            joPayinfo.Add("payType", mqPayType);
            joConfig.Add("timeout", joConfigTimeout);

            // payStatus 0 with "business_pay" is the finished state, in contrast to the 1 used by
            // notifyCallPay and the 2 used by reportTradeFail.
            JObject payTrade = new JObject
            {
                { "payStatus" , 0 },
                { "dynamicIdType" , "business_pay"}
            };

            if (mapNoTradeNo.ContainsKey(no))
            {
                var tradeNo = mapNoTradeNo.Get(no);
                payTrade.Add("tradeNo", tradeNo);
            }

            // transactionId and ftoken are added only when the order number is non-empty and face
            // pay cached them for it.
            if (!String.IsNullOrEmpty(no))
            {
                if (mapTransActionId.ContainsKey(no))
                {
                    joPayinfo.Add("transactionId", mapTransActionId.Get(no));
                }
                if (mapNoFToken.ContainsKey(no))
                {
                    joPayinfo.Add("ftoken", mapNoFToken.Get(no));
                }
            }
            if (!String.IsNullOrEmpty(barCode))
            {
                joPayinfo.Add("bar_code", barCode);
            }

            // payTrade is nested as an object, while config and payInfo are embedded as JSON
            // strings.
            JObject joMain = new JObject {
                    { "payTrade", payTrade },
                    { "config", joConfig.ToString() },
                    { "payInfo", joPayinfo.ToString() }
            };
            if (mapNoPayment.ContainsKey(no))
            {
                joMain.Add("paymentType", tradeSource);
            }
            b2c(PAGE_PAY_RESULT, "show", joMain, null, (int code, string subCode, string msg, string result) =>
            {

            }
                );
        }

        /// <summary>
        /// Shows msg on the secondary screen for 3000 through the toast page.
        /// </summary>
        public void toast(string msg)
        {
            if (!Enable())
                return;
            JObject jsonObject = new JObject {
                    { "message" , msg },
                    { "duration" , 3000}
            };
            b2c(PAGE_TOAST, "show", jsonObject);
        }

        /// <summary>
        /// True only for the exact subcode "SCAN_BAR_CODE"; a null or empty subcode gives false.
        /// </summary>
        private Boolean isScanBarcode(String subCode)
        {
            return !string.IsNullOrEmpty(subCode) && subCode.Equals("SCAN_BAR_CODE");
        }

        /// <summary>
        /// Z6002 and Z6003 count as a user cancel; callFaceLogin also treats Z6002 as a silent
        /// stop.
        /// </summary>
        private Boolean IsCancel(String subCode)
        {
            return !string.IsNullOrEmpty(subCode) && (subCode.Equals("Z6002") || subCode.Equals("Z6003"));
        }



        /// <summary>
        /// Has no Enable check of its own; pop performs it.
        /// </summary>
        public void cancelFacePay()
        {
            pop(PAGE_FACE_VERIFY);
        }

        /// <summary>
        /// Sends the envelope with operateType "pop" and no params, using the same service-code
        /// lookup as b2c.
        /// </summary>
        public void pop(String page)
        {
            if (!Enable())
                return;
            var param = "";
            JObject jo = new JObject {
                {"bpaasExecutor", "dragonfly"},
                {"bpaasSign", "YOUR_BPAAS_SIGN" },
                {"page", page},
                {"operateType", "pop"}
            };
            param = jo.ToString();
            String serviceCode = "BPaaSTemplatePosV1";
            if (mServiceCodeMap.ContainsKey(page))
            {
                serviceCode = mServiceCodeMap.Get(page);
            }

            try
            {
                AbcpStartService(appId, serviceCode, param, null, null);
            }
            catch (Exception e)
            {
                LogHelper.Warn("qtUtilsExp", e);
            }
        }


        /// <summary>
        /// Both the device setting and a successful init are required; every page method checks
        /// this first.
        /// </summary>
        public static bool Enable()
        {
            return GlobalSetting.Get().DeviceSetting.QtViceEnable && mIsInitOk;
        }

        /// <summary>
        /// Returns the empty string until the post-init callback has stored a value.
        /// </summary>
        public string GetBizTid()
        {
            return mBizTid;
        }
    }
}
