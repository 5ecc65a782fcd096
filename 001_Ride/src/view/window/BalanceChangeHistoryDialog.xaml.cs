/*
 * Dialog listing the balance-change history of one member card. The history is fetched once from
 * the server, and the list is filtered by a search string matched against each entry's number.
 * Arrow keys move the selection, Escape closes the dialog and Backspace trims the search text.
 * Text typed anywhere in the dialog goes into the search box, so filtering works while the list
 * has focus. A closed-dialog check stops late network callbacks from touching the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HandyControl.Controls;
using Window = System.Windows.Window;
using Ride.module.hotkey;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;
using Ride.view.dialog;
using Keyboard = System.Windows.Input.Keyboard;

namespace Ride.view.window;

public partial class BalanceChangeHistoryDialog : BaseDialog
{
    /// <summary>
    /// An empty card number makes AfterInit show an error and skip the request.
    /// </summary>
    private string mCardNo;
    /// <summary>
    /// Holds the full server result and is the source for every filter. InitData sets it to an
    /// empty list until the response arrives.
    /// </summary>
    private List<AccountDetial> mAccountDetialList;
    
    /// <summary>
    /// Rebuilt on each non-empty keyword, so the full list is never changed by filtering.
    /// </summary>
    private List<AccountDetial> mNowAccountDetialList;
    public BalanceChangeHistoryDialog(string vipNo, Window owner) : base(owner)
    {
        mCardNo = vipNo;
        InitializeComponent();
    }

    public override void InitView()
    {
        ViewOnClick.OnClickDown(crlBack, (sender, e) =>
        {
            Close();
            e.Handled = true;
        });
        
        // Keyboard.IsKeyDown is checked instead of args.Key, and both checks run one after the
        // other.
        lvAccountHistory.PreviewKeyDown += (sender, args) =>
        {
            if (Keyboard.IsKeyDown(Key.Down))
            {
                Down();
                args.Handled = true;
            }

            if (Keyboard.IsKeyDown(Key.Up))
            {
                Up();
                args.Handled = true;
            }
        };
        
        crlSearch.TextChanged += (sender, args) =>
        {
            string text = crlSearch.Text;
            SelectedOrderByNo(text);
            args.Handled = true;
        };
    }

    /// <summary>
    /// string.Contains is ordinal and case-sensitive. For example, keyword "12" matches "A120" and
    /// "B312" but not "A-1-2". An empty keyword restores the full list.
    /// </summary>
    private void SelectedOrderByNo(string keyword)
    {
        if (keyword.IsEmpty())
        {
            lvAccountHistory.ItemsSource = mAccountDetialList;
        }
        else
        {
            mNowAccountDetialList = new List<AccountDetial>();
            mNowAccountDetialList.AddRange(mAccountDetialList.Where(result => result.no.Contains(keyword)).ToList());
            lvAccountHistory.ItemsSource = mNowAccountDetialList;
        }

        // The List isn't observable, so the view is refreshed explicitly. Focusing the list and
        // selecting the first row lets the arrow keys work right away.
        lvAccountHistory.Items.Refresh();
        lvAccountHistory.Focus();
        if (lvAccountHistory.HasItems)
            lvAccountHistory.SelectedIndex = 0;
    }

    protected override void InitData()
    {
        mAccountDetialList = new List<AccountDetial>();
        Map<Key, Action> map = new Map<Key, Action>();
        map.Put(Key.Escape, Close);
        map.Put(Key.Back, DeleteInput);
        HotKeyManager.Get().Register(this, map);
    }
    
    protected override void AfterInit()
    {
        base.AfterInit();
        string vipNo = mCardNo;
        if (vipNo.IsEmpty())
        {
            ToastError("会员卡号不能为空");
            return;
        }

        ParamsMap paramsMap = new ParamsMap().Put("vip_no", mCardNo);
        // Only page 1 of up to 100 entries is requested, and no further pages are fetched here.
        paramsMap.Put("_page", 1f);
        paramsMap.Put("_page_size", 100f);
        HttpRequester.Post<VipAccountDetialResult>(ApiClient.GET_VIP_ACCOUNT_DETAIL_LIST, paramsMap, data =>
        {
            // The callback can run after the dialog has closed, and in that case it leaves the
            // controls alone.
            if (isClosed)
                return;
                    
            if (data.IsSucceed())
            {
                // The response list becomes the filter source. Search text typed before the
                // response arrived isn't reapplied.
                mAccountDetialList = data.result.data;
                lvAccountHistory.ItemsSource = data.result.data;
                lvAccountHistory.Focus();
                if (lvAccountHistory.HasItems)
                    lvAccountHistory.SelectedIndex = 0;
            }
            else
            {
                ToastWaring(data.getErrMsg());
            }
        }, err =>
        {
            if (isClosed)
                return;
            ToastWaring(err);
        });
    }
    
    private void Up()
    {
        lvAccountHistory.Focus();
        int oldIndex = lvAccountHistory.SelectedIndex;
        // With the first row selected (0) or nothing selected (-1), the selection stays put.
        if (oldIndex > 0)
        {
            oldIndex--;
            lvAccountHistory.SelectedIndex = oldIndex;
            OnAutoScrollToCurrentItem(lvAccountHistory, oldIndex);
        }
    }

    private void Down()
    {
        lvAccountHistory.Focus();
        var oldIndex = lvAccountHistory.SelectedIndex;
        // This is the last index. With 5 rows it is 4. With an empty list it is -1, which equals
        // the unselected index, so nothing happens. From no selection (-1) in a non-empty list,
        // the selection moves to row 0.
        var allCount = lvAccountHistory.Items.Count - 1;
        if (oldIndex == allCount)
            return;

        if (oldIndex < allCount)
            oldIndex++;
        lvAccountHistory.SelectedIndex = oldIndex;
        OnAutoScrollToCurrentItem(lvAccountHistory, oldIndex);
    }
    public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
    {
        // The bounds check ensures ScrollIntoView only gets an existing item.
        if (
            listBox?.Items != null
            && listBox.Items.Count > index
            && index >= 0
        )
            listBox.ScrollIntoView(listBox.Items[index]);
    }
    
    /// <summary>
    /// Trims one character: "123" becomes "12", "1" is cleared, and empty text is left as is.
    /// </summary>
    private void DeleteInput()
    {
        var input = crlSearch.Text;
        var length = input.Length;
        switch (length)
        {
            case 1:
                crlSearch.Clear();
                break;
            case > 1:
                crlSearch.Text = input.Substring(0, length - 1);
                break;
        }
    }
    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
        base.OnPreviewTextInput(e);
        // Typed text goes into the search box even when focus is elsewhere, so the user can search
        // while the list has focus.
        if (!crlSearch.IsKeyboardFocusWithin)
            crlSearch.AppendText(e.Text);
    }
    
    protected override void OnActivated(EventArgs e)
    {
        base.OnActivated(e);
        // While this dialog is active, non-global Growl messages go to its own GrowlPanel.
        // Deactivation releases the panel again.
        Growl.SetGrowlParent(GrowlPanel, true);
    }

    protected override void OnDeactivated(EventArgs e)
    {
        base.OnDeactivated(e);
        Growl.SetGrowlParent(GrowlPanel, false);
    }
}
