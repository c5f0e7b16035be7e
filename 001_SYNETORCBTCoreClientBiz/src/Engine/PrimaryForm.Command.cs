/*
 * Handles navigation and submission during the exam. It tracks the current page and interaction,
 * moves between them through the embedded browser, and publishes each change as an (old, new) pair
 * on Rx subjects. Leaving a page stops the view-sync and page-action timers and records the page's
 * duration. Entering a page loads it in the browser, restarts those timers for that page and
 * focuses an interaction. Focus callbacks from the browser are ignored when they are no newer than
 * a timestamp that each programmatic navigation refreshes. Submission saves file-operation state,
 * stops all timers, checks material signatures, marks replies on a worker thread under a time
 * limit, saves the replies and closes the session only when marking raised no error.
 */
using System.Threading.Tasks;

namespace SYNETOR.CBT.Core.ClientBiz.Engine
{
    using log4net;
    using SYNETOR.CBT.Core.ClientBiz.Engine.Timer;
    using SYNETOR.CBT.Core.DomainModel.Entity;
    using SYNETOR.CBT.Core.ClientBiz.TestingPaper;
    using SYNETOR.CBT.Core.ClientBiz.Utils;
    using SYNETOR.CBT.Core.DomainService;
    using SYNETOR.CBT.Core.DomainService.Interface;
    using SYNETOR.CBT.Core.ClientBiz.Browser;
    using SYNETOR.CBT.Core.ClientBiz.Properties;
    using SYNETOR.Infrastructure.EncriptAndCompress;
    using SYNETOR.Infrastructure.IO;
    using SYNETOR.Infrastructure.IO.Compression;
    using SYNETOR.Infrastructure.OS;
    using SYNETOR.Infrastructure.Office;
    using SYNETOR.Infrastructure.Rsync;
    using SYNETOR.QB.DomainModel;
    using SYNETOR.QB.DomainModel.Entity;
    using SYNETOR.QB.DomainModel.PaperBind;
    using SYNETOR.QB.FileOperationItem.Mark.Interface;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Text;
    using Interaction = SYNETOR.CBT.Core.ClientBiz.TestingPaper.Interaction;

    public partial class TestEngine
    {
        /// <summary>
        /// Filled lazily by GetSeatNumber; once non-null it is returned without asking again.
        /// </summary>
        private string _seatNumber;
        /// <summary>
        /// Used time already recorded on the session when it was created or resumed; the clock tick
        /// handler and RefreshAddedTimeLength add to it or subtract it.
        /// </summary>
        private int _initialUsedTimeLength;

        /// <summary>
        /// Merges the exception streams of eight timers into one sequence. Each pair carries a key
        /// with the exception. A new merged observable is built on every read of the property.
        /// </summary>
        public IObservable<KeyValuePair<string, Exception>> TimerExceptionRaise {
            get {
                return Observable.Merge(this.CommitCandidateReplyTimer.ExceptionRaise
                    , this.CommitPageActionTimer.ExceptionRaise
                    , this.CommitUsedTimeTimer.ExceptionRaise
                    , this.DetermineFileOperationReplyStateTimer.ExceptionRaise
                    , this.RsyncUploadTimer.ExceptionRaise
                        , this.SyncReplyFromViewTimer.ExceptionRaise
                        , this.ProcessMonitorTimer.ExceptionRaise
                        , this.InputRecordTimer.ExceptionRaise);
            }
        }

        /// <summary>
        /// Raises whenever the file-operation state timer decides that the state of a watched
        /// interaction has changed.
        /// </summary>
        public IObservable<Interaction> FileOperationStateChanged {
            get {
                return DetermineFileOperationReplyStateTimer.StateChanged;
            }
        }

        /// <summary>
        /// Passes the browser's reply stream through, so Browser must be assigned before this is
        /// read.
        /// </summary>
        public IObservable<Interaction> ReplyChanged {
            get {
                return Browser.ReplyChanged;
            }
        }

