/*
 * A reply carrying one AuthData record under result; all its fields, param included, are plain
 * strings with no parsing done here.
 */
using Ride.net.Result;


namespace Ride.net.result
{
    public class GetAuthResult : BaseResult
    {
        public AuthData result { get; set; }
    }

    public class AuthData
    {
        public string company_role_id { get; set; }
        public string create_time { get; set; }
        public string module_no { get; set; }
        public string param { get; set; }
    }
}
