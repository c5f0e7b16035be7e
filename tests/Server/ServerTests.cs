using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ExamServer;
using SYNETOR.CBT.Core.ClientBiz;
using SYNETOR.CBT.Core.ClientBiz.Browser;
using SYNETOR.CBT.Core.ClientBiz.Engine;
using SYNETOR.CBT.Core.DomainModel;
using SYNETOR.CBT.Core.DomainModel.Entity;
using ServiceInvoke = SYNETOR.CBT.Core.DomainService.ServiceInvoke;
using SYNETOR.CBT.Core.DomainService.Interface;
using SYNETOR.Infrastructure.EncriptAndCompress;
using SYNETOR.Infrastructure.Office;
using SYNETOR.Infrastructure.OS;
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;
using SYNETOR.CBT.Core.Thrift.Service.Client.Common;
using SimpleInjector.Extensions.ExecutionContextScoping;
using Xunit;

namespace Tests.Server
{
    /// <summary>The client's server-side jobs against the exam server stand-in and the rsync daemon.</summary>
    public class ServerTests : IDisposable
    {
        private readonly ServerKit kit;
        // The material also holds an Office file, so that extracting it signs it.
        public ServerTests() { kit = new ServerKit(d => Docx(Path.Combine(d, "papers", "PAPER-C-01", "resources", "RES-03", "说明.docx"))); }
        public void Dispose() { kit.Dispose(); }

