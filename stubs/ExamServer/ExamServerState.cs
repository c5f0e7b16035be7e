// Stands in for the exam server's store (the exam server is not rebuilt): the state the client's calls need, loaded from the data folder and kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SYNETOR.CBT.Core.DomainModel;
using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.QB.DomainModel;
using SYNETOR.QB.DomainModel.Entity;
using SYNETOR.QB.DomainModel.Mark;

namespace ExamServer
{
    /// <summary>
    /// 座位对照表的一行：计算机名、IP、MAC对应的座位号
    /// </summary>
    public class SeatBinding
    {
        public string Host;
        public string Ip;
        public string Mac;
        public string Seat;
    }

    /// <summary>
    /// 考生考试，及其科目和可抽的试卷
    /// </summary>
    public class CandidateRecord
    {
        public CandidateTest Test;
        public string SubjectCode;
        public List<string> Papers = new List<string>();
    }

    /// <summary>
    /// 登录会话，及其最后信号时间和关闭方式
    /// </summary>
    public class LoginRecord
    {
        public LoginSession Session;
        public DateTime LastSignal;
        public LoginSessionCloseMode? CloseMode;
    }

    /// <summary>
    /// 考试服务器的数据。从数据文件夹读入：settings.json（设置、组织密码、版本要求、座位）、candidates.json、photos/、
    /// papers/*/（paper.json，resources/下按资源Sid的文件夹（打成zip）或Sid+扩展名的文件，samples.json及samples/下按样例Sid的答案文件夹）。
    /// </summary>
    public class ExamServerState
    {
        static ILog _log = LogManager.GetLogger(typeof(ExamServerState));

        public readonly object Sync = new object();
        public readonly Random Random = new Random();
        public readonly string DataDir;

        public Dictionary<string, string> Settings = new Dictionary<string, string>();
        /// <summary>
        /// 密码 → 组织级别
        /// </summary>
        public Dictionary<string, List<OrgLevelEnum>> OrgPasswords = new Dictionary<string, List<OrgLevelEnum>>();
        public AppVersionRequirement Version = new AppVersionRequirement();
        /// <summary>
        /// 已分配的自动座位：MAC → 座位号
        /// </summary>
        public Dictionary<string, string> SeatsByMac = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public List<SeatBinding> SeatBindings = new List<SeatBinding>();
        /// <summary>
        /// 登录这么久没有信号（且推送连接已断）即不再占有考试会话
        /// </summary>
        public TimeSpan SignalTimeout = TimeSpan.FromMinutes(3);

        public readonly Dictionary<string, CandidateRecord> Candidates = new Dictionary<string, CandidateRecord>();
        /// <summary>
        /// 试卷原件，按Sid；会话拿到的是副本
        /// </summary>
        public readonly Dictionary<string, Paper> Papers = new Dictionary<string, Paper>();
        /// <summary>
        /// 评分标准Sid → 作答样例
        /// </summary>
        public readonly Dictionary<string, List<ReplySample>> ReplySamples = new Dictionary<string, List<ReplySample>>();

        public readonly Dictionary<string, LoginRecord> Logins = new Dictionary<string, LoginRecord>();
        /// <summary>
        /// 登录令牌 → 考试会话
        /// </summary>
        public readonly Dictionary<string, TestSession> Sessions = new Dictionary<string, TestSession>();
        /// <summary>
        /// 考生代码 → 当前考试会话的登录令牌
        /// </summary>
        public readonly Dictionary<string, string> CurrentSessions = new Dictionary<string, string>();
        /// <summary>
        /// 考生试卷Sid → 交互Sid → 最后提交的作答
        /// </summary>
        public readonly Dictionary<string, Dictionary<string, Reply>> Replies = new Dictionary<string, Dictionary<string, Reply>>();
        /// <summary>
        /// 考生试卷Sid → 页序 → 页面停留
        /// </summary>
        public readonly Dictionary<string, Dictionary<int, PageAction>> PageActions = new Dictionary<string, Dictionary<int, PageAction>>();
        public readonly List<TestLog> Logs = new List<TestLog>();
        /// <summary>
        /// 登录令牌 → 关闭会话时的试卷满分
        /// </summary>
        public readonly Dictionary<string, float?> FullScores = new Dictionary<string, float?>();
        readonly Dictionary<string, StreamWriter> _pushes = new Dictionary<string, StreamWriter>();

        static readonly JsonSerializerSettings PaperJson = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = new ShortTypeNames() };

        public ExamServerState(string dataDir)
        {
            DataDir = Path.GetFullPath(dataDir);
            JsonConvert.PopulateObject(File.ReadAllText(Path.Combine(DataDir, "settings.json")), this);
            foreach (var c in JsonConvert.DeserializeObject<List<CandidateRecord>>(File.ReadAllText(Path.Combine(DataDir, "candidates.json"))))
                Candidates[c.Test.Code] = c;
            foreach (var dir in Directory.GetDirectories(Path.Combine(DataDir, "papers")))
                LoadPaper(dir);
            _log.InfoFormat("数据：{0}个考生，试卷{1}", Candidates.Count, string.Join(",", Papers.Keys));
        }

