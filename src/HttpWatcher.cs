using System;
using System.IO;
using System.Net;

namespace FileWatcher
{
	public class HttpWatcher : BaseWatcher
	{
		public HttpWatcher (string url): base(url)
		{
			UrlType = UrlType.HTTP;
		}

		public IWebProxy Proxy { get; set; }
		public ICredentials Credentials { get; set; }

		private void SetWebRequestProxyCredentials (HttpWebRequest webRequest)
		{
			if (Credentials != null)
				webRequest.Credentials = Credentials;
			if (Proxy != null)
				webRequest.Proxy = Proxy;
		}

		#region IFileWatcher implementation

		public override Stream GetLatest ()
		{
			Stream result = null;

			try {
				HttpWebRequest client;
				HttpWebResponse response;
				long contentLengthLimit = 0;
				long startingValue = 0;

				// The HEAD request only finds the total size, so a ranged GET can ask for the last
				// Limit bytes when the file has grown by more than Limit since the offset.
				if (Limit > 0) {
					client = (HttpWebRequest) WebRequest.Create(FileLocation);
					client.Method = "HEAD";

					SetWebRequestProxyCredentials (client); // when needed

					response = client.GetResponse() as HttpWebResponse;
					contentLengthLimit = response.ContentLength;
					if (contentLengthLimit - ContentLength > Limit) {
						startingValue = contentLengthLimit - Limit;
					}
					response.Close();
				}

				client = (HttpWebRequest) WebRequest.Create(FileLocation);
				// On an unchanged resource the server may answer 304, which surfaces as a
				// WebException and is handled below by returning null.
				client.IfModifiedSince = LastModifiedSince;

				SetWebRequestProxyCredentials (client); // when needed

				// With an offset of 1000, a size of 1500 and Limit 100 the range starts at 1400;
				// otherwise it resumes from the offset already returned.
				if (startingValue > 0)
					client.AddRange (startingValue, contentLengthLimit);
				else if (ContentLength > 0)
					client.AddRange (ContentLength);

				response = (HttpWebResponse) client.GetResponse();

				if(startingValue == 0)
					contentLengthLimit = response.ContentLength;

				DateTime lastModified = Convert.ToDateTime(response.Headers["Last-Modified"]);
				// Offset and timestamp are updated only when a body is handed back.
				if(contentLengthLimit > 0 || lastModified.CompareTo(LastModifiedSince) > 0) {
					result = response.GetResponseStream ();

					ContentLength = startingValue > 0 ? contentLengthLimit : ContentLength + contentLengthLimit;
					LastModifiedSince = lastModified;
					DownloadedContentLength += response.ContentLength;
				}
			}
			catch (WebException webEx) {
				var errResp = webEx.Response as HttpWebResponse;
				if (errResp == null)
					throw;
				HttpStatusCode code = errResp.StatusCode;
				// Any other HTTP status is rethrown to the caller.
				if (code != HttpStatusCode.NotModified) // we accept NotModified implicitly
					throw webEx;
				errResp.Close ();
			}
			catch (Exception) {
				throw;
			}

			return result;
		}

		#endregion
	}
}
