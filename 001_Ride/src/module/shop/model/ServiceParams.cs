/*
 * Plain data holder for card and service-provider identifiers plus a template id, with no logic.
 */
namespace Ride.module.shop.model {
    public class ServiceParams {
        public string cardAppId { get; set; }

        public string cardProviderId { get; set; }

        public string isvAppId { get; set; }

        public string isvPid { get; set; } 

        public string templateId { get; set; }
    }
}
