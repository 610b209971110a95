using System.Windows;
using LORRAVIA;
using System.Net;

namespace LORRAVIA.WebUtility
{
	public static class WebUtility
	{
		/// <summary>
		/// Sends a HEAD HTTP request (retrieving only the headers) to a URL
		/// </summary>
		/// <param name="url">The URL to make the request to</param>
		/// <returns>True if the URL answered with status code 200, otherwise false</returns>
		public static bool IsRemoteDocumentReachable(string url)
		{
			// Any failure yields false. This covers a malformed URL, a non-HTTP scheme where the
			// cast gives null, network errors, and error status codes, which GetResponse throws
			// on.
			try
			{
				//Creating the HttpWebRequest
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
				//Setting the Request method HEAD, you can also use GET too.
				request.Method = "HEAD";
				//Getting the Web Response.
				HttpWebResponse response = request.GetResponse() as HttpWebResponse;
				//Returns TRUE if the Status code == 200
				bool isOk = (response.StatusCode == HttpStatusCode.OK);
				response.Close();
				// StatusCode is read before Close.
				return isOk;
			}
			catch
			{
				//Any exception will returns false.
				return false;
			}
		}
	}
}
