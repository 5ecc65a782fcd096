/*
 * Permission entry whose authority string decides access: able is true only for "Y" and unable
 * only for "N", so any other value makes both false.
 */
namespace Ride.module.shop.model {
    public class Auth {
        public int id { get; set; }
        public string name { get; set; } = "";
        public string no { get; set; } = "";
        public string authority { get; set; } = "";
        public string param { get; set; } = "";
        public bool able() {
            return !string.IsNullOrEmpty(authority) && authority.Equals("Y");
        }

        public bool unable() {
            return !string.IsNullOrEmpty(authority) && authority.Equals("N");
        }
    }
}
