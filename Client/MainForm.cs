using log4net;
using SYNETOR.CBT.Core.ClientBiz;
using SYNETOR.CBT.Core.ClientBiz.AutomationTest;
using SYNETOR.CBT.Core.ClientBiz.Browser;
using SYNETOR.CBT.Core.ClientBiz.Engine;
using SYNETOR.CBT.Core.ClientBiz.Exception;
using SYNETOR.CBT.Core.ClientBiz.UI;
using SYNETOR.CBT.Core.ClientBiz.Utils;
using System;
using System.Drawing;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SYNETOR.CBT.Client
{
    /// <summary>
    /// 考试主窗口：考生信息、剩余时间、交卷，题号导航，试卷页面，上一题/下一题/上一页/下一页。
    /// </summary>
    public class MainForm : Form
    {
        static ILog _log = LogManager.GetLogger(typeof(MainForm));

        private TestEngine _engine;
        private IContoller _ctl;
        private AutomationCase _auto;
        private bool _automation;
        private bool _devMode;
        /// <summary>
        /// _committing blocks a second commit while one runs; _finished blocks any later one and
        /// lets the form close.
        /// </summary>
        private bool _committing;
        private bool _finished;

        private PaperPageWebkit _browser = new PaperPageWebkit { Dock = DockStyle.Fill };
        private InteractionNavigator _navigator = new InteractionNavigator { Dock = DockStyle.Fill };
        private Panel _navigatorHost = new Panel { Dock = DockStyle.Top, Height = InteractionNavigatorButton.BtnHeight };
        private Label _lblTime = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 14) };
        private Label _lblStatus = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
        private FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true, WrapContents = false };
        private Button _btnCommit = new Button { Text = "交卷", Dock = DockStyle.Right, Width = 100 };

        public MainForm(TestEngine engine, LoginEngine login, IContoller ctl, bool devMode, AutomationCase auto, bool automation)
        {
            _engine = engine;
            _ctl = ctl;
            _devMode = devMode;
            _auto = auto;
            _automation = automation;

            Text = "考试系统";
            Size = new Size(1024, 720);
            WindowState = FormWindowState.Maximized;
            if (!devMode)
            {
                // 考试模式：全屏置顶，考试结束前不能关闭
                FormBorderStyle = FormBorderStyle.None;
                TopMost = true;
                StartPosition = FormStartPosition.Manual;
                Bounds = Screen.PrimaryScreen.Bounds;
            }

            var top = new Panel { Dock = DockStyle.Top, Height = 60 };
            top.Controls.Add(_lblTime);
            top.Controls.Add(new Label { Dock = DockStyle.Left, AutoSize = true, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(8, 20, 8, 0),
                Text = string.Format("考生：{0}    座位号：{1}", login.CandidateTest.Code, engine.GetSeatNumber()) });
            top.Controls.Add(new PictureBox { Dock = DockStyle.Left, Width = 48, SizeMode = PictureBoxSizeMode.Zoom, Image = login.CandidatePhoto });
            top.Controls.Add(_btnCommit);
            // The commit button asks for confirmation; time-out and automation commit without
            // asking.
            _btnCommit.Click += (s, e) => Commit(true);

            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            AddButton("上一页", () => _engine.GoToPriorPage());
            AddButton("上一题", () => _engine.GoToPriorInteraction());
            AddButton("下一题", () => _engine.GoToNextInteraction());
            AddButton("下一页", () => _engine.GoToNextPage());
            bottom.Controls.Add(_lblStatus);
            bottom.Controls.Add(_buttons);

            // 后加入的先停靠：顶部信息栏在最上，导航在其下，页面填满其余部分
            Controls.Add(_browser);
            Controls.Add(_navigatorHost);
            Controls.Add(top);
            Controls.Add(bottom);

            _engine.TestClock.OnTimerTick += OnTimerTick;
            // Shows the time once before the first tick; the handle does not exist yet, so a zero
            // remainder cannot commit here.
            ShowTime(_engine.TestClock.TotalLength, _engine.TestClock.ElapseLength);

            // 开发模式：Alt+F10缩小主窗口并显示试卷信息和时钟窗口
            _ctl.RegisterShowClientData(this, () =>
            {
                var r = Screen.GetWorkingArea(this);
                WindowState = FormWindowState.Normal;
                // Right half of the working area, 300 pixels short: a 1920×1040 area at 0,0 gives
                // bounds 960,0,960,740.
                Bounds = new Rectangle(r.X + r.Width / 2, r.Y, r.Width / 2, r.Height - 300);
            });
        }

        private void AddButton(string text, Action action)
        {
            var button = new Button { Text = text, Width = 90 };
            button.Click += (s, e) => Navigate(action);
            _buttons.Controls.Add(button);
        }

        /// <summary>
        /// 页面加载失败只提示，考生可以再次切换
        /// </summary>
        private void Navigate(Action action)
        {
            try
            {
                // Only LoadPageException is caught; any other exception from navigation reaches
                // the caller.
                action();
            }
            catch (LoadPageException e)
            {
                _log.Error("加载页面失败", e);
                _lblStatus.Text = e.Message;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // 浏览器和导航的订阅都要在界面线程上建立
            _engine.Browser = _browser;
            _browser.RegisterActionOnFileOperationStateChanged(_engine.FileOperationStateChanged);
            // The navigator refreshes on both reply and file-operation state changes, merged into
            // one stream.
            _navigator.Initialize(_engine.ReplyChanged.Merge(_engine.FileOperationStateChanged), _engine.CurrentPageChanged,
                _engine.Paper, _engine.MinInteractionViewSeq, _engine.MaxInteractionViewSeq);
            _navigator.InteractionNavigate.Subscribe(x => Navigate(() => _engine.GoToInteraction(x)));
            _navigator.SizeChanged += (s, ev) => _navigatorHost.Height = _navigator.GetHeight();
            _navigatorHost.Controls.Add(_navigator);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Navigate(() => _engine.GoToInteraction(_engine.MinInteractionViewSeq));
            if (_automation)
                BeginInvoke((Action)RunAutomation);
        }

        /// <summary>
        /// 自动化测试：依次走过每道题和若干随机切换，然后交卷（Alt+F9停止后不交卷）
        /// </summary>
        private void RunAutomation()
        {
            try
            {
                _auto.TestItem(_engine, _engine.MinInteractionViewSeq, _engine.MaxInteractionViewSeq, _engine.MinPageSeq, _engine.MaxPageSeq);
            }
            catch (System.Exception e)
            {
                _log.Error("自动化测试切题出错", e);
            }
            // Errors while switching are only logged; the commit still follows unless the run was
            // stopped.
            if (_auto.Next)
                Commit(false);
        }

        private void OnTimerTick(int totalLength, int elapseLength)
        {
            // 时钟线程：只投递到界面线程，不等待
            if (IsHandleCreated)
                BeginInvoke((Action)(() => ShowTime(totalLength, elapseLength)));
        }

        private void ShowTime(int totalLength, int elapseLength)
        {
            // A total length of int.MaxValue means no time limit; the time-out commit never
            // happens.
            if (totalLength == int.MaxValue)
            {
                _lblTime.Text = "不限时";
                return;
            }
            // Clamped at zero: 3600 total and 3605 elapsed shows 00:00:00 and commits without
            // asking.
            int remain = Math.Max(0, totalLength - elapseLength);
            _lblTime.Text = "剩余时间 " + TimeSpan.FromSeconds(remain).ToString(@"hh\:mm\:ss");
            if (remain == 0 && IsHandleCreated)
                Commit(false);
        }

        /// <summary>
        /// 交卷：在后台线程提交，显示进度；评分出错时以评分错误关闭考试会话
        /// </summary>
        private async void Commit(bool ask)
        {
            // Ticks keep arriving after time-out; these flags make the repeated calls return at
            // once.
            if (_committing || _finished)
                return;
            if (ask && MessageBox.Show(this, "确定要交卷吗？", "交卷", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;
            _committing = true;
            _btnCommit.Enabled = _buttons.Enabled = _navigator.Enabled = false;
            // Captured on the UI thread, so progress messages from the background commit update
            // the label there.
            var info = _engine.CommitTestInfo.ObserveOn(SynchronizationContext.Current).Subscribe(ShowCommitInfo);
            string message;
            try
            {
                message = await Task.Run(() =>
                {
                    var markError = _engine.CommitTest();
                    if (markError == null)
                        return "交卷成功";
                    _log.Error("评分出错", markError);
                    // A mark error still ends the exam: the session is closed and the message is
                    // shown as the result.
                    _engine.CloseTestSessionOnMarkError();
                    return "评分出错：" + markError.Message;
                });
            }
            catch (System.Exception e)
            {
                _log.Error("交卷失败", e);
                _lblStatus.Text = "交卷失败：" + e.Message;
                // Only a thrown exception re-enables the controls, so the candidate can commit
                // again.
                _committing = false;
                _btnCommit.Enabled = _buttons.Enabled = _navigator.Enabled = true;
                return;
            }
            finally
            {
                info.Dispose();
            }
            _finished = true;
            _lblStatus.Text = message;
            _log.Info(message);
            if (_automation)
            {
                _auto.Message = message;
                // No message box in automation; the exit is handed to TimerHelper.Once with the
                // configured interval.
                TimerHelper.Once(Application.Exit, _auto.SkipForm_Interval);
            }
            else
            {
                MessageBox.Show(this, message, "交卷");
                Application.Exit();
            }
        }

        private void ShowCommitInfo(string info)
        {
            const string begin = "#**#CommitTestBegin#**#";
            // Example: "#**#CommitTestBegin#**#120" shows 正在评分（最长120秒）; other messages appear
            // unchanged.
            _lblStatus.Text = info.StartsWith(begin) ? string.Format("正在评分（最长{0}秒）", info.Substring(begin.Length)) : info;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Outside dev mode a user close is refused until the commit finishes; Application.Exit
            // and other close reasons pass.
            if (!_finished && !_devMode && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                return;
            }
            base.OnFormClosing(e);
            // Unhooked first so no tick posts to a closing form.
            _engine.TestClock.OnTimerTick -= OnTimerTick;
            try
            {
                // Failures here are only logged so the screen still gets unlocked below.
                _engine.LeaveCurrentPageBeforeWebkitDisposed();
            }
            catch (System.Exception ex)
            {
                _log.Error("离开当前页面出错", ex);
            }
            _ctl.UnlockScreen();
        }
    }
}