        void LoadPaper(string dir)
        {
            var paper = JsonConvert.DeserializeObject<Paper>(File.ReadAllText(Path.Combine(dir, "paper.json")), PaperJson);
            foreach (var r in paper.ResourceList.Concat(Items(paper).SelectMany(x => x.ResourceList)).Where(x => x.ResourceDataObj == null))
            {
                string path = Path.Combine(dir, "resources", r.Sid);
                r.ResourceDataObj = new ResourceData { Data = Directory.Exists(path) ? Zip(path) : File.ReadAllBytes(path + r.FileExt) };
            }
            Papers[paper.Sid] = paper;
            string samples = Path.Combine(dir, "samples.json");
            if (!File.Exists(samples)) return;
            foreach (var kv in JsonConvert.DeserializeObject<Dictionary<string, List<ReplySample>>>(File.ReadAllText(samples)))
            {
                foreach (var s in kv.Value.Where(x => Directory.Exists(Path.Combine(dir, "samples", x.Sid))))
                    s.Attach = new ReplySampleAttach { Data = Zip(Path.Combine(dir, "samples", s.Sid)) };
                ReplySamples[kv.Key] = kv.Value;
            }
        }

        public static IEnumerable<Item> Items(Paper paper)
        {
            return paper.Parts.SelectMany(x => x.SectionParts).SelectMany(x => x.SetParts).SelectMany(x => x.ItemHolders).Select(x => x.BoundedItem);
        }

        /// <summary>
        /// 文件夹打成zip（条目名用'/'）
        /// </summary>
        public static byte[] Zip(string dir)
        {
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
                    foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
                        using (var s = zip.CreateEntry(f.Substring(dir.Length + 1).Replace('\\', '/')).Open())
                        {
                            var bytes = File.ReadAllBytes(f);
                            s.Write(bytes, 0, bytes.Length);
                        }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 深拷贝（二进制序列化，同远程调用）：客户端在本进程调用时也改不到服务器的数据
        /// </summary>
        public static T Copy<T>(T value)
        {
            if (value == null) return value;
            var f = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                f.Serialize(ms, value);
                ms.Position = 0;
                return (T)f.Deserialize(ms);
            }
        }

        public LoginRecord Login(string token)
        {
            LoginRecord l;
            if (token == null || !Logins.TryGetValue(token, out l))
                throw new Exception("登录会话不存在：" + token);
            return l;
        }

        public TestSession Session(string token)
        {
            TestSession ts;
            if (token == null || !Sessions.TryGetValue(token, out ts))
                throw new Exception("考试会话不存在：" + token);
            return ts;
        }

        /// <summary>
        /// 带令牌的调用即为该登录的信号
        /// </summary>
        public void Touch(string token)
        {
            LoginRecord l;
            if (token != null && Logins.TryGetValue(token, out l)) l.LastSignal = DateTime.Now;
        }

        /// <summary>
        /// 该登录仍占有其考试会话：未退出，且推送连接在或信号未超时
        /// </summary>
        public bool Holds(LoginRecord l)
        {
            return l.CloseMode == null && (IsPushConnected(l.Session.Sid) || DateTime.Now - l.LastSignal < SignalTimeout);
        }

        public bool IsPushConnected(string token)
        {
            lock (Sync)
                return _pushes.ContainsKey(token);
        }

        /// <summary>
        /// 客户端的推送连接：第一行是登录令牌，连接断开时该登录不再有信号
        /// </summary>
        public void AcceptPush(TcpClient client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.UTF8);
            string token = reader.ReadLine();
            if (token == null) { client.Close(); return; }
            var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            lock (Sync) _pushes[token] = writer;
            _log.Info("推送连接：" + token);
            try
            {
                while (reader.ReadLine() != null) { }
            }
            catch (IOException) { }
            lock (Sync)
            {
                StreamWriter w;
                if (_pushes.TryGetValue(token, out w) && w == writer) _pushes.Remove(token);
                LoginRecord l;
                if (Logins.TryGetValue(token, out l)) l.LastSignal = DateTime.MinValue;
            }
            client.Close();
        }

        /// <summary>
        /// 向登录推送一行命令，没有推送连接时返回false
        /// </summary>
        public bool Push(string token, string command)
        {
            lock (Sync)
            {
                StreamWriter w;
                if (token == null || !_pushes.TryGetValue(token, out w)) return false;
                try { w.WriteLine(command); return true; }
                catch (IOException) { return false; }
            }
        }

        /// <summary>
        /// paper.json里多态成员的"$type"写类名，如"InteractionChoice"、"RulesMarkStandard"
        /// </summary>
        class ShortTypeNames : ISerializationBinder
        {
            static readonly Dictionary<string, Type> Types = new[] { typeof(InteractionText), typeof(InteractionChoice), typeof(InteractionFileOperation),
                typeof(SubItemFileOperation), typeof(FileOperationMarkStandard), typeof(RulesMarkStandard<ScoreFeedBack>) }.ToDictionary(x => x.Name.Split('`')[0]);

            public Type BindToType(string assemblyName, string typeName)
            {
                return Types[typeName];
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType.Name.Split('`')[0];
            }
        }
    }
}
