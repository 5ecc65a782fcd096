/*
 * Shows a paged stock list, filtered by a category picked in lvCateGory and an optional barcode
 * typed into crlSearch from the physical keyboard, the on-screen FullKeyboard or the Back hotkey.
 * Every path ends in QueryProListByCateId, which posts page, page size, category and barcode and,
 * on success, fills lvProductList and the page labels from the reply. CateId, SearchKey, NowPage
 * and TotalPage carry the current query between calls so the paging buttons can repeat it, and
 * IsSearching keeps paging and category clicks from starting a second request. AfterInit relies on
 * InitData having created the lists it fills.
 */
using HandyControl.Controls;
using Ride.module;
using Ride.module.hotkey;
using Ride.module.product.model;
using Ride.module.runnable;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Ride.view.dialog;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Ride.view.window
{
	/// <summary>
	/// 库存查询
	/// </summary>
	public partial class StockInquiryDialog : BaseDialog
	{
		/// <summary>
		/// Category entries bound to lvCateGory; AfterInit puts an entry with an empty id first, so
		/// choosing it sends an empty cate_id.
		/// </summary>
		private List<ProGeneralities> _MProGeneralitiesTypeNameList;
		private List<Product> mProductList;


		public StockInquiryDialog(System.Windows.Window owner) : base(owner)
		{
			this.InitializeComponent();
		} 

		/// <summary>
		/// Both counters are overwritten with last_page and current_page from each successful
		/// reply, so the server's values win over local changes.
		/// </summary>
		int TotalPage = 1;
		int NowPage = 1;
		String CateId = "";
		/// <summary>
		/// Barcode keyword of the last query, so paging stays on the list that was shown.
		/// </summary>
		String SearchKey = "";
		/// <summary>
		/// Set when a request starts and cleared by either callback; while true, page buttons and
		/// category clicks are ignored.
		/// </summary>
		bool IsSearching = false;

		protected override void InitData()
		{
			Map<Key, Action> map = new Map<Key, Action>();
			map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
			map.Put(Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE);
			HotKeyManager.Get().Register(this, map);

			mProductList = new List<Product>();
			_MProGeneralitiesTypeNameList = new List<ProGeneralities>();
		}

		public  override void InitView()
		{
			crlSearch.TextChanged += (sender, args) =>
			{
				String keyword = crlSearch.Text;
				// The text is read before scheduling, so the task uses the keyword as it was at
				// this change; with an empty box the task returns without querying, leaving the
				// last list on screen. Searches always restart at page 1 in the current category.
				TaskManager.CoverTask(() =>
				{
					if (String.IsNullOrEmpty(keyword)) return;
					QueryProListByCateId(CateId, 1, keyword);
				}, 500, "StockQuery");

				args.Handled = true;
			};

			crlSearch.PreviewMouseLeftButtonUp += (sender, args) =>
			{
				// Each click toggles the on-screen keyboard, opening it on ButtonGrid2 with
				// ButtonGrid1 hidden.
				if (FullKeyboard.Visibility != Visibility.Visible)
				{
					FullKeyboard.ButtonGrid1.Visibility = Visibility.Collapsed;
					FullKeyboard.ButtonGrid2.Visibility = Visibility.Visible;
					FullKeyboard.Visibility = Visibility.Visible;
				}
				else
				{
					FullKeyboard.Visibility = Visibility.Collapsed;
				}
				
			
				args.Handled = true;
			};



			FullKeyboard.ActionFun = s =>
			{
				switch (s)
				{
					case "退格":
						BackSpace();
						break;
					case "确定":
						
						break;
					case "清空":
						crlSearch.Clear();
						break;
					case "收起":
						FullKeyboard.Visibility = Visibility.Collapsed;
						break;
				}
				lvProductList.Focus();
			};

			FullKeyboard.ActionInput  = s =>
			{
				crlSearch.AppendText(s);
				lvProductList.Focus();
			};

			ViewOnClick.OnClickDown(crlBack, (sender, args) =>
			{
				Close();
				args.Handled = true;
			});

			btLastPage.Click += (sender, args) =>
			{
				if (NowPage <= 1) return;
				if (IsSearching) return;
				// The counter moves and the labels refresh before the reply arrives; the reply
				// then resets NowPage to the page the server actually returned.
				NowPage--;
				QueryProListByCateId(CateId, NowPage, SearchKey);
				RefreshUI();
				args.Handled = true;
			};

			btNextPage.Click += (sender, args) =>
			{
				if (NowPage == TotalPage) return;
				if (IsSearching) return;
				NowPage++;
				QueryProListByCateId(CateId, NowPage, SearchKey);
				RefreshUI();
				args.Handled = true;
			};

			lvCateGory.PreviewMouseLeftButtonUp += (sender, args) =>
			{
				ListBoxItem item = ItemsControl.ContainerFromElement(lvCateGory, args.OriginalSource as DependencyObject) as ListBoxItem;
				if (item == null) return;
				if (IsSearching) return;
				item.IsSelected = true;
				ProGeneralities generalities = item.DataContext as ProGeneralities;
				if (generalities == null) return;

				CateId = generalities.id;
				NowPage = 1;
				// No barcode is passed, so SearchKey becomes empty and later paging in this
				// category ignores any text still in the search box.
				QueryProListByCateId(CateId, NowPage);

				args.Handled = true;
			};
		}

		 protected override void AfterInit()
		 {
			_MProGeneralitiesTypeNameList.AddRange(ShopConfigUtils.Get().GetProGeneralitiesList());
			// Inserted at index 0 after the shop's categories so it is listed first and
			// preselected; its empty id matches the default cateId of the first query below.
			_MProGeneralitiesTypeNameList.Insert(0, new ProGeneralities()
			{
				id = "",
				category_name = "全部",
				code ="",
				child = new List<Cate>()
			});
			lvCateGory.ItemsSource = _MProGeneralitiesTypeNameList;
			lvCateGory.SelectedIndex = 0;
			lvCateGory.Items.Refresh();

			QueryProListByCateId();
		}



		/// <summary>
		/// Drops the last character: "abc" becomes "ab", "a" clears the box, and an empty box is
		/// left as is. Each change raises TextChanged, which schedules a new search unless the box
		/// ends up empty.
		/// </summary>
		public void BackSpace()
		{
			
			

					var text = crlSearch.Text;
					var value = text.Length;
					switch (value) 
					{
						case > 1:
							crlSearch.Text = text.Substring(0, value - 1);
							break;
						case 1:
							crlSearch.Clear();
							break;
					}
			
			
		}





		#region 键盘输入


		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			base.OnPreviewTextInput(e);
			var input = e.Text;


			// All typed text goes to the search box, wherever focus is, and is marked handled so
			// it is not routed further.
			crlSearch.AppendText(input);
						e.Handled = true;
		}

		
		#endregion


		public void QueryProListByCateId(String cateId = "", int page = 1, String bar_code = "")
		{
			// SearchKey keeps the keyword before carriage returns are stripped below, so paging
			// resends the same text.
			IsSearching = true;
			SearchKey = bar_code;
			ParamsMap pm = new ParamsMap();
			pm.Put("_page", page);
			pm.Put("_page_size", "20");
			pm.Put("cate_id", cateId);
			if (bar_code.NotEmpty())
			{
				bar_code = bar_code.Replace("\r","");
				pm.Put("bar_code", bar_code);
			}
			HttpRequester.Post<StockInquiryResult>(ApiClient.GET_STOCKLIST, pm, (data) =>
			{
				// A reply can arrive after the dialog has closed; it is dropped then so the closed
				// window's controls are not touched.
				if (isClosed)
				{
					return;
				}
				if (data.IsSucceed())
				{
					TotalPage = data.result.list.last_page;
					NowPage = data.result.list.current_page;

					mProductList = data.result.list.data;
					lvProductList.ItemsSource = mProductList;
													lvProductList.Items.Refresh();
					RefreshUI();
				
				}
				else
				{
					// On a failed result the message is shown as a toast and the previous list
					// stays; the second callback only clears IsSearching.
					ToastWaring(data.getErrMsg());
				}
				IsSearching = false;

			}, _ => IsSearching = false);

			
		}

		public void RefreshUI()
		{
			tbTotalPage.Text = $"总共: {TotalPage}页";
			tbNowPage.Text = $"当前: {NowPage}页";
		}

		#region 限制Growl组件到当前窗口

		/// <summary>
		/// 激活
		/// </summary>
		/// <param name="e"></param>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			// Growl notifications are pointed at GrowlPanel while this window is active and
			// released when it loses activation, so toasts appear inside this dialog.
			Growl.SetGrowlParent(GrowlPanel, true);
		}


		/// <summary>
		/// 非激活
		/// </summary>
		/// <param name="e"></param>
		protected override void OnDeactivated(EventArgs e)
		{
			base.OnDeactivated(e);
			Growl.SetGrowlParent(GrowlPanel, false);
		}
		#endregion
	}
}
