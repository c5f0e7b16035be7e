/*
 * Hosts a Chromium browser control that renders one exam paper page from HTML and keeps the page's
 * answer fields in step with Interaction objects. LoadPage pushes the HTML into the browser and
 * blocks until a load-finished or load-error callback signals the shared AutoResetEvent, retrying
 * on timeout or error. It then writes each bound reply into the page through JavaScript calls.
 * SyncReply later reads the fields back, updates each Interaction and publishes changes and the
 * focused field through Rx subjects. The currentPage field links the two directions: reads are
 * skipped until a page has been set.
 */
using CefSharp;
using CefSharp.WinForms;
using SYNETOR.CBT.Core.ClientBiz.Exception;
using SYNETOR.CBT.Core.ClientBiz.Interface;
using SYNETOR.CBT.Core.ClientBiz.TestingPaper;
using SYNETOR.CBT.Core.DomainModel.Entity;
using log4net;
using System;
using System.Configuration;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SYNETOR.CBT.Core.ClientBiz.Engine.Timer;

namespace SYNETOR.CBT.Core.ClientBiz.Browser
{
    public class PaperPageWebkit : UserControl
    {
        protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(PaperPageWebkit));

        /// <summary>
        /// Milliseconds LoadPage waits for one load attempt; the PaperPageWebkit.LoadPageTimeOut
        /// app setting can override it.
        /// </summary>
        public int LoadPageTimeOut { get; set; } = 10000;

        /// <summary>
        /// Number of load attempts, not extra retries: with the default 3 and a 10000 ms timeout, a
        /// page that never loads blocks LoadPage for about 30 seconds.
        /// </summary>
        public int LoadPageRetryTime { get; set; } = 3;

        /// <summary>
        /// Signalled from the browser's callbacks and waited on by LoadPage; it is reset before
        /// each attempt so a leftover signal from an earlier load cannot end the wait early.
        /// </summary>
        private AutoResetEvent loadPageEvent = new AutoResetEvent(false);
        private ChromiumWebBrowser wb;
        /// <summary>
        /// Set by Wb_LoadError and cleared before each attempt; a non-null value after the wait
        /// marks that attempt as failed.
        /// </summary>
        private LoadErrorEventArgs loadError;
        /// <summary>
        /// Page whose interactions SyncReply and GetFocusedInteraction read; cleared while a load
        /// attempt runs.
        /// </summary>
        private PaperPage currentPage;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Raised by SyncReply for each Interaction whose SetReply reported a change; callers see
        /// it only through ReplyChanged, so they cannot emit on it.
        /// </summary>
        private Subject<Interaction> subjectReplyChanged = new Subject<Interaction>();

        /// <summary>
        /// Carries the local time of each SyncReply call together with the sid the page reports as
        /// focused.
        /// </summary>
        private Subject<Tuple<DateTime, string>> subjectFocusedInteraction = new Subject<Tuple<DateTime, string>>();

        public IObservable<Interaction> ReplyChanged { get { return this.subjectReplyChanged.AsObservable(); } }

        public IObservable<Tuple<DateTime, string>> FocusedInteraction { get { return this.subjectFocusedInteraction.AsObservable(); } }

        public PaperPageWebkit()
        {
            this.InitializeComponent();
            this.InitializeComponentEx();
            string configValue = null;

            // Settings are read once, after the browser exists; a missing or empty key keeps the
            // default, while a non-numeric value makes Convert.ToInt32 throw from the constructor.
            configValue = ConfigurationManager.AppSettings[
                String.Format("{0}.{1}", "PaperPageWebkit", "LoadPageTimeOut")];
            if (!String.IsNullOrEmpty(configValue))
            {
                this.LoadPageTimeOut = Convert.ToInt32(configValue);
            }

            configValue = ConfigurationManager.AppSettings[
                String.Format("{0}.{1}", "PaperPageWebkit", "LoadPageRetryTime")];
            if (!String.IsNullOrEmpty(configValue))
            {
                this.LoadPageRetryTime = Convert.ToInt32(configValue);
            }
        }

        private void Wb_LoadError(object sender, LoadErrorEventArgs e)
        {
            log.Error(e);
            // The error is stored before the event is set, so the waiting LoadPage thread finds it
            // when it wakes.
            this.loadError = e;
            this.loadPageEvent.Set();
        }

