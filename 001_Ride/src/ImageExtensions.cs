/*
 * Provides extension methods that download an image over WebRequest and return null on any
 * failure. A caller can tweak the request before it is sent, or take over turning the response
 * into an Image.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;

public static class ImageExtensions
{
    public static Image GetImageFromNet(this string url, Action<WebRequest> requestAction = null, Func<WebResponse, Image> responseFunc = null)
    {
        // The Uri is built outside the try, so a malformed URL string throws here instead of
        // returning null.
        return GetImageFromNet(new Uri(url), requestAction, responseFunc);
    }

    public static Image GetImageFromNet(this Uri url, Action<WebRequest> requestAction = null, Func<WebResponse, Image> responseFunc = null)
    {
        try
        {
            WebRequest webRequest = WebRequest.Create(url);
            // This hook runs before GetResponse, so the caller can set headers or timeouts.
            requestAction?.Invoke(webRequest);
            using (WebResponse response = webRequest.GetResponse())
            {
                if (responseFunc != null)
                {
                    return responseFunc(response);
                }
                else
                {
                    // The body is copied into memory because the response is disposed when the
                    // using block ends, while Image.FromStream needs its stream to stay readable.
                    MemoryStream memoryStream = new MemoryStream();
                    response.GetResponseStream().CopyTo(memoryStream);
                    memoryStream.Position = 0;
                    return Image.FromStream(memoryStream);
                }
            }
        }
        catch
        {
            // Any failure returns null, including network errors, bad image data, or an exception
            // thrown by a callback.
            return null;
        }
    }
}
