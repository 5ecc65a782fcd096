/*
 * Empty secondary-screen payment info window. Its InitView does not call base, so the base
 * move-to-second-screen handler is never attached.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace Ride.view.window.vice
{
    public partial class VicePayInfoWindow : BaseViceWindow
    {

        public VicePayInfoWindow()
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
        }

        public override void InitView()
        {
        }

    }
}
