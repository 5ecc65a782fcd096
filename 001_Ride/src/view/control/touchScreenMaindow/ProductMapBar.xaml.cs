/*
 * Lets a touch-screen user pick a product from a list. A click opens an editor dialog for a new
 * order line built from that product, and confirming the dialog adds the line to the current order
 * through OrderManager.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.global;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.product;
using Ride.module.product.model;
using Ride.view.dialog;

namespace Ride.view.control.touchScreenMaindow
{
    public partial class ProductMapBar : BaseUserControl
    {
        public ProductMapBar()
        {
            InitializeComponent();
        }

        
        /// <summary>
        /// Both setup overrides are empty, so no data or view setup runs in this class.
        /// </summary>
        protected override void InitData()
        {

        }

        protected override void InitView()
        {

        }

        private void OnAddPro(object sender, MouseButtonEventArgs e)
        {
            // Resolves the clicked element to its list item; a click outside any item, or on an
            // item that is not a Product, does nothing.
            ListBoxItem? myListBoxItem = ItemsControl.ContainerFromElement(lbProductList, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (myListBoxItem  == null) return;
            var product = myListBoxItem.DataContext as Product;
            if (product == null) return;
            var orderPro = new OrderPro(product);
            var proEditorMessageDialog = new ProEditorMessageDialog(System.Windows.Window.GetWindow(this), orderPro);
            // The listener ignores its argument and adds the same orderPro instance that was
            // handed to the dialog.
            proEditorMessageDialog.SetListener(p =>
            {
                OrderManager.Get().addPro(orderPro);
            });
            proEditorMessageDialog.ShowDialog();
        }
    }
}
