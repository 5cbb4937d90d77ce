/*
 * Attaches a DocumentID and a Keyword to WPF elements and answers the Help command for every
 * FrameworkElement by opening a help page fetched from a web service. CanExecute enables the
 * command only when a DocumentID is found on the sender or one of its visual ancestors. Executed
 * runs the same search from the event's original source, then RetrieveHelpURL builds a request
 * from the ID, the user's culture and the major and minor build number. It reads the url field of
 * the JSON reply and hands it to WinForms Help.ShowHelp. Any retrieval failure yields a null URL,
 * and then no help window opens.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Security.SecurityInfo;
using Microsoft.Extensions.Logging;
using System.Windows.Forms;
using QuasaRia.Core;
using QuasaRia.Core.Security;
using Newtonsoft.Json;

namespace QuasaRia.UI.WPF.Helpers
{
	public static class ContextSensitiveHelp
	{
		private static readonly ILogger logger = StaticLoggerFactory.CreateLogger("ContextSensitiveHelp");

		/// <summary>
		/// Read by FindDocumentID on the element itself or on its nearest visual ancestor that has
		/// a non-empty value.
		/// </summary>
		public static readonly DependencyProperty DocumentIDProperty =
			DependencyProperty.RegisterAttached(
				"DocumentID",
				typeof(string),
				typeof(ContextSensitiveHelp));

		/// <summary>
		/// Only read and logged in Executed; the keyword takes no part in the request URL.
		/// </summary>
		public static readonly DependencyProperty KeywordProperty =
			DependencyProperty.RegisterAttached(
				"Keyword",
				typeof(string),
				typeof(ContextSensitiveHelp));

		/// <summary>
		/// A static constructor runs once, before the first use of the class. The Help binding
		/// therefore exists only after something touches this type, such as setting one of its
		/// attached properties.
		/// </summary>
		static ContextSensitiveHelp()
		{
			CommandManager.RegisterClassCommandBinding(
				typeof(FrameworkElement),
				new CommandBinding(
					ApplicationCommands.Help,
					Executed, CanExecute));
		}

		public static string GetDocumentID(DependencyObject d)
		{
			return (string)d.GetValue(DocumentIDProperty);
		}

		public static void SetDocumentID(DependencyObject d, string value)
		{
			d.SetValue(DocumentIDProperty, value);
		}

		public static string GetKeyword(DependencyObject d)
		{
			return (string)d.GetValue(KeywordProperty);
		}

		public static void SetKeyword(DependencyObject d, string value)
		{
			d.SetValue(KeywordProperty, value);
		}

		/// <summary>
		/// A null URL means retrieval failed or the server answered with a non-success status, so
		/// nothing is shown.
		/// </summary>
		public static void LaunchHelp(string docId)
		{
			var url = RetrieveHelpURL(docId);
			logger.LogDebug("Context Sensitive Help: Retrieved URL '{URL}'", url);
			if (url != null)
			{
				Help.ShowHelp(null, url);
			}
		}

		/// <summary>
		/// When no ID is found, args.CanExecute keeps its default of false, so Help stays disabled
		/// for that element.
		/// </summary>
		private static void CanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			FrameworkElement fwelement = sender as FrameworkElement;
			if (fwelement != null)
			{
				if (string.IsNullOrEmpty(FindDocumentID(fwelement)) == false)
				{
					args.CanExecute = true;
				}
			}
		}

		private static void Executed(object sender, ExecutedRoutedEventArgs args)
		{
			// Starts from OriginalSource rather than the sender, so the search begins at the
			// innermost element that raised the command.
			DependencyObject d = args.OriginalSource as DependencyObject;
			string keyword = GetKeyword(d);
			logger.LogDebug("Context Sensitive Help: Determined Keyword '{Keyword}'", keyword);
			string docid = FindDocumentID(d);
			logger.LogDebug("Context Sensitive Help: Retrieving Doc ID '{DocId}'", docid);

			LaunchHelp(docid);
		}

		/// <summary>
		/// Recurses up the visual tree. For example, a TextBox without an ID inside a Grid whose
		/// DocumentID is "X" returns "X". Empty strings count as unset, and reaching the root
		/// returns null.
		/// </summary>
		private static string FindDocumentID(DependencyObject sender)
		{
			if (sender != null)
			{
				string id = ContextSensitiveHelp.GetDocumentID(sender);
				if (String.IsNullOrEmpty(id) == false)
				{
					return id;
				}
				else
				{
					return ContextSensitiveHelp.FindDocumentID(VisualTreeHelper.GetParent(sender));
				}
			}

			return null;
		}

		/// <summary>
		/// Blocks the calling thread on the request and the body read. Any exception, including a
		/// malformed build number or bad JSON, is logged and turns into null.
		/// </summary>
		private static string RetrieveHelpURL(string documentID)
		{
			string output = null;

			try
			{
				var cultureName = GetCurrentUserCulture();
				var requestUrl = GetRequestUrl(documentID, cultureName);

				HttpClient client = new HttpClient();
				client.DefaultRequestHeaders.Accept.Clear();
				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				HttpResponseMessage response = client.GetAsync(requestUrl).Result;
				if (response.IsSuccessStatusCode)
				{
					// Parse the response body.
					var task = response.Content.ReadAsStringAsync();
					task.Wait();
					var responseBody = task.Result;
					var documentResponse = JsonConvert.DeserializeObject<DocumentResponse>(responseBody);
					// A body of "null" leaves documentResponse null; the exception this causes is
					// caught and logged below.
					output = documentResponse.url;
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Error retrieving Context Sensitive Help URL for Document: {}", documentID);
			}

			return output;
		}

		private static string GetRequestUrl(string documentID, string cultureName)
		{
			var baseUrl = "https://contexthelp.example/HelpDocument/GetHelp";
			// For example, BuildNumber "5.2.1234" gives major "5" and minor "2". A value with no
			// dot throws here, and RetrieveHelpURL catches it.
			var buildNumber = ApplicationInfo.Instance.BuildNumber.Split('.');
			var major = buildNumber[0];
			var minor = buildNumber[1];
			var queryString = "?documentID=" + documentID + "&culture=" + cultureName + "&major=" + major + "&minor=" + minor;
			return baseUrl + queryString;
		}

		/// <summary>
		/// Starts from the thread culture and replaces it with the culture from the authenticated
		/// principal's claims. If reading that culture throws a SecurityException, the thread
		/// culture is kept.
		/// </summary>
		private static string GetCurrentUserCulture()
		{
			var cultureName = System.Threading.Thread.CurrentThread.CurrentCulture.Name;

			var securityInfo = IocContainer.Instance.Get<ISecurityInfo>();

			if (AuthenticationHelper.IsAuthenticated(securityInfo.ClaimsPrincipal))
			{
				try
				{
					cultureName = AuthenticationHelper.GetCulture(securityInfo.ClaimsPrincipal);
				}
				catch (SecurityException)
				{
				}
			}

			return cultureName;
		}

		/// <summary>
		/// The lower-case property names match the JSON fields. Only url is read.
		/// </summary>
		public class DocumentResponse
		{
			public string url { get; set; }

			public string title { get; set; }
		}
	}
}
