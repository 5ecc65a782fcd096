/*
 * Shows a fixed list of two distribution mode names and passes the chosen name to a callback
 * supplied through SetListion. InitData builds the list and registers the Escape and Enter
 * hotkeys. InitView binds the list, wires row clicks and arrow keys, and preselects the first
 * entry. Enter, a click on a row, and the gEnter element all go through OnEnter, which closes the
 * dialog and then invokes the callback with the selected name.
 */
using Ride.module.hotkey;
using Ride.module.product;
using Ride.module.product.model;
using Ride.util;
using Ride.view.control;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Keyboard = System.Windows.Input.Keyboard;

namespace Ride.view.dialog
{
    public partial class SelectDistributionModeDialog:BaseDialog
    {
        /// <summary>
        /// Receives the chosen mode name; OnEnter invokes it directly, so SetListion has to be
        /// called before the user can confirm a selection.
        /// </summary>
        public Action<string> Action;
        public List<modeName> modeList;
        public SelectDistributionModeDialog(Window owner) : base(owner) {
            InitializeComponent();
        }

        protected override void InitData()
        {
            modeList = new List<modeName>()
            {
                 new modeName(){name = "自配送"},
                 new modeName(){name = "达达"},
            };
            Map<Key, Action> map = new Map<Key, Action>();
            // REPLACE overwrites any binding already held for the same key, so Escape closes the
            // dialog and Enter confirms.
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Enter, OnEnter, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }

        public override void InitView()
        {
            lvModeList.ItemsSource = modeList;
            // The preview mouse-up resolves the row container under the click from its original
            // source; clicks outside a row yield null and are ignored. A single click selects the
            // row and confirms at once.
            lvModeList.PreviewMouseLeftButtonUp += (sender, args) => {
                ListBoxItem item = ItemsControl.ContainerFromElement(lvModeList, args.OriginalSource as DependencyObject) as ListBoxItem;
                if (item == null) return;
                item.IsSelected = true;
                OnEnter();
                args.Handled = true;
            };
            lvModeList.PreviewKeyDown += (sender, args) => {
                // This tests the live key state rather than the event's key; marking the event
                // handled stops the ListBox's own arrow navigation, so Up and Down below decide
                // the selection.
                if (Keyboard.IsKeyDown(Key.Up))
                {
                    Up();
                    args.Handled = true;
                }
                if (Keyboard.IsKeyDown(Key.Down))
                {
                    Down();
                    args.Handled = true;
                }
            };


            ViewOnClick.OnClickDown(tbClose, (sender, args) => {
                Close();
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(gclose, (sender, args) => {
                Close();
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(gEnter, (sender, args) => {
                OnEnter();
                args.Handled = true;
            });

            // Focus comes before selecting index 0, so pressing Enter right away confirms the
            // first mode.
            lvModeList.Focus();
            lvModeList.SelectedIndex = 0;
        }

        public void Up()
        {
            lvModeList.Focus();
            int index = lvModeList.SelectedIndex;
            // At the first row nothing changes; with no selection (-1) the index is written back
            // unchanged.
            if (index == 0) return;
            if (index > 0)
            {
                index--;
            }
            lvModeList.SelectedIndex = index;
        }

        private void Down()
        {
            if (!lvModeList.HasItems) return;
            lvModeList.Focus();
            int index = lvModeList.SelectedIndex;
            int count = lvModeList.Items.Count;
            if (index == count) return;
            if (index < count)
            {
                index++;
            }
            lvModeList.SelectedIndex = index;
        }
        /// <summary>
        /// Scrolls the row only when index lies in [0, Count); a null list or an out-of-range index
        /// does nothing.
        /// </summary>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            if (listBox?.Items != null && listBox.Items.Count > index && index >= 0)
                listBox.ScrollIntoView(listBox.Items[index]);
        }

        private void OnEnter()
        {
            var dt = lvModeList.SelectedItem;
            var item = dt as modeName;
            // With nothing selected, the dialog stays open and the callback is not called.
            if (item == null) return;
            Close();
            Action(item.name);
        }

        public void SetListion(Action<string> action)
        {
            Action= action;
        }
    }
}
