/*
 * Converts between UTF-8 text and Base64. When a conversion throws, it logs a warning and returns
 * the input unchanged, so the result alone does not show whether conversion failed.
 */
namespace Ride.util
{

    using System;

    public static class Base64Utils
	{
		
		public static string decode(string base64)
		{
			try {
				byte[] bytes = Convert.FromBase64String(base64);
				return System.Text.Encoding.UTF8.GetString(bytes);
			} catch (Exception ex) {
                LogHelper.Warn("base64Decode异常", ex);

			}
			// Malformed Base64 ends up here, so the caller gets the encoded text back.
			return base64;
		}

		/// <summary>
		/// @desc BASE64内容编码
		/// </summary>
		/// <param name="content"></param>
		/// <returns></returns>
		public static string encode(string content)
		{
			try {
				return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(content));
			} catch (Exception ex) {
                LogHelper.Warn("base64Encode异常", ex);
			}
			return content;
		}
	}
}
