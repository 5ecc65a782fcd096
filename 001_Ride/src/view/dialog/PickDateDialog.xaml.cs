/*
 * Shows a calendar and passes the date the user picks to SelectedAction; the dialog closes only
 * when that callback returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ride.view.dialog
{
    /// <summary>
    /// PickDateDialog.xaml 的交互逻辑
    /// </summary>
    public partial class PickDateDialog : BaseDialog
    {
        //选中日期以后的操作
        public Func<DateTime, bool> SelectedAction;

        public PickDateDialog(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
        }

        public override void InitView()
        {
            HideTitleBar();
            crlCalendar.SelectedDatesChanged += delegate (object sender, SelectionChangedEventArgs args)
            {
                // Only the first newly selected date is used.
                var addedDates = args.AddedItems;
                if (addedDates.Count > 0)
                {
                    var o = addedDates[0];
                    if (o is DateTime selectedDate)
                    {
                        // With no callback the result is null, so the dialog stays open.
                        var selectedOk = SelectedAction?.Invoke(selectedDate);
                        if (selectedOk == true)
                        {
                            Close();
                        }
                    }
                }
            };
        }
    }
}
