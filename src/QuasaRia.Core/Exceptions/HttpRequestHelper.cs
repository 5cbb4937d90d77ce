namespace QuasaRia.Core.Exceptions
{
	using System;
	using System.Net;
	using System.Net.Sockets;

	public class HttpRequestHelper
	{
		/// <summary>
		/// Returns a SocketException from a supplied exception
		/// </summary>
		/// <param name="ex"></param>
		/// <returns></returns>
		public static SocketException SocketException(Exception ex)
		{
			SocketException se = null;
			// The loop body is empty because the increment tests the current exception and then
			// advances. This returns the outermost SocketException in the chain, or null.
			for (Exception tex = ex; tex != null && se == null; se = tex as SocketException, tex = tex.InnerException)
			{
			}
			return se;
		}

		/// <summary>
		/// Returns a WebException from a supplied exception
		/// </summary>
		/// <param name="ex"></param>
		/// <returns></returns>
		public static WebException WebException(Exception ex)
		{
			WebException we = null;
			// Same walk as above, returning the outermost WebException or null.
			for (Exception tex = ex; tex != null && we == null; we = tex as WebException, tex = tex.InnerException)
			{
			}
			return we;
		}

		/// <summary>
		/// Returns a descriptive message around request / not-reachable exceptions
		/// Absence of inner exceptions usually means the application is did not respond to the request
		/// The presence of inner exceptions is used to determine what happend during the request
		/// </summary>
		/// <param name="ex">Exception thrown during a request</param>
		/// <param name="serverAddress">Server URI as string which the request was made to</param>
		/// <returns></returns>
		public static string HttpRequestExceptionMessage(Exception ex, string serverAddress)
		{
			string message = null;
			// Only the inner chain is searched, so an exception without an inner one gives null,
			// as does a chain with neither type.
			if (ex.InnerException != null)
			{
				// A SocketException anywhere in the chain takes precedence over a WebException.
				SocketException innerSocketEx = SocketException(ex.InnerException);
				if (innerSocketEx == null)
				{
					var innerWebEx = WebException(ex.InnerException);
					if (innerWebEx != null)
					{
						message = innerWebEx.Message;
						// Only this exact message prefix is rewritten; other wording passes
						// through.
						if (message.StartsWith("The remote name could not be resolved:"))
						{
							message = $"Invalid server address: " + serverAddress;
						}
					}
				}
				else
				{
					if (innerSocketEx.SocketErrorCode == SocketError.ConnectionRefused)
					{
						message = $"The service is not running or is running on a different port. Address: '" + serverAddress + "'";
					}
					else
					{
						message = innerSocketEx.Message;
					}
				}
			}
			return message;
		}
	}
}
