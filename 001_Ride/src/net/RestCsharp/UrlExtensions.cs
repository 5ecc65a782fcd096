using Ride.util;

namespace Ride.net.RestCsharp
{
    /// <summary>
    /// Lets a url post itself: ApiClient.X.Post(...) is HttpRequester.Post(ApiClient.X, ...).
    /// </summary>
    internal static class UrlExtensions
    {
        public static void Post<T>(this string url, Map<string, string> paramsMap = null, Success<T> success = null, Error err = null)
        {
            HttpRequester.Post(url, paramsMap, success, err);
        }

        /// <summary>
        /// Direct pay channel urls, through RequesterPostUtils.
        /// </summary>
        public static TResult PostSync<TResult>(this string url, Map<string, string> paramsMap = null, bool isSignInTo = false) where TResult : new()
        {
            return RequesterPostUtils.PostSync<TResult>(url, paramsMap, isSignInTo);
        }
    }
}
