/*
 * Records cashier operations as OpLogModel entries in a local database and uploads them in
 * batches. Callers use the single instance from Get. Each helper builds a Chinese detail string
 * and passes it to put, which checks the shop's report switch and queues inserts on the task
 * manager's "sql" stack. A timer started in the constructor reads up to 500 op-log rows per tick,
 * posts them as JSON, and deletes exactly those rows on success. Some helpers also print audit
 * tickets when the shop config enables them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.hardware.printer;
using Ride.module.database.dbhelper;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.order.model.hanguporder;
using Ride.module.product.model;
using Ride.module.runnable;
using Ride.module.runnable.task.result;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.net;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Timer = System.Timers.Timer;

namespace Ride.util{
	public class Reporter{
		/// <summary>
		/// Upload period in milliseconds: 120000, which is two minutes. The constructor divides it
		/// by 8 when Debug.debug is set, giving 15000.
		/// </summary>
		private static int sIntervalUpload = 2*60*1000;

		public  const string TYPE_LOGIN = "登录成功";
		public  const string TYPE_CLEAR_ORDER = "整单清空";
		public const string TYPE_CANCEL_PAY = "取消收款";
		public const string TYPE_CANCEL_PAY_QUERY = "查单时手动取消";
		public const string TYPE_ORDER_DISCOUNT = "整单打折";
		public const string TYPE_ORDER_BARGAINING = "整单议价";
		private const string TYPE_PRO_DEL = "删除商品";
		private const string TYPE_PRO_EDIT = "编辑商品信息";
		private const string TYPE_PRO_MODIFY_NUM = "修改商品数量";
		private const string APPLY_For_OTHER_STAFF = "申请权限";
		private const string TYPE_PRO_MODIFY = "修改商品";
		private const string WITHDRAW_ORDER = "订单撤单";
		private const string SET_PRO_AS_GIFT = "设为赠品";
		private const string MANUALLY_AFFIRM = "手动确认移动支付";
		public const string TYPE_HANGUP_ORDER = "挂单";
		private const string TYPE_DEL_HANGUP_ORDER = "删除挂单";
		private const string TYPE_CLEAR_HANGUP_ORDER = "清空挂单";
		private const string TYPE_ORDER_REFUND = "商品退货";
		private const string TYPE_LOGOUT = "非交班退出";
		private const string TYPE_LOGOUT_HANDOVER = "交班退出";
		private const string TYPE_CASH_BALANCE = "备用金收支";
		public const string TYPE_OPEN_PRACTICE_MODE = "开启练习模式";
		private const string TYPE_OPEN_CASH_BOX_MANUAL = "非交易开钱箱";
		private const string TYPE_OPEN_CASH_BOX_BY_BARCODE_LESS_PRO = "无码商品开钱箱";

		public const string TYPE_MEMBER_LOGIN = "会员登录";
		public const string TYPE_MEMBER_LOGOUT = "会员登出";

		public const string TYPE_MEMBER_RECHARGE = "会员充值";

		public  const string TYPE_ORDER_PRO_ADD="商品加入购物车";

		public const string TYPE_PAY_ONCE="支付收款";
		public const string TYPE_ORDER_FINISH="结算完成";
		public const string TYPE_SCAN_BARCODE_PRO="扫商品码";
		public const string TYPE_SCAN_BARCODE_PAY="扫付款码";
		public const string TYPE_PAY_RESULT="移动支付结果查询";
		public const string TYPE_SCAN_OTHER="其他";

		public const string TYPE_WINDOW_EVENT = "窗口变化";
		public const string TYPE_TASK_EVENT = "任务事件";
		private static Reporter sInstance;

		private Timer mTimer;

		
		private static Reporter mInstance;
		public static Reporter Get(){
			return mInstance??(mInstance=new Reporter());
		}

		private bool mIsUploading;
		/// <summary>
		/// Upper bound on rows read per tick. One POST carries at most 500 entries, and any extra
		/// rows wait for later ticks.
		/// </summary>
		private int MAX_COMMIT_COUNT=500;
		private Reporter(){
			if (Debug.debug){
				// The static field is divided in place, so the period stays as intended only while
				// the constructor runs once through Get.
				sIntervalUpload /= 8;
			}
			initTimer();
		}

		private void initTimer(){
			// Stops any earlier timer before replacing it, so the replaced timer stops firing.
			mTimer?.Stop();
			mTimer = new Timer(sIntervalUpload);
			// System.Timers.Timer raises Elapsed on a thread-pool thread, so the synchronous POST
			// below does not block the UI thread.
			mTimer.Elapsed += (sender, args) =>{
			                                  try{
				                                  if (!ReportEnable()){
					                                  //未开启上报
					                                  return;
				                                  }

				                                  if (@global.Global.sOfflineMode){
					                                  //离线模式，不上报
					                                  return;
				                                  }

				                                  // A tick that finds mIsUploading set returns without
				                                  // starting another upload.
				                                  if (mIsUploading){
					                                  return;
				                                  }

				                                  mIsUploading = true;
				                                  // Reads at most MAX_COMMIT_COUNT rows. A null or
				                                  // empty result ends the tick without a request.
				                                  var opLogModels = dao()
					                                  .Query(MAX_COMMIT_COUNT);
				                                  if (!(opLogModels != null && opLogModels.Count > 0)){
					                                  //没数据，不提交
					                                  return;
				                                  }

				                                  var paras = new Map<string, string>();
				                                  // The whole batch is sent as one JSON string in the
				                                  // form field "data".
				                                  paras.Put("data", JsonUtils.ToJson(opLogModels));
				                                  var result =
					                                  HttpRequester.PostSync<BaseResult>(ApiClient.REPORT_OP_LOG, paras);
				                                  // Only the rows that were sent are deleted, so rows
				                                  // inserted during the POST stay for the next tick.
				                                  // On failure nothing is deleted, and the same rows
				                                  // are sent again later.
				                                  if (result.IsSucceed()){
					                                  //成功
					                                  dao().Delete(opLogModels);
				                                  }
			                                  }
			                                  catch (Exception ex){
				                                  // Any exception from the query, the serialization or
				                                  // the HTTP call is logged as a warning, and the
				                                  // stored rows are kept.
				                                  LogHelper.Warn("上报操作日志失败", ex);
			                                  }
			                                  finally{
				                                  mIsUploading = false;
			                                  }
		                                  };
			mTimer.Start();
		}

		private OpLogDao dao(){
			return DaoManager.Get().OpLogDao();
		}

		private OpDetailLogDao daoOpDetail(){
			return DaoManager.Get().OpDetailLogDao();
		}
		public  void put(string type, string detail){
			if (!ReportEnable()){
				//未开启操作日志上报
				return;
			}

			// Each entry is stamped with the current staff member from the shop config.
			var opLogModel = new OpLogModel(type, staff());
			opLogModel.setDetail(detail);
			put(opLogModel);
		}

		public  void put(string type){
			put(type, "");
		}


		public  void put(OpLogModel model){
			if (!ReportEnable()){
				//未开启操作日志上报
				return;
			}

			// The writes run as a queued task on the "sql" stack, not on the caller's thread. The
			// same model goes into both the op-log table, which the timer uploads, and the
			// op-detail table.
			TaskManager.Get().Add2Stack(new SimpleTask(() =>{
			                                           // Insert failures are swallowed, so a failed write
			                                           // drops the entry with no trace.
			                                           try{
				                                           dao().Insert(model);
				                                           daoOpDetail().Insert(model);
			                                           }
			                                           catch (Exception){
				                                           // ignored
			                                           }
		                                           }), "sql");
		}

		public  void putDetail(OpLogModel model){
			if (!ReportEnable()){
				//未开启操作日志上报
				return;
			}
			// Writes only to the op-detail table, so these entries are never read by the upload
			// timer, which queries the op-log table.
			TaskManager.Get().Add2Stack(new SimpleTask(() =>{
				                                           try{
					                                           daoOpDetail().Insert(model);
				                                           }
				                                           catch (Exception){
					                                           // ignored
				                                           }
			                                           }), "sql");
		}

		public  void delOrderPro(OrderPro pro){
			var logEnable = ReportEnable();
			bool printEnable = false;
			if (!logEnable && !printEnable){
				return;
			}
			var name = pro.Name;
			var unitName = pro.UnitName;
			var detail = "删除商品：" + name + "，数量：" + DecimalUtils.Format3(pro.Num)
			             + unitName + "。";
			var opLogModel = new OpLogModel(TYPE_PRO_DEL, staff());
			opLogModel.setDetail(detail);
			put(opLogModel);
		}

		public void memberLogin(string orderNo,Member member){
			var detail = "会员登录，会员卡号：" + member.getCardNo() + "，手机号：" + member?.tel;
			var opLogModel = new OpLogModel(TYPE_MEMBER_LOGIN, staff());
			opLogModel.setDetail(detail);

			put(opLogModel);
		}

		public void memberLogout(string orderNo,Member member){
			var detail = "会员登出，会员卡号：" + member.getCardNo() + "，手机号：" + member?.tel;
			var opLogModel = new OpLogModel(TYPE_MEMBER_LOGOUT, staff());
			opLogModel.setDetail(detail);
			put(opLogModel);
		}

		public void memberRecharge(string type, string detail){
			detail = "会员充值，支付方式：" + type + "，支付详情：" + detail;
			var opLogModel = new OpLogModel(TYPE_MEMBER_RECHARGE, staff());
			opLogModel.setDetail(detail);
			put(opLogModel);
		}

		public void orderRefund(string type, string detail){
			var opLogModel = new OpLogModel(TYPE_ORDER_REFUND, staff());
			opLogModel.setDetail(detail);
			put(opLogModel);
		}

		 public  void editProduct(Product pro, string detail){
			// This helper checks the switch before building its string. Most other helpers rely on
			// the check inside put.
			if (!ReportEnable()){
				//未开启操作日志上报
				return;
			}

			// For a product named 可乐 with bar code 123 and detail 改价, the stored detail becomes
			// 编辑商品信息【可乐-123】： 改价。
			detail = "编辑商品信息【" + pro.name + "-" + pro.bar_code + "】： " + detail + "。";
			
			var opLogModel = new OpLogModel(TYPE_PRO_EDIT, staff());
			opLogModel.setDetail(detail);
			put(opLogModel);
		}

		public  void modifyOrderProNum(OrderPro pro, float oldNum, float curNum){
			var name = pro.Name;
			var unitName = pro.UnitName;
			// Both quantities go through Format3 and are followed by the unit name, so the old and
			// new amounts read in the same unit.
			var detail = name + "，数量从" + format3(oldNum) + unitName + "修改为"
			             + format3(curNum) + unitName + "。";
			put(TYPE_PRO_MODIFY_NUM, detail);
		}

		public void ApplyForOtherStaff(string detail)
		{
			put(APPLY_For_OTHER_STAFF, detail);
		}

		public void WithdrawOrder(string detail)
		{
			put(WITHDRAW_ORDER, detail);
		}

		public void SetProAsGift(string detail)
		{
			put(SET_PRO_AS_GIFT, detail);
		}

		public void ManuallyAffirm(string detail)
		{
			put(MANUALLY_AFFIRM, detail);
		}

		public void TypeOrderBargining(string detail)
		{
			put(TYPE_ORDER_BARGAINING, detail);
		}

		public void TypeProEdit(string detail)
		{
			put(TYPE_PRO_EDIT, detail);
		}

		public void editOrderPro(OrderPro pro){
			var name = pro.Name;
			var detail = "修改商品：" + name + "，数量：" + format3(pro.Num)
			             + "，小计：" + format(pro.GetRealPrice()) + "。";
			put(TYPE_PRO_MODIFY, detail);
		}

		public  void clearOrder(Order order){
			var logEnable = ReportEnable();
			// The audit-ticket switch alone is enough to continue past this point. If reporting is
			// off, the ticket still prints, but put discards the log entry.
			var printEnable = ShopConfigUtils.Get()
			                                 .PrintAudTicket();
			if (!logEnable && !printEnable){
				return;
			}

			Member member = null;
			if (order.member != null){
				member = order.member;
			}


			float price = 0;
			var proNames = "";
			// Iterates over a copy of pro_list, so the total, the name list and the printed ticket
			// all come from one snapshot.
			var pros = new List<OrderPro>(order.pro_list);

			// Sums GetRealPrice and joins names with a full-width comma. Products A at 3 and B at
			// 2.5 give a total of 5.5 and the list A，B.
			foreach (var pro in pros){
				price += pro.GetRealPrice();
				proNames = proNames + (TextUtils.isEmpty(proNames) ? "" : "，") + pro.Name;
			}

			// A member's name is put in front of the product list only when it is non-empty.
			if (member != null && member.name.Length > 0){
				proNames = "会员:" + member.name + "，" + proNames;
			}

			var detail = "订单信息：金额：" + DecimalUtils.Format(price) + "，" + proNames;
			var opLogModel = new OpLogModel(TYPE_CLEAR_ORDER, staff());
			opLogModel.setDetail(detail);

			// The ticket is printed before the log entry is queued.
			if (printEnable){
				PrintManager.PrintClearOrderDataTicket(pros);
			}

			put(opLogModel);
		}

		public  void logout(){
			put(TYPE_LOGOUT);
		}

		public  void handoverAndLogout(){
			put(TYPE_LOGOUT_HANDOVER);
		}


		 public  void discountForOrder(float discountRate){
			put(TYPE_ORDER_DISCOUNT, "整单折扣：" + format(discountRate));
		}

		public  void delHangupOrder(HangupOrder order){
			var detail = "删除挂起单，金额：" + DecimalUtils.Format(order.price)
			             + "，" + order.name;
			// The whole hang-up order is serialized as JSON into the detail, so the log keeps its
			// contents after the order is deleted.
			detail = detail + "挂单详情：" + JsonUtils.ToJson(order);

			var opLogModel = new OpLogModel(TYPE_DEL_HANGUP_ORDER, staff(), detail);

            // The audit ticket is printed with the label 挂单删除, independent of the report switch.
            if (ShopConfigUtils.Get().PrintAudTicket())
				PrintManager.PrintHangingDataTicket(order,"挂单删除");
			put(opLogModel);
		}

		public  void clearHangupOrder(Map<string, HangupOrder> hangupOrderMap){
			var detail = "清空挂单,挂单数量："+hangupOrderMap.Count.ToString();
			detail = detail +"全部挂单详情:"+ JsonUtils.ToJson(hangupOrderMap);
			var opLogModel = new OpLogModel(TYPE_CLEAR_HANGUP_ORDER, staff(), detail);

			if (ShopConfigUtils.Get().PrintAudTicket()){
				// One audit ticket is printed for each hang-up order in the map, all labeled 挂单清空.
				var listHoPending = hangupOrderMap.Values.ToList();
				foreach (HangupOrder t in listHoPending){
					PrintManager.PrintHangingDataTicket(t, "挂单清空");
				}
			}

			put(opLogModel);

        }

		public void cancelPay(float totalPrice){
			var detail = "从支付界面返回，订单总额：" + format(totalPrice);
			put(TYPE_CANCEL_PAY, detail);
		}

		public  void openCashBoxManual(){
			openCashBoxManual("手动开钱箱");
		}

		public void openCashBoxManual(string detail){
			put(TYPE_OPEN_CASH_BOX_MANUAL, detail);
		}

		/// <summary>
		/// Any exception while reading the shop config counts as disabled, so callers never see a
		/// failure from this check.
		/// </summary>
		private bool ReportEnable(){
			try{
				return ShopConfigUtils.Get()
				                      .ReportOpLog();
			}
			catch (Exception){
				return false;
			}
		}

		private Staff staff(){
			return ShopConfigUtils.Get()
			                      .GetCurStaff();
		}

		private string format3(float v){
			return DecimalUtils.Format3(v);
		}

		private string format(float v){
			return DecimalUtils.Format(v);
		}

		public  void cancelPayQuery(string no, float price){
			// The order number and the formatted amount are put into the detail of the
			// query-cancel entry.
			var detail = "移动付款时手动取消查询，订单号：" + no + "，金额：" + DecimalUtils.Format(price);
			put(TYPE_CANCEL_PAY_QUERY, detail);
		}
	}
}
