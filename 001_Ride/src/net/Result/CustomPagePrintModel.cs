/*
 * Adds a single PrintTagList record, page, to the fields inherited from PriceLabelConfigModel.
 */
namespace Ride.net.result
{
    public class CustomPagePrintModel : PriceLabelConfigModel
    {
        public PrintTagList page { get; set; }
    }
}