        // The start's server checks, the version requirement and a newer client downloaded from the server.
        [Fact]
        public void ServerChecks_AndNewerClientDownload()
        {
            var c = kit.Client();
            var setting = c.GetInstance<ClientSetting>();
            setting.CheckTestServer();
            setting.CheckFileServer(c.GetInstance<ClientPathDefine>().FileClientRsyncPath);

            var scope = c.BeginExecutionContextScope();
            var client = new AppVersionRequirement { AppType = ClientAppType.CLIENT_EXAM, Version = "1.0.0.0" };
            var server = c.GetInstance<VersionCheckService>().ServerVersionRequirement;
            Assert.Null(SYNETOR.CBT.Core.DomainService.VersionCheckService.Check(client, server));
            var fts = c.GetInstance<FileTransportService>();
            Assert.Null(fts.GetFilePathInServer(ClientAppType.CLIENT_EXAM));

            kit.State.Version.MinVersions[ClientAppType.CLIENT_EXAM] = "1.1.0.0";
            Assert.Equal(ClientAppType.CLIENT_EXAM, SYNETOR.CBT.Core.DomainService.VersionCheckService.Check(client, c.GetInstance<VersionCheckService>().ServerVersionRequirement).Item1);
            var installer = Path.Combine(kit.State.DataDir, "installer", "CLIENT_EXAM", "setup-1.1.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(installer));
            File.WriteAllBytes(installer, Enumerable.Range(0, 150000).Select(x => (byte)x).ToArray());
            string remote = fts.GetFilePathInServer(ClientAppType.CLIENT_EXAM);
            var local = Path.Combine(kit.Dir, "tmp", Path.GetFileName(remote));
            fts.DownCommonFile(remote, local, null, CancellationToken.None);
            Assert.Equal(File.ReadAllBytes(installer), File.ReadAllBytes(local));
            scope.Dispose();

            kit.StopServers();
            Assert.ThrowsAny<Exception>(() => setting.CheckTestServer());
            Assert.ThrowsAny<Exception>(() => setting.CheckFileServer(c.GetInstance<ClientPathDefine>().FileClientRsyncPath));
        }

        // Login by test code: candidate and photo, a login session with this computer's details, heartbeats.
        [Fact]
        public void Login_OpensALoginSessionKeptAliveByHeartbeats()
        {
            var c = kit.Client();
            var login = c.GetInstance<LoginEngine>();
            Assert.Equal("candidate_not_found", Assert.ThrowsAny<Exception>(() => login.InitTestCandidateInfo("0000")).Message);
            login = ServerKit.Login(c);
            Assert.Equal(new object[] { "张三", 8 }, new object[] { login.CandidateTest.Candidate.Name, login.CandidatePhoto.Width });
            var record = kit.State.Logins[login.LoginSession.Sid];
            Assert.Equal(new[] { ServerKit.Code, Environment.MachineName, "127.0.0.1" }, new[] { record.Session.AccountCode, record.Session.ClientName, record.Session.RsyncServer });
            var engine = c.GetInstance<TestEngine>();
            Assert.Equal(Path.Combine(c.GetInstance<ClientPathDefine>().ReplyPath, ServerKit.Code), engine.CandidateReplyPath);

            record.LastSignal = DateTime.MinValue;
            engine.HeartBeatTimer.Start();
            Assert.Null(engine.HeartBeatTimer.Stop(true));
            Assert.True(DateTime.Now - record.LastSignal < TimeSpan.FromMinutes(1));
        }

        // A second login is refused while the first holds the session; the invigilator's passwords choose resume or
        // restart; once the first goes silent the server authorizes a restart, or a resume when the test has begun.
        [Fact]
        public void SecondLogin_ByAuthorizationOrPassword()
        {
            var first = kit.Client();
            var firstLogin = ServerKit.Login(first);
            firstLogin.LoginTestSession(firstLogin.ValidCurrentTSession());
            var c = kit.Client();
            var login = ServerKit.Login(c);
            Assert.Equal("testsession_exist", Assert.ThrowsAny<Exception>(() => login.ValidCurrentTSession()).Message);
            Assert.Equal("二次登录密码错误", Assert.ThrowsAny<Exception>(() => login.GetLoginTestSessionType("x")).Message);
            Assert.Equal("TestingResumePassword", login.GetLoginTestSessionType("resume2024"));
            Assert.Equal("TestingRestartPassword", login.GetLoginTestSessionType("restart2024"));

            kit.State.SignalTimeout = TimeSpan.Zero;
            Assert.Equal("TestingRestartPassword", login.TakeAuthorization());
            first.GetInstance<ServiceInvoke>().Invoke<ITestSessionService>(x => x.StartTestSession(firstLogin.LoginSession.Sid));
            Assert.Equal("TestingResumePassword", login.TakeAuthorization());
            login.LoginTestSession("TestingResumePassword");
            var engine = c.GetInstance<TestEngine>();
            Assert.Equal(first.GetInstance<TestEngine>().TestSession.TestPaperSid, engine.TestSession.TestPaperSid);
            Assert.Equal(login.LoginSession.Sid, kit.State.CurrentSessions[ServerKit.Code]);

            login.ValidTestRoom("room2024");
            Assert.Equal("考场管理员密码错误", Assert.ThrowsAny<Exception>(() => login.ValidTestRoom("x")).Message);
            Assert.Equal("21098078", login.GenerateCheckCode(ServerKit.Code, login.CandidateTest.TestCenter));
        }

        // A new test's folder (materials extracted and signed, TestSession.cfg) goes to the file server; a resumed
        // test on another machine gets it back with its file attributes, the saved replies and the used time; a resume
        // with another paper refers to the old one.
        [Fact]
        public void StartNewThenResume_MovesTheCandidateFolder()
        {
            var a = kit.StartNew();
            Assert.Equal(new[] { 1, 2, 3 }, a.Paper.Pages.Select(x => x.Seq));
            var folder = a.Paper.Interactions["INT-04"].ReplyDirectory;
            Assert.Contains("i < 10", File.ReadAllText(Path.Combine(folder, "prog.c")));
            Assert.Equal(ServerKit.Code, SettingEncryptor.Decrypt(OpenXMLPkgSignService.GetSign(Path.Combine(folder, "说明.docx"))));
            Assert.True(File.Exists(Path.Combine(a.CandidateReplyPath, TestEngine.SysFilesDir, "TestSession.cfg")));
            Assert.True(File.Exists(Path.Combine(kit.ServerFolder(ServerKit.Code), "4", "prog.c")));

            File.WriteAllText(Path.Combine(folder, "prog.c"), "fixed");
            File.SetAttributes(Path.Combine(folder, "prog.c"), FileAttributes.ReadOnly);
            a.Paper.Interactions["INT-02"].SetReply("3", ReplyStatusEnum.Replied, CheckStatusEnum.NotChecked, null);
            Thread.Sleep(1100);
            a.StopTimer();

            var c = kit.Client();
            var login = ServerKit.Login(c);
            Assert.ThrowsAny<Exception>(() => login.ValidCurrentTSession());
            login.LoginTestSession(login.GetLoginTestSessionType("resume2024"));
            var b = ServerKit.Start(c, login);
            var prog = Path.Combine(b.Paper.Interactions["INT-04"].ReplyDirectory, "prog.c");
            Assert.Equal(new object[] { "fixed", FileAttributes.ReadOnly }, new object[] { File.ReadAllText(prog), File.GetAttributes(prog) & FileAttributes.ReadOnly });
            Assert.Equal("3", b.Paper.Interactions["INT-02"].BindReply.Data);
            Assert.True(a.TestSession.UsedTimeLength >= 1);
            Assert.Equal(a.TestSession.UsedTimeLength, b.TestSession.UsedTimeLength);

            string old = b.TestSession.TestPaperSid, other = ServerKit.Login(kit.Client()).LoginSession.Sid;
            var reselected = b.ResumeTestSessionWithReselect(other, old);
            Assert.Equal(new object[] { old, 0, a.TestSession.UsedTimeLength }, new object[] { reselected.TestPaper.ReferTestPaper, reselected.TestPaper.Replys.Count, reselected.UsedTimeLength });
        }

        // Replies, page times and used time reach the server while testing.
        [Fact]
        public void Testing_CommitsRepliesPageTimesAndUsedTime()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var engine = kit.StartNew();
            using (var browser = new PaperPageWebkit())
            {
                engine.Browser = browser;
                engine.GoToInteraction(engine.MinInteractionViewSeq);
                engine.Paper.Interactions["INT-02"].SetReply("3", ReplyStatusEnum.Replied, CheckStatusEnum.NotChecked, null);
                Thread.Sleep(1100);
                engine.GoToNextPage();
                engine.LeaveCurrentPageBeforeWebkitDisposed();
            }
            engine.StopTimer();
            string sid = engine.TestSession.TestPaperSid;
            Assert.Equal("3", kit.State.Replies[sid]["INT-02"].ReplyText);
            Assert.True(kit.State.PageActions[sid][1].Duration >= 1);
            Assert.True(engine.TestSession.UsedTimeLength >= 1);
            Assert.Equal(engine.TestSession.UsedTimeLength, kit.State.Sessions[engine.TestSession.LoginToken].UsedTimeLength);
        }

