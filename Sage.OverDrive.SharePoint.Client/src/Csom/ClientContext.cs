/*
 * Wraps a SharePoint client object model context for one site, adding a bearer token and an
 * optional user agent to every outgoing request and counting those requests. Callers queue work on
 * SPContext, run it with ExecuteWithRetry, which retries only HTTP 429 throttling, and turn a
 * server error held in an ExceptionHandlingScope into an exception with ThrowIfException. They
 * then record the outcome once, with either Complete or Failed. Dispose logs a context that got
 * neither and always disposes the inner context.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Diagnostics;
using Sage.OverDrive.SharePoint.Client.Properties;
using Sage.Core.Common.Exceptions;
using Microsoft.SharePoint.Client;

using SPClientContext = Microsoft.SharePoint.Client.ClientContext;

namespace Sage.OverDrive.SharePoint.Client.Csom
{
	internal class ClientContext : IDisposable
	{
		private const string Sites                  = "sites";
		private const string AuthorizationHeader    = "Authorization";
		private const string BearerPrefix           = "Bearer ";
		private const int    RetryCount             = 3;
		private const int    DefaultRetryAfterInMs  = 250;
		private const string RetryAfterHeaderName   = "Retry-After";

		private int _requestCount;
		private Guid _contextId;
		private string _operationName;
		private bool _isComplete;

		public ClientContext(string sharePointToken, string operationName, string hostUrl, string siteName, string userAgent)
		{
			_operationName = operationName;

			this.UserAgent = userAgent;

			// The site URL is host, then "sites", then the site name, so all work through this
			// context targets that one site.
			string siteUrl = this.BuildUrl(hostUrl, Sites, siteName);

			this.SPContext = new SPClientContext(siteUrl);

			this.SPContext.ExecutingWebRequest += (object o, WebRequestEventArgs e) =>
			{
				// The token exists only in this closure and is set again on every request the
				// inner context sends.
				e.WebRequestExecutor.RequestHeaders[AuthorizationHeader] = BearerPrefix + sharePointToken;

				if (!string.IsNullOrEmpty(this.UserAgent))
				{
					e.WebRequestExecutor.WebRequest.UserAgent=this.UserAgent;

				}
				_requestCount++;
			};
		}

		public SPClientContext SPContext { get; }

		public string UserAgent { get; set; }

		/// <summary>
		/// The id is created on first read, so a context that never logs never makes one; it ties
		/// together the log lines of one context.
		/// </summary>
		public Guid ContextId
		{
			get
			{
				if (_contextId.Equals(Guid.Empty))
				{
					_contextId = Guid.NewGuid();
				}

				return _contextId;
			}
		}

		/// <summary>
		/// Complete and Failed share one flag, so once either has been called, a second call to
		/// either throws.
		/// </summary>
		public void Complete()
		{
			if (_isComplete)
			{
				throw new InvalidOperationException();
			}

			_isComplete = true;
		}

		public void Failed(Exception ex)
		{
			if (_isComplete)
			{
				throw new InvalidOperationException();
			}

			this.Log(string.Format("Failed after {0} requests with message: {1}", _requestCount, ex.Message));
			_isComplete = true;
		}

		public void Dispose()
		{
			if (!_isComplete)
			{
				this.Log(string.Format("Did NOT complete after {0} requests", _requestCount));
				_isComplete = true;
			}

			this.SPContext.Dispose();
		}

		public void ExecuteWithRetry()
		{
			// With RetryCount 3 there are at most three ExecuteQuery calls; the default waits are
			// 250, 500 and 1000 ms. A third throttled attempt still sleeps before
			// SharePointRetryException is thrown.
			for (int retryAttempts = 0; retryAttempts < RetryCount; retryAttempts++)
			{
				try
				{
					SPContext.ExecuteQuery();
					return;
				}
				catch (WebException ex)
				{
					var response = ex.Response as HttpWebResponse;

					if (response != null && response.StatusCode == (HttpStatusCode)429)
					{
						// The server is throttling our requests and asks us
						// to wait before retrying. The wait time may be given
						// in the optional Retry-After HTTP response header.

						int sleepDurationInMs = DefaultRetryAfterInMs * (int)Math.Pow(2, retryAttempts);

						// if the optional Retry-After header holds a number of
						// seconds, use it instead of the default backoff

						string retryAfterSeconds = response.GetResponseHeader(RetryAfterHeaderName);

						decimal retryAfterValue;

						if (!string.IsNullOrEmpty(retryAfterSeconds) && decimal.TryParse(retryAfterSeconds, out retryAfterValue))
						{
							// A header of "2" gives 2000 ms and "1.5" gives 1500 ms; a value that
							// does not parse as a number keeps the exponential wait.
							sleepDurationInMs = (int)(1000 * retryAfterValue);
						}

						this.Log(string.Format(Resources.InfoThrottled, sleepDurationInMs));
						Thread.Sleep(sleepDurationInMs);
					}
					else
					{
						throw;
					}

					continue;
				}
			}

			throw new SharePointRetryException(string.Format(Resources.ErrorRetryLimitExceeded, RetryCount));
		}

		public void ThrowIfException(ExceptionHandlingScope scope)
		{
			if (!scope.HasException)
			{
				return;
			}

			// A server ArgumentException is reported as ResourceNotFoundException; every type name
			// not matched here becomes a plain Exception.
			switch (scope.ServerErrorTypeName)
			{
				case "System.UnauthorizedAccessException":
					throw new UnauthorizedAccessException(scope.ErrorMessage);

				case "System.ArgumentException":
					throw new ResourceNotFoundException(scope.ErrorMessage);
				default:
					throw new Exception(string.Format("Generic SharePoint Error: {0}", scope.ErrorMessage));
			}
		}


		private string BuildUrl(string hostUrl, params string[] segments)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(hostUrl);

			foreach (string s in segments)
			{
				if (!string.IsNullOrEmpty(s))
				{
					if (s[0] != '/')
					{
						sb.Append('/');
					}

					sb.Append(s);
				}
			}
				
			return sb.ToString();
		}

		private void Log(string message)
		{
			Trace.WriteLine(string.Format("SharePointClient {0} {1}", this.ContextId, message));
		}
	}
}
