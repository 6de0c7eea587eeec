using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using WpfWebUpdaterMVVM.Model;

namespace WpfWebUpdaterMVVM.Data
{
	/// <summary>
	/// Class containing methods to handle Http web actions
	/// </summary>
	public class UpdateHttpService
	{
		/// <summary>
		/// Creates the http web request.
		/// </summary>
		/// <param name="i_Settings">The i settings.</param>
		/// <param name="i_RemoteFilename">The i remote filename.</param>
		/// <returns></returns>
		private static HttpWebRequest CreateHttpWebRequest(CoreSettings i_Settings, string i_RemoteFilename)
		{
			// Plain concatenation with one "/" between the two parts, so a trailing slash on
			// Server gives a doubled slash in the path.
			var uri = new Uri(i_Settings.Server + "/" + i_RemoteFilename);
			// Any port named in Server is replaced by 80, while the scheme, host and path are
			// kept.
			var uriBuilder = new UriBuilder(uri)
				{
					// Remove specified port since this server is configured to respond on 80
					Port = 80,
				};

			// Build the request
			var webRequest = (HttpWebRequest)WebRequest.Create(uriBuilder.Uri);
			webRequest.Method = "GET";
			webRequest.KeepAlive = false;
			// Timeout is in milliseconds (5 seconds) and covers GetResponse; when it expires a
			// WebException is thrown, which the callers below catch.
			webRequest.Timeout = 5000;
			webRequest.UserAgent = "Fabrikam Update Client";
			webRequest.Credentials = new NetworkCredential(i_Settings.Username, i_Settings.Password);
			webRequest.PreAuthenticate = true;
			return webRequest;
		}

		/// <summary>
		///   Indicates whether any network connection is available
		/// </summary>
		/// <returns>
		///   <c>true</c> if a network connection is available; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNetworkLikelyAvailable()
		{
			return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
		}


		/// <summary>
		/// Gets the file size in bytes.
		/// </summary>
		/// <returns></returns>
		public static long GetFileSize(CoreSettings i_CoreSettings, string i_RemoteFilename)
		{
			// -1 is returned when the request fails, and ContentLength is also -1 when the
			// response carries no Content-Length header, so callers cannot tell the two apart.
			long size = -1;

			// GET /file.zip HTTP/1.1
			// Authorization: Basic base64 user+password
			var webRequest = CreateHttpWebRequest(i_CoreSettings, i_RemoteFilename);

			// Every exception, including the WebException thrown for 401 or 404 responses, is
			// swallowed here and leaves size at -1.
			try
			{


				// Retrieve the response headers
				using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					size = webResponse.ContentLength;
				}

			}
			catch
			{
			}
			return size;
		}