        // Time added by the invigilator goes to the server; time added on the server arrives by push.
        [Fact]
        public void AddedTime_FromTheInvigilatorAndTheServer()
        {
            var engine = kit.StartNew();
            engine.AddTimeLength(300);
            Assert.Equal(300, kit.State.Sessions[engine.TestSession.LoginToken].AddedTimeLength);
            Assert.Equal(30 * 60 + 300, engine.TestClock.TotalLength);

            for (int i = 0; i < 100 && !kit.State.IsPushConnected(engine.TestSession.LoginToken); i++) Thread.Sleep(50);
            Assert.Equal("已推送", kit.Host.Command("AddTime " + ServerKit.Code + " 120"));
            for (int i = 0; i < 100 && engine.TestClock.TotalLength != 30 * 60 + 420; i++) Thread.Sleep(50);
            Assert.Equal(30 * 60 + 420, engine.TestClock.TotalLength);
        }

        // The seat number by the server's mode.
        [Fact]
        public void SeatNumber_FollowsTheServersMode()
        {
            kit.State.SeatBindings.Add(new SeatBinding { Host = WinHost.GetHostName(), Ip = WinHost.GetIPv4(), Mac = WinHost.GetMAC(), Seat = "B7" });
            var expected = new Dictionary<SeatNumberModeEnum, string>
            {
                { SeatNumberModeEnum.Manual, null }, { SeatNumberModeEnum.MAC, "2" }, { SeatNumberModeEnum.IP, WinHost.GetIPv4().Split('.')[3] },
                { SeatNumberModeEnum.ComputerName, Environment.MachineName },
                { SeatNumberModeEnum.ComputerNameNumber, SYNETOR.CBT.Core.DomainService.SeatNumberService.GetSeatFromComputerNameNumber(Environment.MachineName) },
                { SeatNumberModeEnum.CandidateTest, "1" }, { SeatNumberModeEnum.RelateTable, "B7" }
            };
            foreach (var mode in expected.Keys)
            {
                kit.State.Settings["SeatNumberMode"] = ((int)mode).ToString();
                var c = kit.Client();
                ServerKit.Login(c);
                Assert.Equal(expected[mode], c.GetInstance<TestEngine>().GetSeatNumber());
            }
            Assert.Equal("2", kit.State.SeatsByMac[WinHost.GetMAC()]);
        }

