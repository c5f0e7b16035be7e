using CefSharp;
using CefSharp.WinForms;
using System;
using System.Threading.Tasks;

namespace SYNETOR.CBT.Core.ClientBiz.Browser
{
	public static class CefSharpExtend
	{
		/// <summary>
		/// Runs with no timeout.
		/// </summary>
		public static async Task<object> EvaluateScript(this ChromiumWebBrowser wb, string script, params object[] args)
		{
			return await wb.EvaluateScript(null, script, args);
		}

		public static async Task<object> EvaluateScript(this ChromiumWebBrowser wb, TimeSpan? timeout, string script, params object[] args)
		{
			var result = default(object);
			await wb.EvaluateScriptAsync(timeout, script ,args)
				.ContinueWith(res =>
				{
					if (!res.IsFaulted)
					{
						// Yields the script result, null when there is none. A failed script throws
						// its message. A faulted task leaves the result null.
						if (!res.Result.Success) throw new System.Exception(res.Result.Message);
						result = res.Result.Result;
					}
				});
			return result;
		}
	}
}