        /// <summary>
        /// Subscription to the current browser's focus stream; it is disposed whenever another
        /// browser is assigned.
        /// </summary>
        private IDisposable browserSubscription;

        private Browser.PaperPageWebkit _browser;
        public Browser.PaperPageWebkit Browser {
            get { return _browser; }
            set {
                // Drops the old browser's focus feed first, so focus events from a replaced
                // browser no longer reach this engine.
                if (browserSubscription != null) browserSubscription.Dispose();
                _browser = value;
                // Focus callbacks are posted to the synchronization context of the thread that
                // assigns the property, so OnFocusedInteraction runs there.
                if (_browser != null) browserSubscription = _browser.FocusedInteraction.
                    ObserveOn(System.Threading.SynchronizationContext.Current).
                    Subscribe(OnFocusedInteraction);
            }
        }

        /// <summary>
        /// Each event is (previous, new). Either side may be null, for example when nothing was
        /// focused before.
        /// </summary>
        public IObservable<KeyValuePair<Interaction,Interaction>> CurrentInteractionChanged { get { return _subjectCurrentInteractionChanged.AsObservable(); } }
        public IObservable<KeyValuePair<PaperPage, PaperPage>> CurrentPageChanged { get { return _subjectCurrentPageChanged.AsObservable(); } }

        #region 可见
        /// <summary>
        /// Setting the lower limit also derives MinPageSeq from the page holding the interaction
        /// with that ViewSeq. For example, ViewSeq 1 on page 1 gives MinPageSeq 1. Paper must
        /// already be loaded.
        /// </summary>
        public int MinInteractionViewSeq { get { return _minInteractionViewSeq; } set { _minInteractionViewSeq = value; MinPageSeq = Paper.Interactions.FirstOrDefault(x => x.Value.ViewSeq == value).Value.Page.Seq; } }
        public int MinPageSeq { get; private set; } = 1;
        private int _minInteractionViewSeq = 1;

        /// <summary>
        /// Mirrors MinInteractionViewSeq for the upper limit. The defaults of 999 act as "no upper
        /// limit" until a value is set.
        /// </summary>
        public int MaxInteractionViewSeq { get { return _maxInteractionViewSeq; } set { _maxInteractionViewSeq = value; MaxPageSeq = Paper.Interactions.FirstOrDefault(x => x.Value.ViewSeq == value).Value.Page.Seq; } }
        public int MaxPageSeq { get; private set; } = 999;
        private int _maxInteractionViewSeq = 999;
        #endregion

        public Interaction CurrentInteraction { get; private set; }
        public PaperPage CurrentPage { get; private set; }

        /// <summary>
        /// Restricts the argument to file-operation interactions before handing it to the state
        /// timer. For example, three interactions of which one is a file operation leave one
        /// watched interaction. Passing null stops watching and detaches the rsync client from the
        /// upload timer. Any non-null sequence attaches the engine's RsyncClient, even if nothing
        /// is left after filtering.
        /// </summary>
        public void SetCurrentFileOperationInteractions(IEnumerable<Interaction> interactions)
        {
            // The Where is lazy, so the timer sees the filter applied each time it enumerates the
            // sequence.
            interactions = interactions != null ? interactions.Where(x => x.InteractionType == InteractionType.FileOperation) : null;

            DetermineFileOperationReplyStateTimer.Interactions = interactions;

            if (interactions == null)
            {
                RsyncUploadTimer.RsyncClient = null;
                return;
            }

            RsyncUploadTimer.RsyncClient = RsyncClient;
        }

