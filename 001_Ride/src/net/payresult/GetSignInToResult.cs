/*
 * Sign-in response envelope whose respData holds the SignInTo data.
 */
namespace Ride.net.payresult
{
    public class GetSignInToResult : PayBaseResult
    {

        public SignInTo respData { get; set; }


    }
}
