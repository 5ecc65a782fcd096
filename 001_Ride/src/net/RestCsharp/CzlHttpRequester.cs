/*
 * Sends one blocking HTTP request to a named endpoint under a fixed base URL on the local machine
 * and returns the deserialized reply.
 */
namespace Ride.net.RestCsharp
{
    using System;
    using RestSharp;
    using Ride.net;
    using Ride.util;

    public abstract class CzlHttpRequester
    {
        public static TResult PostSync<TResult>(string interfaceName,  bool IsPost = true, string jsonData = "") where TResult : new()
        {
            // interfaceName is appended as is after the trailing slash, so a leading slash would
            // give a double slash.
            string url = $"http://localhost:17339/" + interfaceName;
            // A Timeout of -1 disables the timeout, so the caller waits as long as the local
            // service takes.
            RestClient restClient = new RestClient(url)
            {
                Timeout = -1
            };
            RestRequest restRequest = new RestRequest(IsPost ? Method.POST : Method.GET);
            // An empty jsonData sends no body at all.
            if (jsonData.NotEmpty())
            {
                restRequest.AddHeader("Content-Type", "application/json");
                restRequest.AddParameter("application/json", jsonData, ParameterType.RequestBody);
            }

            try
            {
                IRestResponse<TResult> response =restClient.Execute<TResult>(restRequest);

                // For a reference TResult, Data is null when the body can't be deserialized.
                // Exceptions are written to the console and rethrown unchanged.
                return response.Data;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

        }
    }
}