        private Subject<KeyValuePair<Interaction, Interaction>> _subjectCurrentInteractionChanged = new Subject<KeyValuePair<Interaction, Interaction>>();
        /// <summary>
        /// Publishes the change before updating the property, so subscribers that read
        /// CurrentInteraction inside OnNext still see the old value.
        /// </summary>
        private void ChangeCurrentInteraction(Interaction interaction)
        {
            if (CurrentInteraction != interaction)
            {
                _subjectCurrentInteractionChanged.OnNext(new KeyValuePair<Interaction, Interaction>(CurrentInteraction, interaction));
                CurrentInteraction = interaction;
            }
        }

        /// <summary>
        /// Time of the last programmatic navigation. OnFocusedInteraction ignores focus events
        /// stamped at or before it.
        /// </summary>
        private DateTime focusEventThreshHold = DateTime.MinValue;
        /// <summary>
        /// Asks the browser which interaction has focus and makes it current. The view-sync timer
        /// is paused while the browser is queried and restarted only if it was running. An unknown
        /// or missing focus leaves CurrentInteraction as it is.
        /// </summary>
        private void RefreshCurrentInteraction()
        {
            bool wasRunning = SyncReplyFromViewTimer.IsRunning;
            if (wasRunning)
            {
                // An error returned by stopping the timer is rethrown here, and the timer then
                // stays stopped.
                Exception ex = SyncReplyFromViewTimer.Stop(false);
                if (ex != null) throw ex;
            }

            var focusedTest = Browser.GetFocusedInteraction();
            Interaction focusedInteraction = null;

            if (focusedTest != null && Paper.Interactions.TryGetValue(focusedTest, out focusedInteraction))
            {
                ChangeCurrentInteraction(focusedInteraction);
            }

            if (wasRunning) SyncReplyFromViewTimer.Start();
        }

        /// <summary>
        /// 切换到指定的交互，交互不在当前页时先进入其所在页。
        /// </summary>
        /// <param name="interaction"></param>
        public void GoToInteraction(Interaction interaction)
        {
            // Crossing to another page, or having no current interaction, needs a full leave and
            // enter so that page timers and the page duration are handled. Within the same page,
            // moving the focus is enough.
            if (CurrentInteraction == null || interaction.Page != CurrentInteraction.Page)
            {
                LeaveCurrentPage();
                EnterPage(interaction.Page, interaction);
            }
            else
            {
                Browser.SetInteractionFocus(interaction.Sid);
                ChangeCurrentInteraction(interaction);
            }

            // Set after the browser calls so that focus callbacks raised by those calls are
            // treated as stale.
            focusEventThreshHold = DateTime.Now;
        }

        public void GoToInteraction(int interactionViewSeq)
        {
            // First throws if no interaction has this ViewSeq.
            GoToInteraction(Paper.Interactions.Select(x => x.Value).First(x => x.ViewSeq == interactionViewSeq));
        }

        /// <summary>
        /// Moves to ViewSeq minus one. It first syncs with the browser's real focus, so a click the
        /// user made since the last event is taken into account. For example, current ViewSeq 5
        /// with minimum 1 moves to 4. At 1 it only refreshes the threshold.
        /// </summary>
        public void GoToPriorInteraction()
        {
            RefreshCurrentInteraction();

            // The threshold is refreshed even when no move happens, which discards any focus event
            // from the refresh above.
            if (CurrentInteraction == null || CurrentInteraction.ViewSeq == MinInteractionViewSeq) { focusEventThreshHold = DateTime.Now; return; }

            var viewSeq = CurrentInteraction.ViewSeq - 1;
            GoToInteraction(viewSeq);

            focusEventThreshHold = DateTime.Now;
        }

        /// <summary>
        /// Mirror of GoToPriorInteraction. For example, current ViewSeq 4 moves to 5 unless 4
        /// equals MaxInteractionViewSeq.
        /// </summary>
        public void GoToNextInteraction()
        {
            RefreshCurrentInteraction();

            if (CurrentInteraction == null || CurrentInteraction.ViewSeq == MaxInteractionViewSeq) { focusEventThreshHold = DateTime.Now; return; }

            var viewSeq = CurrentInteraction.ViewSeq + 1;
            GoToInteraction(viewSeq);

            focusEventThreshHold = DateTime.Now;
        }

