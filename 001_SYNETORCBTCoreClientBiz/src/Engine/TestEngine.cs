/*
 * Sets up and runs the exam session for the test engine. The constructor takes the timers,
 * page-action cache, clock and service invoker. Paths and rsync settings are assigned as
 * properties. One of the three session methods must run first: each sets TestSession from the
 * server, loads Paper with existing replies, sizes the clock and builds the rsync client. Start
 * then empties and fills the local folders, uploads them (new session) or downloads them (resume),
 * starts the session on the server, writes the session file, and configures and starts the timers.
 * Other members resolve the seat number, extend exam time, re-extract materials, generate
 * automatic replies and find file-operation interactions.
 */
namespace SYNETOR.CBT.Core.ClientBiz.Engine
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using SYNETOR.CBT.Core.DomainModel.Entity;
    using SYNETOR.CBT.Core.DomainService;
    using SYNETOR.CBT.Core.DomainService.Interface;
    using SYNETOR.CBT.Core.ClientBiz.Engine.Timer;
    using SYNETOR.CBT.Core.ClientBiz.Utils;
    using SYNETOR.CBT.Core.ClientBiz.TestingPaper;
    using SYNETOR.Infrastructure.IO;
    using SYNETOR.Infrastructure.OS;
    using SYNETOR.Infrastructure.Rsync;
    using SYNETOR.Infrastructure.EncriptAndCompress;
    using SYNETOR.Infrastructure.Office;
    using SYNETOR.QB.FileOperationItem.Mark.Interface;
    using SYNETOR.CBT.Core.ClientBiz.Properties;
    using SYNETOR.Infrastructure.IO.Compression;
    using SYNETOR.CBT.Core.ClientBiz.Browser;
    using SYNETOR.QB.DomainModel;
    using SYNETOR.QB.DomainModel.Entity;
    using System.Collections.Specialized;
    using SYNETOR.QB.DomainModel.PaperBind;
    using Paper = SYNETOR.CBT.Core.ClientBiz.TestingPaper.Paper;
    using SubItem = SYNETOR.CBT.Core.ClientBiz.TestingPaper.SubItem;
    using Interaction = SYNETOR.CBT.Core.ClientBiz.TestingPaper.Interaction;
    using CommonData = SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;

    /// <summary>
    /// 考试引擎：负责考试会话、试卷资源、页面导航、作答提交与评分。
    /// </summary>
    public partial class TestEngine
    {
        #region 基本属性
        /// <summary>
        /// PaperPage的路径
        /// </summary>
        public string PaperPagePath
        {
            // Folder for rendered paper pages. InitializePaperResource empties it and unpacks the
            // page archive into it.
            get;
            set;
        }

        /// <summary>
        /// 获取或设置CandidateReplyPath。
        /// </summary>
        /// <value>CandidateReplyPath的值。</value>
        public string CandidateReplyPath
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置PaperResourcePath。
        /// </summary>
        /// <value>PaperResourcePath的值。</value>
        public string PaperResourcePath
        {
            get;
            set;
        }
        /// <summary>
        /// 获取或设置RsyncServerAddress。
        /// </summary>
        /// <value>RsyncServerAddress的值。</value>
        public string RsyncServerAddress
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置RsyncServerPort。
        /// </summary>
        /// <value>RsyncServerPort的值。</value>
        public int RsyncServerPort
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置RsyncExeFullPath。
        /// </summary>
        /// <value>RsyncExeFullPath的值。</value>
        public string RsyncExeFullPath
        {
            get;
            set;
        }


        /// <summary>
        /// 获取RsyncClient。
        /// </summary>
        /// <value>RsyncClient的值。</value>
        public RsyncClient RsyncClient
        {
            get;
            private set;
        }
        #endregion

        #region 时钟工具
        #region SyncReplyFromViewTimer
        /// <summary>
        /// Every timer below is injected through the constructor and never replaced.
        /// </summary>
        public SyncReplyFromViewTimer SyncReplyFromViewTimer
        {
            get;
            private set;
        }
        #endregion

        #region CommitCandidateReplyTimer
        public CommitCandidateReplyTimer CommitCandidateReplyTimer
        {
            get;
            private set;
        }
        #endregion

        #region CommitPageActionTimer
        public CommitPageActionTimer CommitPageActionTimer
        {
            get;
            private set;
        }
        #endregion

        #region CommitUsedTimeTimer
        public CommitUsedTimeTimer CommitUsedTimeTimer
        {
            get;
            private set;
        }
        #endregion

        #region RsyncUploadTimer
        /// <summary>
        /// 获取RsyncUploadTimer。
        /// </summary>
        /// <value>RsyncUploadTimer的值。</value>
        public RsyncUploadTimer RsyncUploadTimer
        {
            get;
            private set;
        }
        #endregion

        #region Interaction and FileOperationCheckTimer
        /// <summary>
        /// 判定文件操作操作状态的时钟
        /// </summary>
        public DetermineFileOperationReplyStateTimer DetermineFileOperationReplyStateTimer
        {
            get;
            private set;
        }
        #endregion
        
        #region TimeoutTimer

        /// <summary>
        /// Not started in this code; Start stops it once the exam is running.
        /// </summary>
        public HeartBeatTimer HeartBeatTimer
        {
            get;
            private set;
        }

        #endregion

        public ProcessMonitorTimer ProcessMonitorTimer
        {
            get;private set;
        }

        public InputRecordTimer InputRecordTimer
        {
            get;
            private set;
        }
        #endregion

        #region 页面
        public PageActionCache PageActionCache
        {
            get;
            private set;
        }
        #endregion


        #region TimerRegion

        /// <summary>
        /// Sized by InitializeTestClock and resized by RefreshAddedTimeLength. Its ticks drive
        /// TestSession.UsedTimeLength.
        /// </summary>
        public TestClock TestClock {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// 获取或设置CreatePageInMemory。
        /// </summary>
        /// <value>CreatePageInMemory的值。</value>
        public bool CreatePageInMemory { get; set; } = true;

        /// <summary>
        /// 获取或设置SignMaterialFile。
        /// </summary>
        /// SignMaterialFile的默认值为true
        /// <value>SignMaterialFile的值。</value>
        public bool SignMaterialFile { get; set; } = true;

        /// <summary>
        /// Paths of extracted material files that support signing. They are collected by
        /// InitializePaperResource, signed there, and checked again in CommitTest.
        /// </summary>
        HashSet<string> _signFiles = new HashSet<string>();

        /// <summary>
        /// Hidden system folder under CandidateReplyPath that holds the engine's own files.
        /// </summary>
        public const string SysFilesDir = "_CbtSysFile";
        /// <summary>
        /// Index 0 is the session file, 1 the file-attribute file used by rsync upload and resume,
        /// and 2 the file-operation state file.
        /// </summary>
        public IReadOnlyList<string> SysFilesInCandidateReplyPath = new List<string> { "TestSession.cfg", "FileAttr.cfg", "FileInfo.cfg" };

        /// <summary>
        /// 获取或设置EncryptSysFiles。
        /// </summary>
        /// <value>EncryptSysFiles的值。</value>
        public bool EncryptSysFiles { get; set; } = true;

        /// <summary>
        /// Gives the reply subfolders for a subitem. The default is one folder named after its
        /// first interaction's ViewSeq, for example ViewSeq 7 gives "7", so materials go to
        /// CandidateReplyPath\7.
        /// </summary>
        public Func<SubItem, IEnumerable<String>> MaterialExtractPathProvider { get; set; } = x => new String[] { x.Interactions[0].ViewSeq.ToString() };

        /// <summary>
        /// Wraps the server calls; each Invoke runs a delegate against the named service
        /// interfaces.
        /// </summary>
        private ServiceInvoke _serviceInvoke;

        /// <summary>
        /// Cached seat number mode; null until GetSeatNumberMode reads the setting.
        /// </summary>
        private SYNETOR.CBT.Core.DomainModel.Entity.SeatNumberModeEnum? _seatNumberMode;

        /// <summary>
        /// 构造函数。
        /// </summary>
        public TestEngine(
            SyncReplyFromViewTimer syncReplyFromViewTimer, CommitCandidateReplyTimer commitCandidateReplyTimer,
            CommitPageActionTimer commitPageActionTimer, CommitUsedTimeTimer commitUsedTimeTimer,
            RsyncUploadTimer rsyncUploadTimer, DetermineFileOperationReplyStateTimer determineFileOperationReplyStateTimer,
            HeartBeatTimer heartBeatTimer, ProcessMonitorTimer processMonitorTimer, InputRecordTimer inputRecordTimer,
            PageActionCache pageActionCache, TestClock testClock, ServiceInvoke serviceInvoke)
        {
            // The constructor only stores its dependencies; nothing is started until Start or
            // StartTimer.
            this.SyncReplyFromViewTimer = syncReplyFromViewTimer;
            this.CommitCandidateReplyTimer = commitCandidateReplyTimer;
            this.CommitPageActionTimer = commitPageActionTimer;
            this.CommitUsedTimeTimer = commitUsedTimeTimer;
            this.RsyncUploadTimer = rsyncUploadTimer;
            this.DetermineFileOperationReplyStateTimer = determineFileOperationReplyStateTimer;
            this.HeartBeatTimer = heartBeatTimer;
            this.ProcessMonitorTimer = processMonitorTimer;
            this.InputRecordTimer = inputRecordTimer;

            this.PageActionCache = pageActionCache;
            this.TestClock = testClock;
            _serviceInvoke = serviceInvoke;
        }

        #region Test Session
        /// <summary>
        /// Resumes an existing session on the server under a new login token, then loads the paper
        /// and clock from it. The Resume mode makes Start download the candidate folder.
        /// </summary>
        public TestSession ResumeTestSession(string newLoginToken, string oldToken = null)
        {
            //请求恢复会话
            _serviceInvoke.Invoke<ITestSessionService>(x =>
            {
                // TestSession is assigned inside the callback, so it remains unchanged if the
                // service call fails.
                this.TestSession = x.ResumeTestSession(newLoginToken, oldToken);
            });
            this.TestSessionCreateMode = TestSessionCreateMode.Resume;

            IntitializeAfterTestSessionCreate();

            return TestSession;
        }

        /// <summary>
        /// 创建新的考试会话。
        /// </summary>
        /// <returns></returns>
        public TestSession CreateNewTestSession(string loginToken, string paperSid = null, BindResult bindResult = null, string memo = null)
        {
            // Creates a fresh session, optionally for a given paper with a bind result and memo.
            // The New mode makes Start upload the freshly prepared folder.
            _serviceInvoke.Invoke<ITestSessionService>(x =>
            {
                this.TestSession = x.CreateNewTestSession(loginToken, paperSid, bindResult, memo);
            });

            this.TestSessionCreateMode = TestSessionCreateMode.New;
            IntitializeAfterTestSessionCreate();
            return TestSession;
        }

        /// <summary>
        /// 恢复考试，但是更换试卷，需要提交绑定结果、备注信息。
        /// </summary>
        /// <param name="newLoginToken"></param>
        /// <param name="oldTestPaperSid"></param>
        /// <param name="bindResult"></param>
        /// <param name="memo"></param>
        /// <returns></returns>
        public TestSession ResumeTestSessionWithReselect(string newLoginToken, string oldTestPaperSid, BindResult bindResult = null, string memo = null)
        {
            // Resumes under a new paper that replaces oldTestPaperSid. Like ResumeTestSession, it
            // sets Resume mode, so Start downloads the candidate folder.
            _serviceInvoke.Invoke<ITestSessionService>(x =>
            {
                this.TestSession = x.ResumeTestSessionWithReselect(newLoginToken, oldTestPaperSid, bindResult, memo);
            });
            this.TestSessionCreateMode = TestSessionCreateMode.Resume;

            IntitializeAfterTestSessionCreate();
            return TestSession;
        }

        /// <summary>
        /// Shared tail of the three session methods. Paper has to load before the clock is
        /// initialized, because the clock reads Paper.IsFixedTime and Paper.Duration.
        /// </summary>
        private void IntitializeAfterTestSessionCreate()
        {
            // Reply folder resolver used by the loader: the first path from
            // MaterialExtractPathProvider joined to CandidateReplyPath.
            Func<SubItem, String> getOnlyInteractionSubPath = x => Path.Combine(CandidateReplyPath, MaterialExtractPathProvider(x).First());
            Paper = PaperLoader.LoadFromDomainModel(TestSession.TestPaper.PaperObj,
                getOnlyInteractionSubPath, TestSession.TestPaper.AdaptiveResult, TestSession.TestPaper.Replys);

            // Snapshot of time already used, so later ticks and time additions count from the
            // session's state at load.
            _initialUsedTimeLength = TestSession.UsedTimeLength;

            InitializeTestClock();
            RsyncClient = CreateRsyncClient();
        }

        /// <summary>
        /// A fixed-time paper gets its remaining time from the session, based on Duration minutes
        /// converted to seconds. For example, Duration 90 passes 5400. Untimed papers get
        /// int.MaxValue, in effect no limit.
        /// </summary>
        private void InitializeTestClock()
        {
            if (Paper.IsFixedTime)
            {
                TestClock.Initialize(TestSession.GetRemainTime(Paper.Duration * 60));
            }
            else
            {
                TestClock.Initialize(int.MaxValue);
            }
        }

        public Paper Paper
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取TestSession。
        /// </summary>
        /// <value>TestSession的值。</value>
        public TestSession TestSession
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by the caller. It feeds the sign warning log, the process and input timers and the
        /// CandidateTest seat mode.
        /// </summary>
        private SYNETOR.CBT.Core.DomainModel.Entity.CandidateTest _candidateTest;
        public SYNETOR.CBT.Core.DomainModel.Entity.CandidateTest CandidateTest { get { return _candidateTest; } set { _candidateTest = value; } }

        public TestSessionCreateMode TestSessionCreateMode
        {
            get;
            private set;
        }

        /// <summary>
        /// Create a rsync client
        /// </summary>
        private RsyncClient CreateRsyncClient()
        {
            // Builds the rsync client from the server address and port properties plus three
            // module settings read from the server.
            NameValueCollection nvc = null;

            _serviceInvoke.Invoke<ISettingService>(x =>
            {
                nvc = x.Values(new List<string>()
                {
                    "FileRsyncModuleAccount",
                    "FileRsyncModuleName",
                    "FileRsyncModulePassword"
                });
            });

            RsyncServerInfo serverInfo = new RsyncServerInfo(RsyncServerAddress, RsyncServerPort);
            RsyncServiceModuleInfo moduleInfo = new RsyncServiceModuleInfo(nvc["FileRsyncModuleName"],
                nvc["FileRsyncModuleAccount"], nvc["FileRsyncModulePassword"]);

            // The remote subfolder is the candidate test code, so each candidate syncs into its
            // own folder.
            string subPath = TestSession.CandidateTestCode + @"\";

            // The local root is given a trailing backslash when missing. For example, "D:\Reply"
            // becomes "D:\Reply\".
            return new RsyncClient(RsyncExeFullPath, serverInfo, moduleInfo,
                CandidateReplyPath.EndsWith(@"\") ? CandidateReplyPath : CandidateReplyPath + @"\", subPath);
        }

        /// <summary>
        /// 启动考试。
        /// </summary>
        public void Start()
        {
            //启动页面
            log.Debug("InitializePaperResource");
            // Runs first in both modes, so the local folders are emptied and refilled before any
            // rsync.
            InitializePaperResource();

            //启动时钟
            List<PageAction> pageActions = null;

            // A new session mirrors the fresh local folder to the server; --delete removes remote
            // files that are not present locally. An upload failure is only logged.
            if (TestSessionCreateMode == TestSessionCreateMode.New)
            {
                log.Debug("TestSessionCreateMode.New");
                RsyncResult uploadResult = RsyncClient.Upload(-1, null, null, " -avq --delete --force  --exclude=*.ncb ");
                if (uploadResult.IsError() && log.IsWarnEnabled)
                {
                    log.Warn("启动考试作答时，上传考生文件夹失败，错误代码:" + string.Format("{0},错误信息:{1} ", uploadResult.ErrorCode, uploadResult.Message));
                }
            }
            else
            {
                //恢复考试会话时，需要从服务器下载考生答案文件夹
                log.Debug("TestSessionCreateMode.Resume GetPageActions");
                // On resume, the recorded page actions are fetched so the page-action cache and
                // timer continue from them.
                _serviceInvoke.Invoke<ITestReplyService>(x =>
                {
                    pageActions = x.GetPageActions(TestSession.TestPaperSid);
                });

                log.Debug("TestSessionCreateMode.Resume Download");
                // The server copy then replaces the freshly extracted folder (--delete also
                // removes local extras), and all files are made read-write. A failure is only
                // logged, leaving the extracted materials.
                RsyncResult rsyncResult = RsyncClient.Download(30, null, null, " -avq --delete --force --chmod=a=rw");
                if (rsyncResult.IsError() && log.IsWarnEnabled)
                {
                    log.Warn("启动考试作答时，下载考生文件夹失败，错误代码:" + string.Format("{0},错误信息:{1} ", rsyncResult.ErrorCode, rsyncResult.Message));
                }

                log.Debug("TestSessionCreateMode.Resume FileAttrProcessor");
                // Restores saved file attributes when the attribute file came down with the
                // folder.
                string fileAttrFile = Path.Combine(CandidateReplyPath, SysFilesDir, SysFilesInCandidateReplyPath[1]);
                if (File.Exists(fileAttrFile))
                {
                    FileAttrProcessor.Load(CandidateReplyPath, fileAttrFile);
                }
            }

            log.Debug("StartTestSession");
            // Only Status and TestBeginTime are copied from the server's answer; the rest of
            // TestSession stays as loaded.
            _serviceInvoke.Invoke<ITestSessionService>(x =>
            {
                var session = x.StartTestSession(TestSession.LoginToken);
                TestSession.Status = session.Status;
                TestSession.TestBeginTime = session.TestBeginTime;
            });

            log.Debug("SaveTestSessionToFile");
            // Written after StartTestSession so that the file holds the begin time returned by the
            // server.
            SaveTestSessionToFile();

            log.Debug("PageActionCache.Initialize");
            // Both page-action components are initialized with the page count and the page
            // actions. pageActions is null for a new session.
            PageActionCache.Initialize(TestSession.TestPaperSid, Paper.Pages.Count, pageActions);

            log.Debug("Timer Start");
            CommitPageActionTimer.Initialize(Paper.Pages.Count, pageActions);

            CommitCandidateReplyTimer.Paper = Paper;
            CommitCandidateReplyTimer.TestSession = TestSession;
            // The commit timer is given the loaded replies as its baseline, so only later changes
            // count as needing a commit.
            CommitCandidateReplyTimer.SetLastCommitReplys(Paper.Interactions.Select(x => x.Value.BindReply));

            // Converts elapsed clock time into total used time. For example, 600 seconds used at
            // load plus 120 elapsed gives 720. A handler is added on each call.
            TestClock.OnTimerTick += (totalLength, elapseLength) =>
            {
                TestSession.UsedTimeLength = (_initialUsedTimeLength + elapseLength);
            };
            CommitCandidateReplyTimer.Start();

            DetermineFileOperationReplyStateTimer.Start();

            // The upload timer works on the candidate folder and saves attributes to the index 1
            // file, encrypted or not to match the other system files.
            RsyncUploadTimer.RootDir = CandidateReplyPath;
            RsyncUploadTimer.EncryptFlag = EncryptSysFiles;
            RsyncUploadTimer.SaveFileName = Path.Combine(CandidateReplyPath, SysFilesDir, SysFilesInCandidateReplyPath[1]);

            RsyncUploadTimer.Start();

            // The heartbeat is stopped once the exam starts.
            HeartBeatTimer.Stop(false);

            CommitUsedTimeTimer.TestSession = TestSession;
            CommitUsedTimeTimer.Start();

            ProcessMonitorTimer.CandidateTest = CandidateTest;
            ProcessMonitorTimer.TestSession = TestSession;
            ProcessMonitorTimer.Start();

            InputRecordTimer.CandidateTest = CandidateTest;
            InputRecordTimer.TestSession = TestSession;
            // Input recording counts from the moment Start finishes its setup.
            InputRecordTimer.BeginTime = System.DateTime.Now;
            InputRecordTimer.Start();
        }

        /// <summary>
        /// Rebuilds all local exam folders from scratch. It unpacks the embedded page archive and
        /// creates the pages, then gives each file-operation subitem its reply folders. Each
        /// material resource is extracted twice: into the candidate's folders without candidate
        /// replies, and into PaperResourcePath\&lt;subitem sid&gt; with system files added.
        /// Signable files are collected, then signed with the encrypted candidate code after the
        /// material transfer.
        /// </summary>
        private void InitializePaperResource()
        {
            // The candidate reply folder is emptied too, so any earlier local answers are gone
            // before a resume download.
            FileUtils.EnsureDirectoryEmpty(CandidateReplyPath, true);
            FileUtils.EnsureDirectoryEmpty(PaperPagePath, true);
            FileUtils.EnsureDirectoryEmpty(PaperResourcePath, true);

            using (MemoryStream ms = new MemoryStream(Resources.PaperPage, false))
            {
                WinzipCompressHandler.Instance.UnpackStreamArchive(ms, PaperPagePath, null, null);
            }


            // CreatePageInMemory picks the page creation method; it defaults to true.
            if (CreatePageInMemory)
                Paper.CreatePagesInMemory(PaperPagePath, null);
            else
                Paper.CreatePages(PaperPagePath, null);

            foreach (var subitem in Paper.SubItems.Select(x => x.Value))
            {
                if (subitem.SubItemType == SubItemType.FileOperation)
                {
                    // Ensures reply folders exist for file-operation subitems even when they have
                    // no material.
                    MaterialExtractPathProvider(subitem).ToList().ForEach(x => FileUtils.EnsureDirectoryExists(Path.Combine(CandidateReplyPath, x)));
                }

                foreach (var resource in subitem.Resources)
                {
                    if (resource.ResourceType == ResourceType.Material)
                    {
                        foreach (string subPath in MaterialExtractPathProvider(subitem))
                        {
                            var path = Path.Combine(CandidateReplyPath, subPath);
                            FileUtils.EnsureDirectoryExists(path);
                            resource.ExtractToPath(path, MaterialExtractOption.RemoveCandidateReply, null, null);
                            if (SignMaterialFile)
                            {
                                // Every file under the extraction folder is scanned, including
                                // files extracted earlier into the same folder; the HashSet keeps
                                // each path once.
                                var files = Directory.EnumerateFiles(path,"*",SearchOption.AllDirectories);
                                foreach (var file in files)
                                {
                                    if (OpenXMLPkgSignService.SupportFile(file))
                                    {
                                        _signFiles.Add(file);
                                    }
                                }
                            }
                        }
                        // The second copy lives under PaperResourcePath, keyed by the subitem sid.
                        var materialExtractPath = Path.Combine(PaperResourcePath, subitem.Sid);
                        FileUtils.EnsureDirectoryExists(materialExtractPath);
                        resource.ExtractToPath(materialExtractPath, MaterialExtractOption.AppendSystemFile, null, null);
                    }
                }
            }

            //文件操作题设置
            ItemResource.TransferMaterialFile(CandidateReplyPath, new string[0]);

            if(SignMaterialFile)
            {
                foreach (var f in _signFiles)
                {
                    // Signing happens after TransferMaterialFile, so files in the collected paths
                    // at that point get the signature CommitTest checks for.
                    OpenXMLPkgSignService.AddSign(f, SettingEncryptor.Encrypt(TestSession.CandidateTestCode));
                }
            }

            // Runs last so file-operation state starts from the fully prepared folder.
            Paper.InitializeFileOperationInteractionState();
        }

        /// <summary>
        /// Writes a JSON snapshot of the session to the index 0 file: tokens, codes, begin time,
        /// paper details and login machine details. The system folder is marked hidden and system.
        /// </summary>
        private void SaveTestSessionToFile()
        {
            string sysFilesDir = Path.Combine(CandidateReplyPath, SysFilesDir);
            FileUtils.EnsureDirectoryExists(sysFilesDir);
            DirectoryInfo di = new DirectoryInfo(sysFilesDir);
            di.Attributes = di.Attributes | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System;

            string filePath = Path.Combine(sysFilesDir, SysFilesInCandidateReplyPath[0]);

            string data = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                LoginToken = TestSession.LoginToken,
                CandidateTestCode = TestSession.CandidateTestCode,
                SubjectCode = TestSession.SubjectCode,
                TestBeginTime = TestSession.TestBeginTime,
                TestPaperSid = TestSession.TestPaperSid,
                TestPaper = new
                {
                    Paper = TestSession.TestPaper.Paper,
                    BindResult = TestSession.TestPaper.BindResult,
                    AdaptiveResult = TestSession.TestPaper.AdaptiveResult,
                    ReferTestPaper = TestSession.TestPaper.ReferTestPaper,
                    Memo = TestSession.TestPaper.Memo,
                    CreateTime = TestSession.TestPaper.CreateTime
                },
                LoginSession = new
                {
                    ClientIp = TestSession.LoginSession.ClientIp,
                    ClientMac = TestSession.LoginSession.ClientMac,
                    ClientName = TestSession.LoginSession.ClientName,
                    ServerIp = TestSession.LoginSession.ServerIp,
                    ServerName = TestSession.LoginSession.ServerName,
                    RsyncServer = TestSession.LoginSession.RsyncServer,
                    CreateTime = TestSession.LoginSession.CreateTime
                }
            });

            // Encrypted as one string when EncryptSysFiles is set; this overwrites any earlier
            // file.
            if (EncryptSysFiles)
            {
                data = SettingEncryptor.Encrypt(data);
            }

            File.WriteAllText(filePath, data);
        }
        #endregion



        #region Seat number region
        /// <summary>
        /// 获取座位号模式，未配置时为手动。
        /// </summary>
        /// <value>SeatNumberMode的值。</value>
        public SYNETOR.CBT.Core.DomainModel.Entity.SeatNumberModeEnum GetSeatNumberMode()
        {
            // Read once and cached. A numeric setting is cast to the enum, and an empty one means
            // Manual. A non-numeric value makes Convert.ToInt32 throw.
            if (!_seatNumberMode.HasValue)
            {
                _serviceInvoke.Invoke<ISettingService>(x =>
                {
                    var value = x.Value("SeatNumberMode");
                    if (!string.IsNullOrEmpty(value))
                    {
                        _seatNumberMode = (SeatNumberModeEnum)Convert.ToInt32(value);
                    }
                    else
                    {
                        _seatNumberMode = SeatNumberModeEnum.Manual;
                    }
                });
            }

            return _seatNumberMode.Value;
        }

        /// <summary>
        /// 获取座位号，未配置或未能自动获取到座位号时返回空。
        /// </summary>
        /// <returns></returns>
        public string GetSeatNumber()
        {
            // Resolves the seat for the configured mode. Manual always returns null. A non-null
            // seat is cached and reused, while a null result is looked up again on the next call.
            if (!_seatNumberMode.HasValue)
            {
                GetSeatNumberMode();
            }

            if (_seatNumberMode == SeatNumberModeEnum.Manual)
            {
                return null;
            }


            if (_seatNumber != null)
            {
                return _seatNumber;
            }

            switch (_seatNumberMode.Value)
            {
                // MAC and RelateTable ask the server; IP and the computer-name modes derive the
                // seat locally from this machine.
                case SeatNumberModeEnum.MAC:
                    _serviceInvoke.Invoke<ISeatNumberService>(x =>
                    {
                        _seatNumber = x.GetAutoSeat(WinHost.GetMAC());
                    });
                    break;
                case SeatNumberModeEnum.IP:
                    _seatNumber = SeatNumberService.GetSeatFromIP(WinHost.GetIPv4());
                    break;
                case SeatNumberModeEnum.ComputerName:
                    _seatNumber = SeatNumberService.GetSeatFromComputerName(WinHost.GetHostName());
                    break;
                case SeatNumberModeEnum.ComputerNameNumber:
                    _seatNumber = SeatNumberService.GetSeatFromComputerNameNumber(WinHost.GetHostName());
                    break;
                case SeatNumberModeEnum.CandidateTest:
                    // Null when CandidateTest is not set.
                    _seatNumber = CandidateTest?.Seat.ToString();
                    break;
                case SeatNumberModeEnum.RelateTable:
                    _serviceInvoke.Invoke<ISeatNumberService>(x =>
                    {
                        _seatNumber = x.GetBindSeat(new Tuple<string, string, string>(WinHost.GetHostName(), WinHost.GetIPv4(), WinHost.GetMAC()));
                    });
                    break;
                default:
                    break;
            }

            return _seatNumber;
        }
        #endregion

        #region 延时
        /// <summary>
        /// 更新增加考试的时间。
        /// </summary>
        /// <param name="newAddedTimeLength">新增延时考试时间。</param>
        public void RefreshAddedTimeLength(int? newAddedTimeLength = null)
        {
            // Without an argument, the added time is replaced by the server's current value. With
            // one, the value is added locally as a delta.
            if (!newAddedTimeLength.HasValue)
            {
                SYNETOR.CBT.Core.DomainModel.Entity.TestSession ts = null;
                _serviceInvoke.Invoke<ITestSessionService>(x =>
                {
                    ts = x.CurrentTestSession(TestSession.CandidateTestCode);
                });
                TestSession.AddedTimeLength = ts.AddedTimeLength;
            }
            else
            {
                TestSession.AddedTimeLength += newAddedTimeLength.Value;
            }

            // Only fixed-time papers are resized. The total counts from the used-time snapshot.
            // For example, 60 minutes, 300 seconds added and 600 used at load give 3600 + 300 -
            // 600 = 3300.
            if (Paper.IsFixedTime)
            {
                TestClock.TotalLength = Paper.Duration * 60 + TestSession.AddedTimeLength - _initialUsedTimeLength;
            }
        }

        /// <summary>
        /// 增加考试时间。
        /// </summary>
        /// <param name="timeLength"></param>
        public void AddTimeLength(int timeLength)
        {
            // Waits at most the configured time for the shared session lock, and throws if it
            // cannot get it.
            if (!System.Threading.Monitor.TryEnter(TimerSynchronizeContext.TestSessionTableLock, TimerSynchronizeContext.WaitTime))
            {
                throw new Exception("未能在设定的时间内获取TestSessionTableLock，操作被取消。");
            }
            try
            {
                _serviceInvoke.Invoke<ITestSessionService>(x =>
                {
                    x.AddTime(TestSession.LoginToken, timeLength, false);
                });

                // The server call goes first, so local time changes only after the server accepts
                // the addition.
                RefreshAddedTimeLength(timeLength);
            }
            finally
            {
                // Released in finally so that a failed server call cannot keep the lock.
                System.Threading.Monitor.Exit(TimerSynchronizeContext.TestSessionTableLock);
            }
        }
        #endregion

        /// <summary>
        /// 将试卷中的材料文件恢复到临时文件夹下，返回该文件夹路径。
        /// </summary>
        public string RestoreMaterialFile(bool signFileFlag = true)
        {
            // Uses a temp folder named after the login token, emptied first. Materials are
            // extracted there as in InitializePaperResource, optionally signed, and transferred
            // with CandidateReplyPath passed along. Unlike InitializePaperResource, it adds
            // nothing to the collected sign-file set.
            String tempPath = Path.Combine(Path.GetTempPath(), TestSession.LoginToken);
            SYNETOR.Infrastructure.IO.FileUtils.EnsureDirectoryExists(tempPath);
            SYNETOR.Infrastructure.IO.FileUtils.EnsureDirectoryEmpty(tempPath, false);
            foreach (var item in Paper.SubItems.Select(x => x.Value))
            {
                foreach (var resource in item.Resources)
                {
                    if (resource.ResourceType == ResourceType.Material)
                    {
                        foreach (string subPath in MaterialExtractPathProvider(item))
                        {
                            string path = Path.Combine(tempPath, subPath);
                            FileUtils.EnsureDirectoryExists(path);
                            resource.ExtractToPath(path, MaterialExtractOption.RemoveCandidateReply, null, null);
                            // Signing needs both the engine setting and the argument. Here each
                            // signable file is signed as soon as it is extracted.
                            if (SignMaterialFile && signFileFlag)
                            {
                                var files = Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories);
                                foreach (var file in files)
                                {
                                    if (OpenXMLPkgSignService.SupportFile(file))
                                    {
                                        OpenXMLPkgSignService.AddSign(file, SettingEncryptor.Encrypt(TestSession.CandidateTestCode));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            ItemResource.TransferMaterialFile(tempPath, new string[] { CandidateReplyPath });

            return tempPath;
        }

        /// <summary>
        /// 自动生成作答信息
        /// </summary>
        public void CreateAutoTestReply()
        {
            // Requests one random reply sample per mark standard of every item, keyed by mark
            // standard sid.
            var markStandards = Paper.Items.Select(x => x.Value).SelectMany(x => x.MarkStandards);
            Dictionary<string, ReplySample> replySamples = null;
            _serviceInvoke.Invoke<IAutoTestService>(x =>
            {
                replySamples = x.GetRandomReplySample(markStandards.Select(y => y.Sid));
            });

            foreach (var interaction in this.Paper.Interactions.Select(x => x.Value))
            {
                ReplySample replySample = null;
                if (interaction.MarkStandard != null)
                {
                    replySamples.TryGetValue(interaction.MarkStandard.Sid, out replySample);
                }

                // With a sample, file operations get the sample's attachment extracted into their
                // reply folder. Other interactions take the answer at their own position within
                // the mark standard. Either way the sample sid and reference score are recorded
                // with the reply.
                if (replySample != null)
                {
                    if (interaction.InteractionType == InteractionType.FileOperation)
                    {
                        replySample.Attach.ExtractToPath(interaction.ReplyDirectory, null);
                        interaction.SetReply(null, ReplyStatusEnum.Enabled, CheckStatusEnum.Valid, null,
                            replySample.Sid, replySample.RefScore);
                    }
                    else
                    {
                        // For example, a standard over interactions [a, b, c] gives b index 1, so
                        // b takes Replys[1].
                        var replyPositionInContextOfMarkStandard = interaction.MarkStandard.InteractionSids.FindIndex(x => x == interaction.Sid);
                        // Adaptive interactions pass the sample answer through their own transform
                        // before it is stored.
                        var answer = interaction.AdaptiveParameter == null?
                            replySample.Replys[replyPositionInContextOfMarkStandard]
                            :interaction.AdaptiveParameter.TransString(replySample.Replys[replyPositionInContextOfMarkStandard]);
                        interaction.SetReply(answer, ReplyStatusEnum.Enabled, CheckStatusEnum.Valid, null,
                            replySample.Sid, replySample.RefScore);
                    }

                }
                else
                {
                    // Without a sample, the interaction produces its own sample; a null result
                    // leaves it unanswered.
                    String auto = interaction.GenerateReplySample();
                    if(auto!= null)
                    {
                        interaction.SetReply(auto, ReplyStatusEnum.Enabled, CheckStatusEnum.Valid, null);
                    }
                }
            }
        }

        /// <summary>
        /// 查找指定文件操作类型的交互，依次在当前交互、当前页和整张试卷中查找。
        /// </summary>
        /// <param name="fileOperationType">文件操作类型。</param>
        /// <returns>找到的交互。</returns>
        public Interaction FindInteraction(CommonData.FileOperationType fileOperationType)
        {
            // Matches interactions whose subitem is a file-operation subitem with the requested
            // operation type.
            Func<Interaction, bool> isMatch = x => x.SubItem.Internal.ConcreteSubItem is SubItemFileOperation
                && x.FileOperationType == fileOperationType;

            Interaction found = null;

            // Searches in order of closeness: the current interaction, then the first match on the
            // current page, then the first match in the paper.
            if (CurrentInteraction != null && isMatch(CurrentInteraction))
            {
                found = CurrentInteraction;
            }
            else if (CurrentPage != null && CurrentPage.Interactions.Exists(x => isMatch(x)))
            {
                found = CurrentPage.Interactions.Find(x => isMatch(x));
            }
            else if (Paper.Interactions.Any(x => isMatch(x.Value)))
            {
                found = Paper.Interactions.First(x => isMatch(x.Value)).Value;
            }
            else
            {
                // Throws when the paper has no interaction of this type.
                throw new Exception(string.Format("没有此类型的试题{0}", fileOperationType));
            }

            return found;
        }

        /// <summary>
        /// Shared logger for all TestEngine instances, used by Start and EnterPage.
        /// </summary>
        protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(TestEngine));
    }
}