        // Auto replies from the server's samples, marked locally on commit (rules and programming
        // questions) as the samples expect, uploaded, and the session closed.
        [Fact]
        public void AutoReplies_MarkedOnCommit_AndTheSessionClosed()
        {
            var engine = kit.StartNew();
            Assert.NotNull(engine.Paper.Interactions["INT-01"].AdaptiveParameter);
            engine.CreateAutoTestReply();
            Assert.Contains("i <= 10", File.ReadAllText(Path.Combine(engine.Paper.Interactions["INT-04"].ReplyDirectory, "prog.c")));
            Assert.Null(engine.CommitTest());

            string token = engine.TestSession.LoginToken;
            var replies = kit.State.Replies[engine.TestSession.TestPaperSid].Values.ToList();
            Assert.Equal(4, replies.Count);
            Assert.All(replies, x => Assert.Equal(x.ExpectScore, x.Score));
            Assert.Equal(TestSessionStatusEnum.Commit, kit.State.Sessions[token].Status);
            Assert.Equal(LoginSessionCloseMode.SelfClose, kit.State.Logins[token].CloseMode);
            Assert.Equal(engine.Paper.CalculateFullScore(), kit.State.FullScores[token]);
        }

        // A marking error (here a damaged scoring resource) leaves the session open until it is closed with that status.
        [Fact]
        public void CommitTest_MarkErrorClosesTheSessionWithThatStatus()
        {
            kit.Dispose(); // one exam server per process: the services' names are the process's
            using (var broken = new ServerKit(d =>
            {
                var p = Path.Combine(d, "papers", "PAPER-C-01");
                File.WriteAllText(Path.Combine(p, "resources", "RES-BAD.zip"), "damaged");
                File.WriteAllText(Path.Combine(p, "paper.json"), File.ReadAllText(Path.Combine(p, "paper.json")).Replace("\"ResourceList\": [ {",
                    "\"ResourceList\": [ { \"Sid\": \"RES-BAD\", \"TargetSid\": \"MS-03\", \"ResourceType\": \"MarkFile\", \"FileExt\": \".zip\" }, {"));
            }))
            {
                var engine = broken.StartNew();
                Assert.IsType<System.IO.InvalidDataException>(engine.CommitTest());
                string token = engine.TestSession.LoginToken;
                Assert.Equal(TestSessionStatusEnum.Testing, broken.State.Sessions[token].Status);
                Assert.Equal(4, broken.State.Replies[engine.TestSession.TestPaperSid].Count);

                engine.CloseTestSessionOnMarkError();
                Assert.Equal(TestSessionStatusEnum.ServerMarkingError, broken.State.Sessions[token].Status);
                Assert.Equal(LoginSessionCloseMode.SelfClose, broken.State.Logins[token].CloseMode);
            }
        }

        // A question's material restored to a temporary folder; the question of a file-operation type found.
        [Fact]
        public void RestoreMaterial_AndFindTheProgrammingQuestion()
        {
            var engine = kit.StartNew();
            var temp = engine.RestoreMaterialFile();
            Assert.Contains("i < 10", File.ReadAllText(Path.Combine(temp, "4", "prog.c")));
            Assert.Equal(ServerKit.Code, SettingEncryptor.Decrypt(OpenXMLPkgSignService.GetSign(Path.Combine(temp, "4", "说明.docx"))));
            Directory.Delete(temp, true);
            Assert.Equal("INT-04", engine.FindInteraction(FileOperationType.Programming).Sid);
            Assert.ThrowsAny<Exception>(() => engine.FindInteraction(FileOperationType.Word));
        }

        /// <summary>The smallest Office package the signing accepts.</summary>
        static void Docx(string path)
        {
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                foreach (var part in new[] { "[Content_Types].xml|<Types xmlns='http://schemas.openxmlformats.org/package/2006/content-types'/>",
                    "_rels/.rels|<Relationships xmlns='http://schemas.openxmlformats.org/package/2006/relationships'/>" })
                    using (var w = new StreamWriter(zip.CreateEntry(part.Split('|')[0]).Open()))
                        w.Write(part.Split('|')[1]);
            }
        }
    }
}
