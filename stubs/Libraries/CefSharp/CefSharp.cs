// Stand-in for CefSharp's core API (CefSharp): settings, load events, and the script calls a page answers.
using System;
using System.Threading.Tasks;

namespace CefSharp
{
    public enum CefState { Default, Enabled, Disabled }

    public class BrowserSettings
    {
        public CefState ApplicationCache { get; set; }
        public CefState FileAccessFromFileUrls { get; set; }
        public CefState Javascript { get; set; }
        public CefState LocalStorage { get; set; }
        public CefState WebSecurity { get; set; }
        public CefState JavascriptDomPaste { get; set; }
    }

    /// <summary>无需初始化：浏览器是普通控件</summary>
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize()
        {
            // CefSharp starts Chromium here; this stub only sets the flag and always returns true.
            return IsInitialized = true;
        }

        public static void Shutdown()
        {
            IsInitialized = false;
        }
    }

    public interface IWebBrowser
    {
        string Address { get; }
        bool LoadHtml(string html, string url);
        JavascriptResponse CallFunction(string methodName, object[] args);
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(string failedUrl, string errorText)
        {
            FailedUrl = failedUrl;
            ErrorText = errorText;
        }

        public string FailedUrl { get; private set; }
        public string ErrorText { get; private set; }

        public override string ToString()
        {
            return FailedUrl + ": " + ErrorText;
        }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; private set; }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public object Result { get; set; }
        public string Message { get; set; }
    }

    public static class WebBrowserExtensions
    {
        /// <summary>显示 HTML；url 是页面所在目录，相对引用按它解析。加载事件在调用线程上同步引发。</summary>
        public static bool LoadHtml(this IWebBrowser browser, string html, string url)
        {
            return browser.LoadHtml(html, url);
        }

        /// <summary>调用页面函数 methodName(args)，不经过界面线程，立即完成</summary>
        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, string methodName, params object[] args)
        {
            return Task.FromResult(browser.CallFunction(methodName, args));
        }

        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, TimeSpan? timeout, string methodName, params object[] args)
        {
            // The timeout is ignored here; CefSharp fails the task once it elapses.
            return Task.FromResult(browser.CallFunction(methodName, args));
        }
    }
}