        private void Wb_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            log.Debug("LoadHtml Webkit IsLoading:" + e.IsLoading);
            // Only the change to not-loading ends the wait; the IsLoading true notification at the
            // start of a load is ignored.
            if (e.IsLoading == false)
            {
                this.loadPageEvent.Set();
            }
        }

        protected void InitializeComponentEx()
        {
            // Starts with an empty address, so content arrives only through LoadHtml in LoadPage;
            // the handlers are attached here, before any page can be loaded.
            this.wb = new ChromiumWebBrowser(String.Empty)
            {
                BrowserSettings = new BrowserSettings()
                {
                    ApplicationCache = CefState.Disabled,
                    FileAccessFromFileUrls = CefState.Enabled,
                    Javascript = CefState.Enabled,
                    LocalStorage = CefState.Disabled,
                    WebSecurity = CefState.Disabled,
                    JavascriptDomPaste = CefState.Enabled
                },
                Dock = DockStyle.Fill,
                Parent = this
            };
            this.wb.LoadError += Wb_LoadError;
            this.wb.LoadingStateChanged += Wb_LoadingStateChanged;
        }

        public void LoadPage(PaperPage page, string paperPagePath)
        {
            System.Exception lException = null;
            this.loadError = null;

            // LoadHtml is given this path as the page's base location; the trailing backslash
            // makes relative links resolve inside the folder, e.g. Paper becomes Paper\.
            if (!paperPagePath.EndsWith(@"\"))
            {
                paperPagePath = paperPagePath + @"\";
            }

            for (int retryTime = 1; retryTime <= this.LoadPageRetryTime; retryTime++)
            {
                // Each attempt starts clean: the previous exception and error are dropped, and
                // currentPage is cleared so SyncReply does nothing while the page loads.
                lException = null;
                this.loadError = null;
                this.currentPage = null;
                this.loadPageEvent.Reset();
                log.Debug("LoadHtml Begin");
                this.wb.LoadHtml(page.Content, paperPagePath);
                // WaitOne returns false when neither callback fired within LoadPageTimeOut; the
                // loop then tries again, and only the last attempt's exception is kept.
                if (this.loadPageEvent.WaitOne(this.LoadPageTimeOut) == false)
                {
                    log.Debug("LoadHtml Timeout");
                    lException = new LoadPageException("加载试卷页面超时。");
                }
                else
                {
                    if (this.loadError == null)
                    {
                        // A signal with no stored error means the load finished, so the remaining
                        // attempts are skipped and lException stays null.
                        break;
                    }
                    else
                    {
                        log.Debug("LoadHtml Error");
                        lException = new LoadPageException("加载试卷页面出错，错误信息：\r\n" + this.loadError.ErrorText);
                    }
                }
            }
            log.Debug("LoadHtml End");

            // currentPage is set whether or not loading succeeded, so later SyncReply calls read
            // from this page either way.
            this.currentPage = page;

            if (lException == null)
            {
                // Restores each saved reply into the page: content, done state, check status as
                // its integer value, and check text, with a null text sent as empty. Each call
                // blocks until its script finishes.
                foreach (Interaction iItem in page.Interactions)
                {
                    var reply = iItem.BindReply;
                    if (reply != null)
                    {
                        this.SetInteractionReplyContent(iItem.Sid, reply.Data);
                        this.SetInteractionReplyState(iItem.Sid, reply.ReplyStatus == ReplyStatusEnum.Done);
                        this.SetInteractionFlagState(iItem.Sid, (int)reply.CheckStatus);
                        this.SetInteractionFlagText(iItem.Sid, reply.CheckText ?? String.Empty);

                    }
                }
            }
            else
            {
                // After a failed load the same restore is still attempted, but any exception from
                // it is discarded, so the caller receives the LoadPageException instead.
                try
                {
                    foreach (Interaction iItem in page.Interactions)
                    {
                        var reply = iItem.BindReply;
                        if (reply != null)
                        {
                            this.SetInteractionReplyContent(iItem.Sid, reply.Data);
                            this.SetInteractionReplyState(iItem.Sid, reply.ReplyStatus == ReplyStatusEnum.Done);
                            this.SetInteractionFlagState(iItem.Sid, (int)reply.CheckStatus);
                            this.SetInteractionFlagText(iItem.Sid, reply.CheckText ?? String.Empty);

                        }
                    }
                }
                catch (System.Exception)
                {

                }
                throw lException;
            }
        }

        private void EnterReviewMode()
        {
            this.wb.EvaluateScriptAsync("enterReviewMode").Wait();
        }

        private void SetInteractionReplyContent(string interactionSid, string value)
        {
            // Calls a page-side JavaScript function by name with the given arguments and blocks
            // the calling thread until it completes; the other Set methods follow the same
            // pattern.
            this.wb.EvaluateScriptAsync("setInteractionReplyContent", interactionSid, value).Wait();
        }

        private void SetInteractionReplyState(string interactionSid, bool value)
        {
            this.wb.EvaluateScriptAsync("setInteractionReplyState", interactionSid, value).Wait();
        }

        public void SetInteractionFlagState(string interactionSid, int value)
        {
            this.wb.EvaluateScriptAsync("setInteractionFlagState", interactionSid, value).Wait();
        }

        public void SetInteractionFlagText(string interactionSid, string value)
        {
            this.wb.EvaluateScriptAsync("setInteractionFlagText", interactionSid, value).Wait();
        }

        public void SetInteractionFocus(string interactionSid)
        {
            // Focuses the field inside the page, then gives keyboard focus to the browser control
            // itself so the field can receive input.
            this.wb.EvaluateScriptAsync("setInteractionFocus", interactionSid).Wait();
            this.wb.Focus();
        }

        public string GetFocusedInteraction()
        {
            // Returns null before any page has been set; otherwise it blocks on the script and
            // casts its result to a string sid.
            if (this.currentPage == null || this.currentPage.Interactions == null)
            {
                return null;
            }
            return (string)this.wb.EvaluateScriptAsync("getInteractionFocus").Result.Result;
        }

        public async Task SyncReply()
        {
            if (this.currentPage == null || this.currentPage.Interactions == null)
            {
                return;
            }

            // The focused sid is read and published before any replies are read, stamped with the
            // local time of this call.
            string currentFocusedInteractionSid = (string)await this.wb.EvaluateScript("getInteractionFocus");

            this.subjectFocusedInteraction.OnNext(new Tuple<DateTime, string>(DateTime.Now, currentFocusedInteractionSid));

            foreach (Interaction iItem in this.currentPage.Interactions)
            {
                var replyContent = await this.wb.EvaluateScript("getInteractionReplyContent", iItem.Sid);
                String replyText = Convert.ToString(replyContent);

                var flagText = await this.wb.EvaluateScript("getInteractionFlagText", iItem.Sid);
                String checkText = Convert.ToString(flagText);

                var flagState = await this.wb.EvaluateScript("getInteractionFlagState", iItem.Sid);
                var flagStateValue=0;
                // The page may report the flag as a number or as text. An int is used directly,
                // and a string such as "2" is parsed to 2. A value that fails to parse stops the
                // sync with an exception naming the interaction sid.
                if(flagState is int)
                {
                    flagStateValue = (int)flagState;
                }
                else if(Int32.TryParse((string)flagState,out flagStateValue))
                {
                    	// string convert ok
                }
                else
                {
                    throw new System.Exception(String.Format("未取到页面标识：{0}", iItem.Sid));
                }
                // The integer is cast to CheckStatusEnum without a range check.
                var checkStatus = (CheckStatusEnum)flagStateValue;

                // File-operation replies are changed only while holding the lock
                // TimerSynchronizeContext returns for this sid; if it is not free within WaitTime,
                // the sync stops with an exception.
                if (iItem.InteractionType == QB.DomainModel.Entity.InteractionType.FileOperation)
                {
                    object fileLock = TimerSynchronizeContext.GetFileOperationInteractionUpdateLock(iItem.Sid);
                    if (!Monitor.TryEnter(fileLock, TimerSynchronizeContext.WaitTime))
                    {
                        throw new System.Exception("未能在设定的时间内获取FileOperationInteractionUpdateLock，操作被取消。");
                    }

                    try
                    {
                        // The page does not decide the done state of a file-operation reply: the
                        // existing status is kept, and NotDone is used when no reply is bound yet.
                        ReplyStatusEnum replyStatus = ReplyStatusEnum.NotDone;
                        if (iItem.BindReply != null)
                        {
                            replyStatus = iItem.BindReply.ReplyStatus;
                        }

                        if (iItem.SetReply(replyText, replyStatus, checkStatus, checkText))
                        {
                            this.subjectReplyChanged.OnNext(iItem);
                        }
                    }
                    finally
                    {
                        // Released in finally so that a throwing SetReply or ReplyChanged
                        // subscriber cannot leave the lock held.
                        Monitor.Exit(fileLock);
                    }
                }
                else
                {
                    // Other interaction types always pass NotDone as the status; a true result
                    // from SetReply is what triggers a ReplyChanged notification.
                    if (iItem.SetReply(replyText, ReplyStatusEnum.NotDone, checkStatus, checkText))
                    {
                        this.subjectReplyChanged.OnNext(iItem);
                    }
                }
            }
        }

        private void SetFileOperationInteractionReplyState(Interaction interaction)
        {
            // Ignores notifications that arrive before a page is loaded and those for interactions
            // that are not on the current page.
            if (this.currentPage == null || !this.currentPage.Interactions.Exists(x => x.Sid == interaction.Sid))
            {
                return;
            }
            // Done only when a reply is bound and marked Done; an interaction with no reply shows
            // as not done.
            var isDone = (interaction.BindReply != null && interaction.BindReply.ReplyStatus == ReplyStatusEnum.Done);
            this.SetInteractionReplyState(interaction.Sid, isDone);
        }

        public void RegisterActionOnFileOperationStateChanged(IObservable<Interaction> fileOperationInteraction)
        {
            // ObserveOn uses the SynchronizationContext current at registration, so the page
            // updates run on the thread that called this; the subscription lives until the control
            // is disposed.
            var subscription = fileOperationInteraction.ObserveOn(SynchronizationContext.Current).Subscribe(SetFileOperationInteractionReplyState);
            this.Disposed += delegate (object sender, EventArgs e)
            {
                subscription.Dispose();
            };
        }

        public void FocusWebkit()
        {
            this.wb.Focus();
        }



        /// <summary>
        /// Disposes designer components; the browser is a child control, so base.Dispose releases
        /// it along with the other children.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PaperPageWebkit
            // 
            this.Name = "PaperPageWebkit";
            this.Size = new System.Drawing.Size(155, 161);
            this.ResumeLayout(false);

        }
    }
}
