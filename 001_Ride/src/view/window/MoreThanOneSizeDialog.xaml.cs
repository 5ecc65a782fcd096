/*
 * Shows products that share a code or size so the user can choose one with arrow keys, Enter or a
 * double click, then adds the choice to the shopping cart and closes. Escape or the Esc button
 * closes without adding anything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.module.product.model;
using Ride.util;
using Ride.view.dialog;

namespace Ride.view.window;

public partial class MoreThanOneSizeDialog : BaseDialog
{
    private List<Product> mProductList;

    public MoreThanOneSizeDialog(Window owner, List<Product> productList = null) : base(owner)
    {
        mProductList = productList;
        InitializeComponent();
    }

    public override void InitView()
    {
        Button_Enter.Click += (object sender, RoutedEventArgs e) =>
        {
            OnEnter();
        };
        Button_Esc.Click += (object sender, RoutedEventArgs e) =>
        {
            Close();
        };
        lvFindPro.MouseDoubleClick += (sender, e) =>
        {
            OnEnter();
        };
    }

    protected override void InitData()
    {
        // The list passed in is bound directly; a null list simply shows no rows.
        lvFindPro.ItemsSource = mProductList;
        Map<Key, Action> map = new();
        map.Put(Key.Escape, Close);
        map.Put(Key.Return, OnEnter);
        map.Put(Key.Up, Up);
        map.Put(Key.Down, Down);
        // Up and Down are handled as window hotkeys, so they move the selection even when the list
        // has no focus.
        HotKeyManager.Get().Register(this, map);
    }

    private void Up()
    {
        // The highlight stops at the first row; with no selection it stays unselected.
        if (lvFindPro.SelectedIndex > 0)
        {
            lvFindPro.SelectedIndex--;
        }
    }

    private void Down()
    {
        if (lvFindPro.HasItems)
        {
            // The highlight stops at the last row; with no selection the first Down selects row 0.
            if (lvFindPro.SelectedIndex < lvFindPro.Items.Count - 1)
            {
                lvFindPro.SelectedIndex++;
            }
        }
    }

    /// <summary>
    /// Adds the selected product through a newly constructed main window rather than the owner, then
    /// closes. With nothing selected, the dialog stays open.
    /// </summary>
    private void OnEnter()
    {
        if (lvFindPro.SelectedItem != null)
        {
            Product arg = lvFindPro.SelectedItem as Product;
            if (arg != null)
            {
                TouchScreenMainWindowDialog mainNew = new TouchScreenMainWindowDialog();
                mainNew.Add2ShoppingCart(arg);
            }

            // The dialog closes whenever an item is selected, even if it is not a Product.
            Close();
        }
    }
}