        /// <summary>
        /// Page change events are (previous, new). Leaving gives (page, null), and entering after a
        /// leave gives (null, page).
        /// </summary>
        private Subject<KeyValuePair<PaperPage, PaperPage>> _subjectCurrentPageChanged = new Subject<KeyValuePair<PaperPage, PaperPage>>();

        /// <summary>
        /// Flushes the current page without leaving it: it pushes the view's reply state, stops the
        /// page-action timer and updates the cached duration for this page number. It does nothing
        /// when no page is current.
        /// </summary>
        public void SaveCurrentPage()
        {
            if (CurrentPage == null) return;

            //页面离开时，同步界面的操作状态，否则操作尚未提交。
            Exception ex = SyncReplyFromViewTimer.Stop(true);
            // A sync failure is thrown before the page-action timer is stopped, so the duration is
            // not updated in that case.
            if (ex != null) throw ex;

            CommitPageActionTimer.Stop(false);
            PageActionCache.UpdateDuration(CurrentPage.Seq);
        }

        /// <summary>
        /// Saves the page, then publishes (page, null) and clears CurrentPage. EnterPage relies on
        /// CurrentPage being null here to publish a clean (null, page) pair.
        /// </summary>
        public void LeaveCurrentPage()
        {
            if (CurrentPage == null) return;

            SaveCurrentPage();

            _subjectCurrentPageChanged.OnNext(new KeyValuePair<PaperPage, PaperPage>(CurrentPage, null));
            CurrentPage = null;

            focusEventThreshHold = DateTime.Now;
        }

        /// <summary>
        /// Loads the page, then always rebinds the timers and page state in the finally block, even
        /// when LoadPage throws. The exception still propagates afterwards. When no interaction is
        /// given, the page's interaction with the lowest ViewSeq is focused.
        /// </summary>
        public void EnterPage(PaperPage page, Interaction interaction = null)
        {
            try
            {
                Browser.LoadPage(page, PaperPagePath);
            }
            finally
            {
                // The page-action cache starts timing this page number before the page-action
                // timer is pointed at it.
                PageActionCache.EnterPage(page.Seq);
                SyncReplyFromViewTimer.Browser = Browser;
                SyncReplyFromViewTimer.Start();

                CommitPageActionTimer.PageSeq = page.Seq;
                CommitPageActionTimer.Start();

                _subjectCurrentPageChanged.OnNext(new KeyValuePair<PaperPage, PaperPage>(CurrentPage, page));
                CurrentPage = page;

                if (interaction == null && page.Interactions != null && page.Interactions.Count > 0)
                {
                    // Picks the smallest ViewSeq on the page. For example, ViewSeqs 7, 5 and 6
                    // choose 5.
                    interaction = page.Interactions.First(x => x.ViewSeq == page.Interactions.Min(y => y.ViewSeq));
                }
            
                // A failure to set focus is logged and does not stop the current interaction from
                // being updated below.
                try
                {
                    Browser.SetInteractionFocus(interaction.Sid);
                }
                catch(Exception e)
                {
                    log.Error("未正确设置焦点", e);
                }

                ChangeCurrentInteraction(interaction);

                focusEventThreshHold = DateTime.Now;
            }
        }

        /// <summary>
        /// Page Seq is 1-based and Paper.Pages is 0-based, so Seq 3 reads Pages[2].
        /// </summary>
        private void EnterPage(int pageSeq, Interaction interaction = null)
        {
            EnterPage(Paper.Pages[pageSeq - 1], interaction);
        }

