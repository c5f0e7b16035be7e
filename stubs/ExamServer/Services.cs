// Stands in for the exam server's services (SYNETOR.CBT.Core.DomainService.Interface, the version and file services): each answers from ExamServerState.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using SYNETOR.CBT.Core.DomainModel;
using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.CBT.Core.DomainModel.Enum;
using SYNETOR.CBT.Core.DomainService.Interface;
using SYNETOR.CBT.Core.Thrift.Service.Client.Common;
using SYNETOR.QB.DomainModel;
using SYNETOR.QB.DomainModel.Entity;
using SYNETOR.QB.DomainModel.PaperBind;

namespace ExamServer
{
    /// <summary>
    /// 远程服务对象：常驻，结果都是副本
    /// </summary>
    public abstract class ServiceBase : MarshalByRefObject
    {
        protected readonly ExamServerState S;

        protected ServiceBase(ExamServerState state)
        {
            S = state;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public class SettingService : ServiceBase, ISettingService
    {
        public SettingService(ExamServerState state) : base(state) { }

        public NameValueCollection Values(List<string> keys)
        {
            var values = new NameValueCollection();
            foreach (var key in keys)
                values[key] = Value(key);
            return values;
        }

        public string Value(string key)
        {
            string value;
            lock (S.Sync)
                return S.Settings.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// 设置TestMode的数值，没有时为null
        /// </summary>
        public TestModeEnum? GetTestMode()
        {
            string value = Value("TestMode");
            return string.IsNullOrEmpty(value) ? (TestModeEnum?)null : (TestModeEnum)int.Parse(value);
        }

        public List<OrgLevelEnum> GetOrgLevelByPassword(string password)
        {
            List<OrgLevelEnum> levels;
            lock (S.Sync)
                return password != null && S.OrgPasswords.TryGetValue(password, out levels) ? levels.ToList() : new List<OrgLevelEnum>();
        }
    }

    public class CandidateService : ServiceBase, ICandidateService
    {
        public CandidateService(ExamServerState state) : base(state) { }

        public CandidateTest GetCandidateTest(string code)
        {
            CandidateRecord c;
            lock (S.Sync)
                return code != null && S.Candidates.TryGetValue(code, out c) ? ExamServerState.Copy(c.Test) : null;
        }

        /// <summary>
        /// 数据文件夹photos/下的照片
        /// </summary>
        public byte[] GetCandidatePhoto(string photo)
        {
            if (string.IsNullOrEmpty(photo) || photo != Path.GetFileName(photo)) return null;
            string path = Path.Combine(S.DataDir, "photos", photo);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }

    public class LoginService : ServiceBase, ILoginService
    {
        public LoginService(ExamServerState state) : base(state) { }

        /// <summary>
        /// 新的登录会话，Sid为新的登录令牌
        /// </summary>
        public LoginSession LoginByCandidateTestCode(LoginComputerInfo info, string candidateTestCode)
        {
            lock (S.Sync)
            {
                if (candidateTestCode == null || !S.Candidates.ContainsKey(candidateTestCode))
                    throw new Exception("考生不存在：" + candidateTestCode);
                var session = new LoginSession
                {
                    Sid = Guid.NewGuid().ToString("N"), AccountCode = candidateTestCode, ClientIp = info.ClientIp, ClientMac = info.ClientMac,
                    ClientName = info.ClientName, ServerIp = info.ServerIp, ServerName = Environment.MachineName, RsyncServer = info.RsyncServer, CreateTime = DateTime.Now
                };
                S.Logins[session.Sid] = new LoginRecord { Session = session, LastSignal = DateTime.Now };
                return ExamServerState.Copy(session);
            }
        }

        public void UpdateSignalTime(string loginToken)
        {
            lock (S.Sync)
                S.Login(loginToken).LastSignal = DateTime.Now;
        }

        public void Logout(string loginToken, LoginSessionCloseMode closeMode)
        {
            lock (S.Sync)
                S.Login(loginToken).CloseMode = closeMode;
        }
    }

    public class TestSessionService : ServiceBase, ITestSessionService
    {
        public TestSessionService(ExamServerState state) : base(state) { }

        public TestSession CurrentTestSession(string candidateTestCode)
        {
            string token;
            lock (S.Sync)
                return candidateTestCode != null && S.CurrentSessions.TryGetValue(candidateTestCode, out token) ? ExamServerState.Copy(S.Sessions[token]) : null;
        }

        public TestSession CreateNewTestSession(string loginToken, string paperSid, BindResult bindResult, string memo)
        {
            lock (S.Sync)
                return ExamServerState.Copy(NewSession(S.Login(loginToken), paperSid ?? (bindResult == null ? null : bindResult.PaperSid), bindResult, memo, null));
        }

        /// <summary>
        /// 新令牌接过旧会话（oldToken为空时为考生的当前会话）：同一考生试卷，带上已保存的作答、用时和延时
        /// </summary>
        public TestSession ResumeTestSession(string newLoginToken, string oldToken)
        {
            lock (S.Sync)
            {
                var login = S.Login(newLoginToken);
                string token = oldToken;
                if (token == null && !S.CurrentSessions.TryGetValue(login.Session.AccountCode, out token))
                    throw new Exception("没有可恢复的考试会话：" + login.Session.AccountCode);
                var ts = ExamServerState.Copy(S.Session(token));
                ts.LoginToken = login.Session.Sid;
                ts.LoginSession = login.Session;
                Dictionary<string, Reply> replies;
                ts.TestPaper.Replys = S.Replies.TryGetValue(ts.TestPaperSid, out replies) ? replies.Values.ToList() : new List<Reply>();
                S.Sessions[ts.LoginToken] = ts;
                S.CurrentSessions[ts.CandidateTestCode] = ts.LoginToken;
                return ExamServerState.Copy(ts);
            }
        }

        /// <summary>
        /// 换一份试卷继续考试（未指定时尽量不同于原试卷），用时和延时照旧
        /// </summary>
        public TestSession ResumeTestSessionWithReselect(string newLoginToken, string oldTestPaperSid, BindResult bindResult, string memo)
        {
            lock (S.Sync)
            {
                var old = S.Sessions.Values.FirstOrDefault(x => x.TestPaperSid == oldTestPaperSid);
                if (old == null)
                    throw new Exception("考生试卷不存在：" + oldTestPaperSid);
                return ExamServerState.Copy(NewSession(S.Login(newLoginToken), bindResult == null ? null : bindResult.PaperSid, bindResult, memo, old));
            }
        }

        TestSession NewSession(LoginRecord login, string paperSid, BindResult bindResult, string memo, TestSession old)
        {
            var c = S.Candidates[login.Session.AccountCode];
            if (paperSid == null)
            {
                var papers = c.Papers.Count > 0 ? c.Papers : S.Papers.Keys.ToList();
                var others = papers.Where(x => old == null || x != old.TestPaper.Paper.Sid).ToList();
                if (others.Count > 0) papers = others;
                paperSid = papers[S.Random.Next(papers.Count)];
            }
            Paper prototype;
            if (!S.Papers.TryGetValue(paperSid, out prototype))
                throw new Exception("试卷不存在：" + paperSid);
            var paper = ExamServerState.Copy(prototype);
            var adaptive = bindResult != null && bindResult.AdaptiveData != null ? bindResult.AdaptiveData : Adapt(paper);
            string sid = Guid.NewGuid().ToString("N");
            var ts = new TestSession
            {
                LoginToken = login.Session.Sid, CandidateTestCode = c.Test.Code, SubjectCode = c.SubjectCode, TestPaperSid = sid, Status = TestSessionStatusEnum.Created,
                LoginSession = login.Session,
                TestPaper = new TestPaper
                {
                    Sid = sid, Paper = paper, BindResult = bindResult ?? new BindResult { PaperSid = paperSid, AdaptiveData = adaptive }, AdaptiveResult = adaptive,
                    Memo = memo, CreateTime = DateTime.Now, Replys = new List<Reply>(), ReferTestPaper = old == null ? null : old.TestPaperSid
                }
            };
            if (old != null)
            {
                ts.UsedTimeLength = old.UsedTimeLength;
                ts.AddedTimeLength = old.AddedTimeLength;
                ts.TestBeginTime = old.TestBeginTime;
            }
            S.Sessions[ts.LoginToken] = ts;
            S.CurrentSessions[ts.CandidateTestCode] = ts.LoginToken;
            return ts;
        }

        /// <summary>
        /// 服务器选择的自适应数据：属性AdaptiveOrder为"1"的试题，其选择题的选项随机排序
        /// </summary>
        PaperAdaptiveData Adapt(Paper paper)
        {
            var data = new PaperAdaptiveData();
            foreach (var item in ExamServerState.Items(paper).Where(x => "1".Equals(x.StringValue("AdaptiveOrder"))))
                foreach (var i in item.SubItemList.SelectMany(x => x.InteractionList))
                {
                    var choice = i.ConcreteInteraction as InteractionChoice;
                    if (choice != null)
                        data.ItemsAdaptiveData[i.Sid] = new List<string> { string.Join(",", Enumerable.Range(0, choice.Options.Count).OrderBy(x => S.Random.Next())) };
                }
            return data;
        }

        /// <summary>
        /// 开始考试：状态为考试中，第一次开始时记下开始时间
        /// </summary>
        public TestSession StartTestSession(string loginToken)
        {
            lock (S.Sync)
            {
                var ts = S.Session(loginToken);
                S.Touch(loginToken);
                ts.Status = TestSessionStatusEnum.Testing;
                if (ts.TestBeginTime == null) ts.TestBeginTime = DateTime.Now;
                return new TestSession
                {
                    LoginToken = ts.LoginToken, CandidateTestCode = ts.CandidateTestCode, TestPaperSid = ts.TestPaperSid, Status = ts.Status,
                    TestBeginTime = ts.TestBeginTime, UsedTimeLength = ts.UsedTimeLength, AddedTimeLength = ts.AddedTimeLength
                };
            }
        }

        public void AddTime(string loginToken, int seconds, bool replace)
        {
            lock (S.Sync)
            {
                var ts = S.Session(loginToken);
                ts.AddedTimeLength = replace ? seconds : ts.AddedTimeLength + seconds;
            }
        }

        public void UpdateUsedTime(string loginToken, int usedSeconds)
        {
            lock (S.Sync)
            {
                S.Session(loginToken).UsedTimeLength = usedSeconds;
                S.Touch(loginToken);
            }
        }

        public void CloseTestSession(string loginToken, TestSessionStatusEnum status, float? fullScore)
        {
            lock (S.Sync)
            {
                S.Session(loginToken).Status = status;
                S.FullScores[loginToken] = fullScore;
            }
        }
    }

    public class AuthorizationTokenService : ServiceBase, IAuthorizationTokenService
    {
        public AuthorizationTokenService(ExamServerState state) : base(state) { }

        /// <summary>
        /// 二次登录：另一登录仍占有会话时拒绝；会话已开始为"1"（恢复），未开始或没有会话为"2"（重新开始），已结束的拒绝
        /// </summary>
        public KeyValuePair<bool, string> TakeAuthorization(string candidateTestCode, AuthorizationType type)
        {
            lock (S.Sync)
            {
                string token;
                if (!S.CurrentSessions.TryGetValue(candidateTestCode, out token))
                    return new KeyValuePair<bool, string>(true, "2");
                LoginRecord holder;
                var ts = S.Sessions[token];
                if (S.Logins.TryGetValue(token, out holder) && S.Holds(holder))
                    return new KeyValuePair<bool, string>(false, string.Empty);
                if (ts.Status == TestSessionStatusEnum.Created)
                    return new KeyValuePair<bool, string>(true, "2");
                if (ts.Status == TestSessionStatusEnum.Testing)
                    return new KeyValuePair<bool, string>(true, "1");
                return new KeyValuePair<bool, string>(false, string.Empty);
            }
        }
    }

    public class TestReplyService : ServiceBase, ITestReplyService
    {
        public TestReplyService(ExamServerState state) : base(state) { }

        public List<PageAction> GetPageActions(string testPaperSid)
        {
            Dictionary<int, PageAction> actions;
            lock (S.Sync)
                return S.PageActions.TryGetValue(testPaperSid, out actions) ? ExamServerState.Copy(actions.Values.OrderBy(x => x.PageSeq).ToList()) : new List<PageAction>();
        }

        /// <summary>
        /// 每页保留最后一次（Duration为累计值）
        /// </summary>
        public void SavePageActions(List<PageAction> pageActions)
        {
            lock (S.Sync)
                foreach (var a in ExamServerState.Copy(pageActions))
                    Get(S.PageActions, a.TestPaperSid)[a.PageSeq] = a;
        }

        /// <summary>
        /// 作答记在该登录的考生试卷下，每个交互保留最后一次
        /// </summary>
        public void SaveCandidateReply(List<Reply> replys, string loginToken)
        {
            lock (S.Sync)
            {
                var replies = Get(S.Replies, S.Session(loginToken).TestPaperSid);
                S.Touch(loginToken);
                foreach (var r in ExamServerState.Copy(replys))
                    replies[r.InteractionSid] = r;
            }
        }

        static V Get<V>(Dictionary<string, V> map, string key) where V : new()
        {
            V value;
            if (!map.TryGetValue(key, out value)) map[key] = value = new V();
            return value;
        }
    }

    public class TestLogService : ServiceBase, ITestLogService
    {
        public TestLogService(ExamServerState state) : base(state) { }

        public void Add(TestLog log)
        {
            lock (S.Sync)
                S.Logs.Add(log);
        }
    }

    public class SeatNumberService : ServiceBase, ISeatNumberService
    {
        public SeatNumberService(ExamServerState state) : base(state) { }

        /// <summary>
        /// MAC已有座位时照旧，否则分配下一个座位号
        /// </summary>
        public string GetAutoSeat(string mac)
        {
            if (string.IsNullOrEmpty(mac)) return null;
            lock (S.Sync)
            {
                string seat;
                if (!S.SeatsByMac.TryGetValue(mac, out seat))
                {
                    int n;
                    S.SeatsByMac[mac] = seat = (S.SeatsByMac.Values.Select(x => int.TryParse(x, out n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString();
                }
                return seat;
            }
        }

        public string GetBindSeat(Tuple<string, string, string> hostIpMac)
        {
            lock (S.Sync)
            {
                var b = S.SeatBindings.FirstOrDefault(x => string.Equals(x.Host, hostIpMac.Item1, StringComparison.OrdinalIgnoreCase) && x.Ip == hostIpMac.Item2
                    && string.Equals(x.Mac, hostIpMac.Item3, StringComparison.OrdinalIgnoreCase));
                return b == null ? null : b.Seat;
            }
        }
    }

    public class AutoTestService : ServiceBase, IAutoTestService
    {
        public AutoTestService(ExamServerState state) : base(state) { }

        public Dictionary<string, ReplySample> GetRandomReplySample(IEnumerable<string> markStandardSids)
        {
            var result = new Dictionary<string, ReplySample>();
            lock (S.Sync)
                foreach (var sid in markStandardSids.Distinct())
                {
                    List<ReplySample> samples;
                    if (S.ReplySamples.TryGetValue(sid, out samples) && samples.Count > 0)
                        result[sid] = ExamServerState.Copy(samples[S.Random.Next(samples.Count)]);
                }
            return result;
        }
    }

    public class VersionService : ServiceBase, IVersionService
    {
        public VersionService(ExamServerState state) : base(state) { }

        public AppVersionRequirement GetVersionRequirement()
        {
            return ExamServerState.Copy(S.Version);
        }
    }

    /// <summary>
    /// 数据文件夹installer/程序类型/下最新的安装包；路径相对数据文件夹
    /// </summary>
    public class FileService : ServiceBase, IFileTransportService
    {
        public FileService(ExamServerState state) : base(state) { }

        public string GetFilePathInServer(ClientAppType type)
        {
            var dir = new DirectoryInfo(Path.Combine(S.DataDir, "installer", type.ToString()));
            var file = dir.Exists ? dir.GetFiles().OrderByDescending(x => x.LastWriteTimeUtc).FirstOrDefault() : null;
            return file == null ? null : file.FullName.Substring(S.DataDir.Length + 1);
        }

        public long GetFileLength(string remotePath)
        {
            return new FileInfo(Resolve(remotePath)).Length;
        }

        public byte[] ReadFile(string remotePath, long offset, int count)
        {
            using (var f = File.OpenRead(Resolve(remotePath)))
            {
                f.Position = Math.Min(offset, f.Length);
                var buffer = new byte[Math.Min(count, f.Length - f.Position)];
                int read = 0;
                while (read < buffer.Length)
                    read += f.Read(buffer, read, buffer.Length - read);
                return buffer;
            }
        }

        string Resolve(string remotePath)
        {
            string path = Path.GetFullPath(Path.Combine(S.DataDir, remotePath.Replace('\\', '/')));
            if (!path.StartsWith(S.DataDir + Path.DirectorySeparatorChar))
                throw new Exception("不是服务器文件：" + remotePath);
            return path;
        }
    }
}
