/*
 * A named permission whose value is "否" until a loaded value replaces it.
 */
namespace Ride.module.shop.model
{
    public class StaffAuth
    {
        public string name { get; set; } = "";
        public string value { get; set; } = "否";
    }
}