        /// <summary>
        /// Does nothing at MinPageSeq or when no page is current. Otherwise it leaves and enters
        /// the previous page, which focuses that page's lowest-ViewSeq interaction.
        /// </summary>
        public void GoToPriorPage()
        {
            if (CurrentPage == null || CurrentPage.Seq == MinPageSeq) return;
            var seq = CurrentPage.Seq - 1;
            LeaveCurrentPage();
            EnterPage(seq);
        }

        public void GoToNextPage()
        {
            // At MaxPageSeq, or with no current page, it stays put.
            if (CurrentPage == null || CurrentPage.Seq == MaxPageSeq) return;

            var seq = CurrentPage.Seq + 1;
            LeaveCurrentPage();
            EnterPage(seq);
        }

        /// <summary>
        /// Handles focus events from the browser, which arrive as (time, interaction sid). It
        /// applies only events newer than the last programmatic navigation and only sids found in
        /// the paper.
        /// </summary>
        public void OnFocusedInteraction(System.Tuple<System.DateTime, String> data)
        {
            //解决响应停顿导致的切换题时焦点回调滞后引起的bug。
            if (data.Item1 <= focusEventThreshHold) return;

            var testSid = data.Item2;
            if (string.IsNullOrEmpty(testSid)) return;

            Interaction focusedInteraction = null;
            if (!Paper.Interactions.TryGetValue(testSid, out focusedInteraction)) return;

            ChangeCurrentInteraction(focusedInteraction);
        }
        /// <summary>
        /// Used before the browser is disposed. It clears CurrentInteraction directly, so no
        /// interaction change event is raised for that step.
        /// </summary>
        public void LeaveCurrentPageBeforeWebkitDisposed()
        {
            LeaveCurrentPage();
            CurrentInteraction = null;
        }

        /// <summary>
        /// Progress messages for the submission UI, pushed by CommitTest and by the marking worker.
        /// </summary>
        private Subject<string> _subjectCommitTestInfo = new Subject<string>();
        public IObservable<string> CommitTestInfo { get { return _subjectCommitTestInfo.AsObservable(); } }

        /// <summary>
        /// Signals true when the marking worker begins and false once the wait for it ends.
        /// </summary>
        private Subject<bool> _subjectMarkStartInfo = new Subject<bool>();
        public IObservable<bool> MarkStartInfo { get { return _subjectMarkStartInfo.AsObservable(); } }

        /// <summary>
        /// Seconds that CommitTest waits for marking; it also goes out in the begin message.
        /// </summary>
        public const int MarkTimeout = 90;