		/// <summary>
		/// Gets the file last modified timestamp.
		/// </summary>
		/// <returns>DateTime</returns>
		public DateTime? GetFileTimeStamp(CoreSettings i_CoreSettings, string i_RemoteFilename)
		{
			// A null result means the request threw for any reason.
			DateTime lastModified;

			try
			{
				// GET /file.zip HTTP/1.1
				// Authorization: Basic base64 user+password
				var webRequest = CreateHttpWebRequest(i_CoreSettings, i_RemoteFilename);

				// Retrieve the response headers
				using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					lastModified = webResponse.LastModified;
				}
			}
			catch
			{
				return null;
			}
			return lastModified;
		}

		/// <summary>
		/// Remotes the file exist.
		/// </summary>
		/// <param name="i_CoreSettings">The i_ core settings.</param>
		/// <param name="i_RemoteFilename">The i_ remote filename.</param>
		public static bool RemoteFileExist(CoreSettings i_CoreSettings, string i_RemoteFilename)
		{
			bool distInfoExists;

			// GET /file.zip HTTP/1.1
			// Authorization: Basic base64 user+password
			var webRequest = CreateHttpWebRequest(i_CoreSettings, i_RemoteFilename);

			try
			{
				// Retrieve the response headers
				using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					// GetResponse throws for 4xx and 5xx codes, so those reach the catch; other
					// success codes such as 204 give false.
					distInfoExists = webResponse.StatusCode == HttpStatusCode.OK;
				}
			}
			catch
			{
				return false;
			}
			return distInfoExists;
		}

		/// <summary>
		/// Creates the web client.
		/// </summary>
		/// <param name="i_CoreSettings">The i_ core settings.</param>
		/// <returns></returns>
		public static WebClient CreateWebClient(CoreSettings i_CoreSettings)
		{
			// Only credentials are set, so this client keeps the WebClient defaults for timeout
			// and headers.
			return new WebClient
				{
					Credentials = new NetworkCredential(i_CoreSettings.Username, i_CoreSettings.Password),
				};
		}

		/// <summary>
		/// Downloads the file.
		/// </summary>
		/// <param name="i_CoreSettings">The i_ core settings.</param>
		/// <param name="i_RemoteFullFilename">Full name of the i_ remote file.</param>
		/// <param name="i_LocalFullFilename">The i_ local filename.</param>
		public static void DownloadFile(CoreSettings i_CoreSettings, string i_RemoteFullFilename, string i_LocalFullFilename)
		{
			// Create a new WebClient instance.
			using (WebClient webClient = CreateWebClient(i_CoreSettings))
			{
				// dist/somefile.zip
				var source = new Uri(i_CoreSettings.Server + "/" + i_RemoteFullFilename);

				// Downloads the resource with the specified URI to a local file.
				webClient.DownloadFile(source, i_LocalFullFilename);
			}
		}

		/// <summary>
		/// Downloads the file.
		/// </summary>
		/// <param name="i_CoreSettings">The i_ core settings.</param>
		/// <param name="i_RemoteFullFilename">Full name of the i_ remote file.</param>
		/// <param name="i_LocalFullFilename">The i_ local filename.</param>
		/// <param name="i_UserData">The i_ user data.</param>
		/// <param name="i_CompletedCallback">The i_ completed callback.</param>
		public static void DownloadFileAsync(CoreSettings i_CoreSettings, string i_RemoteFullFilename, string i_LocalFullFilename, object i_UserData, AsyncCompletedEventHandler i_CompletedCallback)
		{
			// Create a new WebClient instance.
			WebClient webClient = CreateWebClient(i_CoreSettings);

			// Hook up the Async event handler; the client is released once the download ends
			webClient.DownloadFileCompleted += i_CompletedCallback;
			// Handlers run in subscription order, so the caller's callback runs before the client
			// is disposed.
			webClient.DownloadFileCompleted += (i_Sender, i_E) => webClient.Dispose();

			// dist/somefile.zip
			var source = new Uri(i_CoreSettings.Server + "/" + i_RemoteFullFilename);

			// Downloads the resource with the specified URI to a local file.
			webClient.DownloadFileAsync(source, i_LocalFullFilename, i_UserData);
		}


		/// <summary>
		/// Downloads the file.
		/// </summary>
		/// <param name="i_CoreSettings">The i_ core settings.</param>
		/// <param name="i_RemoteFullFilename">Full name of the i_ remote file.</param>
		/// <param name="i_LocalFullFilename">The i_ local filename.</param>
		/// <param name="i_UserData">The i_ user data.</param>
		/// <returns></returns>
		public static Task<object> DownloadFileAsync(CoreSettings i_CoreSettings, string i_RemoteFullFilename, string i_LocalFullFilename, object i_UserData)
		{
			// Create a new WebClient instance.
			WebClient webClient = CreateWebClient(i_CoreSettings);

			// Turns the event-based completion into a Task whose result is the i_UserState passed
			// in.
			var tcs = new TaskCompletionSource<object>();

			// Hook up the Async event handler
			webClient.DownloadFileCompleted += (i_Sender, i_E) =>
				{
					// the download has ended, so the client is released
					webClient.Dispose();

					// check if the task was cancelled
					if (i_E.Cancelled)
					{
						// Cancelled is checked before Error, so a cancelled download ends as
						// canceled even if Error is also set; only one of the three Set calls
						// runs.
						tcs.SetCanceled();
						return;
					}

					// check if download results in an error
					if (i_E.Error != null)
					{
						tcs.SetException(i_E.Error);
						return;
					}

					// Task completed successfully
					tcs.SetResult(i_E.UserState);
				};

			// dist/somefile.zip
			var source = new Uri(i_CoreSettings.Server + "/" + i_RemoteFullFilename);

			// Downloads the resource with the specified URI to a local file.
			webClient.DownloadFileAsync(source, i_LocalFullFilename, i_UserData);
			// Returned before the download finishes; the closure over webClient keeps the client
			// alive until the completed event fires.
			return tcs.Task;
		}
	}
}
