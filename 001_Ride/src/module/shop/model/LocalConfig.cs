/*
 * Device-local settings, with printing after handover enabled by default.
 */
namespace Ride.module.shop.model
{
    public class LocalConfig
    {
        public bool print_after_handover { get; set; } = true;
    }

}
