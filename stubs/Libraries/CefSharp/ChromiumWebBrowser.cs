// Stand-in for CefSharp's WinForms browser (CefSharp.WinForms.ChromiumWebBrowser): a plain control, not a renderer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    /// <summary>
    /// 显示页面文字，页面里每个 &lt;div class="interaction" data-sid=".." data-type=".."&gt; 显示为一个作答框、一个标记框和标记说明。
    /// 页面函数（set/getInteraction…、enterReviewMode）由每个交互的状态回答，在调用线程上执行，不等待界面线程；
    /// 页面引用的运行脚本（&lt;script src&gt;）不在页面目录里时，这些函数未定义。标记状态：0 未标记，1 已标记。
    /// </summary>
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public const int FlagOff = 0, FlagOn = 1;

        static readonly Regex InteractionTag = new Regex("<div class=\"interaction\" data-sid=\"(?<sid>[^\"]*)\" data-type=\"(?<type>[^\"]*)\">(?<body>.*?)</div>",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);
        static readonly Regex ScriptTag = new Regex("<script[^>]*\\bsrc=\"(?<src>[^\"]+)\"", RegexOptions.IgnoreCase);

        class Field
        {
            public string Sid, Type, Prompt, Reply = "", FlagText = "";
            public int FlagState;
            public bool Done;
            public TextBox Input, FlagInput;
            public CheckBox Flag;
            public Label State;
        }

        readonly object _sync = new object();
        readonly FlowLayoutPanel _panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false };
        Dictionary<string, Field> _fields = new Dictionary<string, Field>();
        string _focus = "";
        bool _runtime, _review, _updating;

        public ChromiumWebBrowser(string address)
        {
            Address = address;
            Controls.Add(_panel);
        }

        public string Address { get; private set; }
        /// <summary>
        /// This stub never reads these settings; CefSharp applies them when it creates the browser.
        /// </summary>
        public BrowserSettings BrowserSettings { get; set; }
        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        bool IWebBrowser.LoadHtml(string html, string url)
        {
            Address = url;
            // This stub raises the load events synchronously on the calling thread; CefSharp
            // raises them on its own threads.
            Raise(LoadingStateChanged, new LoadingStateChangedEventArgs(true));
            // Chromium would render markup that has no <body> without a LoadError; this stub
            // reports one.
            if (string.IsNullOrEmpty(html) || html.IndexOf("<body", StringComparison.OrdinalIgnoreCase) < 0)
            {
                Raise(LoadError, new LoadErrorEventArgs(url, "ERR_INVALID_RESPONSE: 不是 HTML 页面"));
                Raise(LoadingStateChanged, new LoadingStateChangedEventArgs(false));
                return false;
            }
            var blocks = new List<object>();
            var fields = new Dictionary<string, Field>();
            int pos = 0;
            foreach (Match m in InteractionTag.Matches(html))
            {
                blocks.Add(Text(html.Substring(pos, m.Index - pos)));
                var f = new Field { Sid = WebUtility.HtmlDecode(m.Groups["sid"].Value), Type = m.Groups["type"].Value, Prompt = Text(m.Groups["body"].Value) };
                fields[f.Sid] = f;
                blocks.Add(f);
                pos = m.Index + m.Length;
            }
            blocks.Add(Text(html.Substring(pos)));
            bool runtime = ScriptTag.Matches(html).Cast<Match>().Any(m => File.Exists(Path.Combine(url ?? "", m.Groups["src"].Value)));
            lock (_sync)
            {
                _fields = fields;
                _focus = "";
                _runtime = runtime;
                _review = false;
            }
            OnUi(() => Show(blocks));
            Raise(LoadingStateChanged, new LoadingStateChangedEventArgs(false));
            return true;
        }

        JavascriptResponse IWebBrowser.CallFunction(string methodName, object[] args)
        {
            Field f = null;
            object result = null;
            lock (_sync)
            {
                if (!_runtime) return Fail("Uncaught ReferenceError: " + methodName + " is not defined");
                string sid = args != null && args.Length > 0 ? Convert.ToString(args[0]) : null;
                if (methodName == "enterReviewMode") _review = true;
                else if (methodName == "getInteractionFocus") result = _focus;
                else if (methodName == "setInteractionFocus") _focus = sid ?? "";
                else if (!methodName.StartsWith("setInteraction") && !methodName.StartsWith("getInteraction")) return Fail("Uncaught ReferenceError: " + methodName + " is not defined");
                else if (!_fields.TryGetValue(sid ?? "", out f)) return Fail("Uncaught TypeError: no interaction " + sid);
                else
                {
                    object value = args.Length > 1 ? args[1] : null;
                    switch (methodName)
                    {
                        case "setInteractionReplyContent": f.Reply = Convert.ToString(value); break;
                        case "setInteractionReplyState": f.Done = Convert.ToBoolean(value); break;
                        case "setInteractionFlagState": f.FlagState = Convert.ToInt32(value); break;
                        case "setInteractionFlagText": f.FlagText = Convert.ToString(value); break;
                        case "getInteractionReplyContent": result = f.Reply; break;
                        case "getInteractionFlagText": result = f.FlagText; break;
                        case "getInteractionFlagState": result = f.FlagState; break;
                        default: return Fail("Uncaught ReferenceError: " + methodName + " is not defined");
                    }
                }
            }
            if (methodName == "enterReviewMode") OnUi(() => { foreach (var x in _fields.Values) Refresh(x); });
            else if (methodName == "setInteractionFocus") OnUi(() => { Field x; if (_fields.TryGetValue(_focus ?? "", out x) && x.Input != null) x.Input.Focus(); });
            else if (f != null && methodName.StartsWith("set")) OnUi(() => Refresh(f));
            return new JavascriptResponse { Success = true, Result = result };
        }

        static JavascriptResponse Fail(string message)
        {
            return new JavascriptResponse { Success = false, Message = message };
        }

        void Raise<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            if (handler != null) handler(this, e);
        }

        /// <summary>在界面线程上执行，不等待</summary>
        void OnUi(Action action)
        {
            if (IsHandleCreated && InvokeRequired) BeginInvoke(action);
            else action();
        }

        static string Text(string html)
        {
            html = Regex.Replace(html, "<(script|style|title)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "<(br|/p|/li|/h\\d|/div|/ol|/ul)[^>]*>", "\n", RegexOptions.IgnoreCase);
            html = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", ""));
            return Regex.Replace(html, "\\s*\n\\s*", "\n").Trim();
        }

        void Show(List<object> blocks)
        {
            _panel.SuspendLayout();
            foreach (Control c in _panel.Controls.Cast<Control>().ToList()) c.Dispose();
            int width = Math.Max(200, _panel.ClientSize.Width - 30);
            foreach (var block in blocks)
            {
                var f = block as Field;
                if (f == null)
                {
                    if (((string)block).Length > 0) _panel.Controls.Add(new Label { AutoSize = true, MaximumSize = new Size(width, 0), Text = (string)block });
                    continue;
                }
                _panel.Controls.Add(new Label { AutoSize = true, MaximumSize = new Size(width, 0), Text = f.Prompt });
                f.Input = new TextBox { Width = width, Multiline = f.Type == "Text", Height = f.Type == "Text" ? 60 : 20, ReadOnly = f.Type == "FileOperation" };
                f.Flag = new CheckBox { Text = "标记", AutoSize = true };
                f.FlagInput = new TextBox { Width = Math.Max(80, width - 200) };
                f.State = new Label { AutoSize = true };
                var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
                row.Controls.AddRange(new Control[] { f.Flag, f.FlagInput, f.State });
                _panel.Controls.Add(f.Input);
                _panel.Controls.Add(row);
                Refresh(f);
                f.Input.TextChanged += (s, e) => { if (!_updating) lock (_sync) f.Reply = f.Input.Text; };
                f.FlagInput.TextChanged += (s, e) => { if (!_updating) lock (_sync) f.FlagText = f.FlagInput.Text; };
                f.Flag.CheckedChanged += (s, e) => { if (!_updating) lock (_sync) f.FlagState = f.Flag.Checked ? FlagOn : FlagOff; };
                f.Input.Enter += (s, e) => { lock (_sync) _focus = f.Sid; };
                f.FlagInput.Enter += (s, e) => { lock (_sync) _focus = f.Sid; };
            }
            _panel.ResumeLayout();
        }

        /// <summary>把交互的状态显示到控件上（界面线程）</summary>
        void Refresh(Field f)
        {
            if (f.Input == null || f.Input.IsDisposed) return;
            string reply, flagText;
            bool flag, done, review;
            lock (_sync)
            {
                reply = f.Reply; flagText = f.FlagText; flag = f.FlagState == FlagOn; done = f.Done; review = _review;
            }
            _updating = true;
            f.Input.Text = reply;
            f.FlagInput.Text = flagText;
            f.Flag.Checked = flag;
            f.State.Text = done ? "已完成" : "";
            f.Input.ReadOnly = review || f.Type == "FileOperation";
            f.Flag.Enabled = f.FlagInput.Enabled = !review;
            _updating = false;
        }

        /// <summary>控件得到焦点时交给有焦点的交互的作答框</summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Field f;
            lock (_sync) _fields.TryGetValue(_focus ?? "", out f);
            if (f != null && f.Input != null && !f.Input.IsDisposed) f.Input.Focus();
        }
    }
}