        /// <summary>
        /// 提交考试。
        /// </summary>
        /// <returns>当且仅当评分出错时返回评分错误信息，其余情况返回空。</returns>
        public Exception CommitTest()
        {
            // The file-operation state file is written before the timers stop.
            _subjectCommitTestInfo.OnNext("正在保存操作题文件状态");
            SaveFileOperationReplyStateToFile();

            _subjectCommitTestInfo.OnNext("正在停止后台线程");
            StopTimer();

            // Each signable material file that still exists must carry a signature that decrypts
            // to this session's candidate code. Missing files are skipped. A file with no
            // signature is listed by name, and one with another code is listed as "name:code".
            if (_signFiles != null && _signFiles.Count > 0)
            {
                _subjectCommitTestInfo.OnNext("正在检查相关数据");
                StringBuilder signErrorInfos = new StringBuilder();
                foreach (var f in _signFiles)
                {
                    if (File.Exists(f))
                    {
                        var sign = OpenXMLPkgSignService.GetSign(f);

                        if (string.IsNullOrEmpty(sign))
                        {
                            signErrorInfos.AppendLine($"{Path.GetFileName(f)}");
                        }
                        else
                        {
                            var candidate = SettingEncryptor.Decrypt(sign);
                            if (candidate != TestSession.CandidateTestCode)
                            {
                                signErrorInfos.AppendLine($"{Path.GetFileName(f)}:{candidate}");
                            }
                        }
                    }
                }

                // Any mismatch is reported as a MaterialSignWarn test log. The log carries the
                // login token and the listed files, and submission continues either way.
                if (signErrorInfos.Length > 0)
                {
                    TestLog tl = new TestLog();
                    tl.TestCenter = CandidateTest.TestCenter;
                    tl.TestRoom = CandidateTest.TestRoom;
                    tl.TestOpen = CandidateTest.TestOpen;
                    tl.Actor = CandidateTest.Code;
                    tl.ActionType = TestActionTypeEnum.MaterialSignWarn;
                    tl.ActionData = TestSession.LoginToken;
                    tl.ActionInfo = signErrorInfos.ToString();
                    _serviceInvoke.Invoke<ITestLogService>(x =>
                    {
                        x.Add(tl);
                    });
                }
            }

            //对没有被考生作答的交互构造空作答，以便服务器评分时建立整张卷子的作答信息而不是只有考生作答的题目的作答信息。
            foreach (var x in Paper.Interactions.Select(x => x.Value).Where(x => x.BindReply == null))
            {
                // Gives unanswered interactions an empty reply so that the server can build reply
                // records for the whole paper.
                x.SetReply(null, ReplyStatusEnum.NullReply, CheckStatusEnum.Valid, null);
            }

            // Only the sids chosen by GetNeedCommitInteractions become reply entities; a chosen
            // interaction with no bound reply is left out.
            var newReplySids = GetNeedCommitInteractions();
            var newReplyInteractions = newReplySids.Select(x => Paper.Interactions[x]);
            var replyEntities = newReplyInteractions.Where(x => x.BindReply != null)
                .Select(x => x.BindReply.ConvertToReplyEntity()).ToList();
            //服务器端评分时如果考生有操作的题目没有作答信息则会抛出异常，因此此处需补充为考生操作的试题构造作答信息。另外构造作答信息还具有校正考生作答状态的作用，作为时钟时间到后存储当前作答的补偿措施。
            replyEntities.ForEach(x =>
            {
                x.TestPaperSid = TestSession.TestPaperSid;
                x.CandidateTestCode = TestSession.CandidateTestCode;
                x.SubjectCode = TestSession.SubjectCode;
            });

            _subjectCommitTestInfo.OnNext("正在进行评分");

            // A marker message carrying MarkTimeout after a fixed prefix, sent just before marking
            // starts.
            _subjectCommitTestInfo.OnNext($"#**#CommitTestBegin#**#{MarkTimeout}");

            // Both locals are written by the worker. markInterationViewSeq holds the ViewSeq being
            // marked, so the timeout message can name it.
            Exception markError = null;
            int markInterationViewSeq = 0;

            // Marks each reply that has a mark standard, in order. The feedback is stored on the
            // interaction and the score, details and return code go onto the entity. The first
            // exception becomes markError, goes into that reply's ScoreDetails and ends the loop,
            // so later replies stay unmarked.
            var preCommitTask = Task.Run(() =>
            {
                _subjectMarkStartInfo.OnNext(true);

                foreach (var reply in replyEntities)
                {
                    markInterationViewSeq = reply.InteractionViewSeq;

                    var interaction = Paper.Interactions[reply.InteractionSid];
                    var markStandard = interaction.MarkStandard;

                    if (markStandard != null)
                    {
                        FeedBack feedBack = null;
                        try
                        {
                            _subjectCommitTestInfo.OnNext($"正在评阅第{interaction.ViewSeq}题");

                            // Forwards progress text from the mark standard to the same info
                            // stream.
                            Progress<string> progress = new Progress<string>(x => _subjectCommitTestInfo.OnNext(x));

                            feedBack = markStandard.Mark(null, progress, null);
                        }
                        catch (Exception e)
                        {
                            markError = e;
                            reply.ScoreDetails = e.Message;
                            break;
                        }

                        if (feedBack != null)
                        {
                            interaction.BindReply.FeedBack = feedBack;

                            reply.Score = Convert.ToDecimal(feedBack.Score);
                            reply.ScoreDetails = feedBack.MarkDescription;
                            reply.MarkCode = feedBack.MarkReturnCode;
                        }
                    }
                }
            });

            // If the worker is not done within MarkTimeout seconds, a timeout error naming the
            // last ViewSeq reached replaces markError.
            if (!preCommitTask.Wait(TimeSpan.FromSeconds(MarkTimeout)))
            {
                markError = new Exception($"评阅第{markInterationViewSeq}题超时");
            }

            _subjectMarkStartInfo.OnNext(false);

            _subjectCommitTestInfo.OnNext("正在提交作答结果");
            // Replies are saved whether or not marking failed.
            _serviceInvoke.Invoke<ITestReplyService>(x => x.SaveCandidateReply(replyEntities, TestSession.LoginToken));

            _subjectCommitTestInfo.OnNext("正在结束考试会话");

            // The session is closed with the paper's full score, and the login logged out, only
            // after error-free marking. After a failure the caller gets the error and can use
            // CloseTestSessionOnMarkError.
            if (markError == null)
            {
                _serviceInvoke.Invoke<ITestSessionService, ILoginService>((testSessionService, loginService) =>
                {
                    testSessionService.CloseTestSession(TestSession.LoginToken, TestSessionStatusEnum.Commit,
                        Paper.CalculateFullScore());
                    loginService.Logout(TestSession.LoginToken, closeMode: LoginSessionCloseMode.SelfClose);
                });
            }

            return markError;
        }


