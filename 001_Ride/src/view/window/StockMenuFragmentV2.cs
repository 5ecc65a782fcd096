/*
 * Presents a full-screen stock menu whose side list names seven functions; picking one swaps the
 * matching page into crlContainer. GetFragmentByTag records the chosen name in functionName and
 * ReplaceFragment keeps the shown page in mCurFragment, and typed text plus the Back and Return
 * hotkeys are routed through those two fields to the current page's Append, BackSpace and OnEnter.
 * The menu names must be identical across InitData, GetFragmentByTag and the three routing
 * switches, because a matched name is cast to the page type that switch expects.
 */
using Ride.module;
using Ride.module.hotkey;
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
	/// 库存
	/// </summary>
	public partial class StockMenuFragmentV2 : BaseDialog
	{
		/// <summary>
		/// The page currently inside crlContainer; its runtime type has to match functionName for
		/// the casts in the routing methods to succeed.
		/// </summary>
		private UIElement mCurFragment;
		/// <summary>
		/// Pages stored by menu name once they are built.
		/// </summary>
		private Map<string, UIElement> mMapFragment;
		private List<SideMenuDataSoure> mSideMenuDataSoure;


		public StockMenuFragmentV2(Window window) : base(window)
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Starts at the first menu name because InitView shows that page first; the key routing
		/// reads it to choose the cast.
		/// </summary>
		private String functionName = "库存查询";

		protected override void InitData()
		{
			Map<Key, Action> map = new Map<Key, Action>();
			map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
			map.Put(Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE);

			// Back and Return are forwarded to the current page rather than handled here, while
			// Escape closes the dialog.
			map.Put(Key.Return, OnEnter, KeyAlreadyExistAction.REPLACE);

			HotKeyManager.Get().Register(this, map);

			mMapFragment = new Map<string, UIElement>();

			// 侧边菜单初始化
			mSideMenuDataSoure = new List<SideMenuDataSoure>()
			{
				new SideMenuDataSoure("库存查询"),
				new SideMenuDataSoure("库存预警"),
				new SideMenuDataSoure("过期预警"),
				new SideMenuDataSoure("批量入库"),
				new SideMenuDataSoure("库存调整"),
				new SideMenuDataSoure("批量盘点"),
				new SideMenuDataSoure("库存记录"),
			};

			lvSideMenuItem.ItemsSource = mSideMenuDataSoure;
		}


		public override void InitView()
		{
			 FullScreen();

			ViewOnClick.OnClickDown(crlBack, (sender, args) =>
			{
				Close();
				args.Handled = true;
			});

			// Setting SelectedIndex only highlights the first row; the page itself is loaded by
			// the explicit ReplaceFragment call, since OnClickSelectMenu reacts to mouse clicks,
			// not selection changes.
			lvSideMenuItem.SelectedIndex = 0;
			ReplaceFragment(mSideMenuDataSoure[0].name);
		}



		// 侧边菜单点击
		private void OnClickSelectMenu(object sender, MouseButtonEventArgs e)
		{
			// Finds the ListBoxItem under the click; a click on empty list space yields null and
			// does nothing.
			ListBoxItem item = ItemsControl.ContainerFromElement(lvSideMenuItem, e.OriginalSource as DependencyObject) as ListBoxItem;
			if (item == null) return;

			SideMenuDataSoure dish = item.DataContext as SideMenuDataSoure;
			if (dish != null)
			{
				ReplaceFragment(dish.name);
			}
			e.Handled = true;
		}

		private void ReplaceFragment(string tag)
		{
			// The old page is removed before the new one is added, so the container holds at most
			// one page from this dialog; a null result leaves it without one.
			if (mCurFragment != null)
				crlContainer.Children.Remove(mCurFragment);
			mCurFragment = GetFragmentByTag(tag);
			if (mCurFragment != null)
				crlContainer.Children.Add(mCurFragment);
		}

		// 根据菜单名获取页面
		private UIElement GetFragmentByTag(string tag)
		{
			// Set before the page is looked up, so key routing follows the last requested name
			// even if no page comes back.
			functionName = tag;
			UIElement fragment = mMapFragment.Get(tag);
			// Each of the seven names builds its own page type; any other tag falls back to
			// whatever the map already holds for it.
			fragment = tag switch
			{
				"库存查询" => new StockInquiryFragment(),
				"库存预警" => new InventoryWarningFragment(),
				"过期预警" => new ExpiredWarningFragment(),
				"批量入库" => new BulkStorageFragment(),
				"库存调整" => new InventoryAdjustmentFragment(),
				"批量盘点" => new LotCountFragment(),
				"库存记录" => new InventoryRecordsFragment(),
				_ => fragment,
			};
			// A built page replaces any earlier entry under the same name; a null result is not
			// stored.
			if (fragment != null) mMapFragment.Put(tag, fragment, KeyAlreadyExistAction.REPLACE);
			return fragment;
		}


		#region 键盘输入

		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			 // Typed text goes to the current page's Append instead of a control in this window
			 // and is marked handled.
			 base.OnPreviewTextInput(e);
                     var input = e.Text;
                     Append(input);
                     e.Handled = true;
		}

		private void Append(string input)
		{
			// Each case casts mCurFragment to the page type for that menu name; an unknown name
			// does nothing.
			switch (functionName)
			{
				case "库存查询":
					StockInquiryFragment fragment = (StockInquiryFragment)mCurFragment;
					fragment.Append(input);
					break;
				case "库存预警":
					InventoryWarningFragment fragment1 = (InventoryWarningFragment)mCurFragment;
					fragment1.Append(input);
					break;
				case "过期预警":
					ExpiredWarningFragment fragment2 = (ExpiredWarningFragment)mCurFragment;
					fragment2.Append(input);
					break;
				case "库存记录":
					InventoryRecordsFragment fragment3 = (InventoryRecordsFragment)mCurFragment;
					fragment3.Append(input);
					break;

				case "批量入库":
					BulkStorageFragment fragment4 = (BulkStorageFragment)mCurFragment;
					fragment4.Append(input);
					break;
				case "库存调整":
					InventoryAdjustmentFragment fragment5 = (InventoryAdjustmentFragment)mCurFragment;
					fragment5.Append(input);
					break;
				case "批量盘点":
					LotCountFragment fragment6 = (LotCountFragment)mCurFragment;
					fragment6.Append(input);
					break;

				default:
					break;
			}
		}

		private void OnEnter()
		{
			// Return key for the current page, using the same name-to-type casts as Append.
			switch (functionName)
			{
				case "库存查询":
					StockInquiryFragment fragment = (StockInquiryFragment)mCurFragment;
					fragment.OnEnter();
					break;
				case "库存预警":
					InventoryWarningFragment fragment1 = (InventoryWarningFragment)mCurFragment;
					fragment1.OnEnter();
					break;
				case "过期预警":
					ExpiredWarningFragment fragment2 = (ExpiredWarningFragment)mCurFragment;
					fragment2.OnEnter();
					break;
				case "库存记录":
					InventoryRecordsFragment fragment3 = (InventoryRecordsFragment)mCurFragment;
					fragment3.OnEnter();
					break;

				case "批量入库":
					BulkStorageFragment fragment4 = (BulkStorageFragment)mCurFragment;
					fragment4.OnEnter();
					break;
				case "库存调整":
					InventoryAdjustmentFragment fragment5 = (InventoryAdjustmentFragment)mCurFragment;
					fragment5.OnEnter();
					break;
				case "批量盘点":
					LotCountFragment fragment6 = (LotCountFragment)mCurFragment;
					fragment6.OnEnter();
					break;

				default:
					break;
			}
		}

		private void BackSpace()
		{
			// Back hotkey forwarded to the current page's BackSpace, dispatched the same way as
			// Append and OnEnter.
			switch (functionName)
			{
				case "库存查询":
					StockInquiryFragment fragment = (StockInquiryFragment)mCurFragment;
					fragment.BackSpace();
					break;
				case "库存预警":
					InventoryWarningFragment fragment1 = (InventoryWarningFragment)mCurFragment;
					fragment1.BackSpace();
					break;
				case "过期预警":
					ExpiredWarningFragment fragment2 = (ExpiredWarningFragment)mCurFragment;
					fragment2.BackSpace();
					break;
				case "库存记录":
					InventoryRecordsFragment fragment3 = (InventoryRecordsFragment)mCurFragment;
					fragment3.BackSpace();
					break;
				case "批量入库":
					BulkStorageFragment fragment4 = (BulkStorageFragment)mCurFragment;
					fragment4.BackSpace();
					break;
				case "库存调整":
					InventoryAdjustmentFragment fragment5 = (InventoryAdjustmentFragment)mCurFragment;
					fragment5.BackSpace();
					break;
				case "批量盘点":
					LotCountFragment fragment6 = (LotCountFragment)mCurFragment;
					fragment6.BackSpace();
					break;
				default:
					break;
			}
		}
		#endregion

	}
}