        /// <summary>
        /// Builds the set of sids to submit as a union, so duplicates collapse. It starts with the
        /// replies the commit timer reports as changed. For a paper not in OpenBook mode it adds
        /// every interaction with a non-AutoCompare mark standard, when the commit timer does not
        /// mark before committing, and every file-operation interaction.
        /// </summary>
        private IEnumerable<String> GetNeedCommitInteractions()
        {
            //做过的且上次提交后修改过的重新提交。
            HashSet<string> needCommitSids = new HashSet<string>();
            foreach(var x in CommitCandidateReplyTimer.GetNeedCommitReplys().Select(x=>x.Key))
            {
                needCommitSids.Add(x);
            }

            //闭卷的时候，需要提交所有试题的作答
            if (this.Paper.PaperMarkMode != PaperMarkMode.OpenBook)
            {
                // For example, a closed-book paper with one changed choice question and an
                // untouched essay with a manual standard submits both.
                if (this.CommitCandidateReplyTimer.MarkBeforeCommit==false)
                {
                    foreach(var x in this.Paper.Interactions.Select(x => x.Value))
                    {
                        if(x.MarkStandard!= null&& x.MarkStandard.MarkStandardType!= MarkStandardType.AutoCompare)
                        {
                            needCommitSids.Add(x.Sid);
                        }
                    }
                }
            }

            //闭卷时操作题必须提交，无论是否修改过
            if (this.Paper.PaperMarkMode != PaperMarkMode.OpenBook)
            {
                foreach(var x in this.Paper.Interactions.Select(x=>x.Value).Where(x => x.InteractionType== InteractionType.FileOperation))
                {
                    needCommitSids.Add(x.Sid);
                }
            }

            return needCommitSids;
        }

        #region 
        /// <summary>
        /// Stops the clock and the timers. The first two timer stops ignore their results. Each
        /// later stop's error is thrown at once, which leaves the timers after it in this order
        /// running.
        /// </summary>
        public void StopTimer()
        {
            TestClock.Stop();

            //此操作有意义，因为房间空闲时试题操作交互的状态已经自动设置为完成，但是文件操作交互有自己的状态，该状态需要提交给服务器。
            this.DetermineFileOperationReplyStateTimer.Stop(false);

            this.CommitCandidateReplyTimer.Stop(false);

            Exception ex = null;

            ex = CommitUsedTimeTimer.Stop(true);
            if (ex != null) throw ex;

            ex = SyncReplyFromViewTimer.Stop(true);
            if (ex != null) throw ex;

            ex = CommitPageActionTimer.Stop(true);
            if (ex != null) throw ex;

            ex = RsyncUploadTimer.Stop(true);
            if (ex != null) throw ex;

            ex = ProcessMonitorTimer.Stop(true);
            if (ex != null) throw ex;

            ex = InputRecordTimer.Stop(true);

            if (ex != null) throw ex;
        }

        /// <summary>
        /// Restarts the clock and timers in the same group as StopTimer. The view-sync timer starts
        /// only when a browser is bound to it, and the page-action timer only while a page is
        /// current, since both need that context from EnterPage.
        /// </summary>
        public void StartTimer()
        {
            TestClock.Start();

            DetermineFileOperationReplyStateTimer.Start();
            CommitCandidateReplyTimer.Start();
            CommitUsedTimeTimer.Start();
            
            if(Browser!= null&& SyncReplyFromViewTimer.Browser != null)
                SyncReplyFromViewTimer.Start();
            

            if (CurrentPage != null)
                CommitPageActionTimer.Start();

            RsyncUploadTimer.Start();

            ProcessMonitorTimer.Start();

            InputRecordTimer.Start();
        }

        /// <summary>
        /// 评分失败时关闭考试会话。
        /// </summary>
        public void CloseTestSessionOnMarkError()
        {
            // Closes the session as ServerMarkingError with the full score, logs out, and marks
            // the local session with the same status inside the same service call.
            _serviceInvoke.Invoke<ITestSessionService, ILoginService>((testSessionService, loginService) =>
           {
               testSessionService.CloseTestSession(TestSession.LoginToken,
                   TestSessionStatusEnum.ServerMarkingError,
                   Paper.CalculateFullScore());

               loginService.Logout(TestSession.LoginToken, closeMode: LoginSessionCloseMode.SelfClose);
               TestSession.Status = TestSessionStatusEnum.ServerMarkingError;
           });
        }

        /// <summary>
        /// Writes the third system file (index 2) under the candidate reply folder's system
        /// directory. For each file-operation interaction that has a reply, it refreshes the reply
        /// state and appends the sid on its own line followed by the state text. Interactions
        /// without a reply are skipped.
        /// </summary>
        private void SaveFileOperationReplyStateToFile()
        {
            FileUtils.EnsureDirectoryExists(Path.Combine(CandidateReplyPath, SysFilesDir));
            string filePath = Path.Combine(CandidateReplyPath, SysFilesDir, SysFilesInCandidateReplyPath[2]);

            StringBuilder data = new StringBuilder();

            foreach (var ft in Paper.Interactions.Select(x => x.Value).Where(x => x.InteractionType == InteractionType.FileOperation))
            {
                if (ft.BindReply == null) continue;

                // The cast assumes every file-operation reply wraps an
                // InteractionFileOperationReply.
                SYNETOR.QB.DomainModel.Mark.InteractionFileOperationReply fileOperationReply = (SYNETOR.QB.DomainModel.Mark.InteractionFileOperationReply)ft.BindReply.Internal;

                //如果空闲时间用完，此时需要自动变更状态为已完成。
                ft.BindReply.UpdateFileOperationReplyState();

                data.AppendLine(ft.Sid);

                // The state text is appended with no trailing newline, so the next sid follows
                // directly after it.
                if (fileOperationReply.State != null)
                    data.Append(fileOperationReply.State.ConvertToString());
            }

            // The whole text is encrypted as one block when EncryptSysFiles is set. Otherwise it
            // is written as plain text, replacing any earlier file.
            string content = EncryptSysFiles ? SettingEncryptor.Encrypt(data.ToString()) : data.ToString();

            File.WriteAllText(filePath, content);
        }
        #endregion
    }
}
