// Stand-in for the question bank's marking model (SYNETOR.QB.DomainModel.Mark): mark standards, replies; programming questions are scored by part 002.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using SYNETOR.QB.DomainModel.Entity;
using SYNETOR.QB.FileOperationItem.Mark.Interface;
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;
using TALVEVEX.DorsaLin.Programming.XmlParseOfProg;
using TALVEVEX.DorsaLin.Welsavio12Quest;

namespace SYNETOR.QB.DomainModel.Mark
{
    public interface IMarkStandard
    {
        MarkStandardType MarkStandardType { get; }
    }

    public enum MarkTypeEnum { Auto, Click }

    [Serializable]
    public class FileOperationMarkOption
    {
        /// <summary>0：判卷出错时抛出异常；其他：出错的判卷得 0 分，错误写入说明</summary>
        public int IgnoreErrors { get; set; }
    }

    /// <summary>一个交互的判卷规则：作答与 Keys 中任一个相同即得 Points 分（去掉首尾空白比较）</summary>
    [Serializable]
    public class MarkRule
    {
        /// <summary>交互的 SeqInItem</summary>
        public int InteractionSeq { get; set; }
        public List<string> Keys { get; set; } = new List<string>();
        public float Points { get; set; }
        public bool IgnoreCase { get; set; }
        /// <summary>不计字符顺序（多选题）</summary>
        public bool IgnoreOrder { get; set; }

        public bool IsMatch(string answer)
        {
            if (answer == null || Keys == null) return false;
            var a = Normalize(answer);
            return Keys.Any(x => x != null && string.Equals(Normalize(x), a, IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
        }

        string Normalize(string text)
        {
            text = text.Trim();
            return IgnoreOrder ? new string(text.OrderBy(x => IgnoreCase ? char.ToUpperInvariant(x) : x).ToArray()) : text;
        }
    }

    /// <summary>规则判卷：作答按交互的 SeqInItem 顺序与 Rules 一一对应</summary>
    [Serializable]
    public class RulesMarkStandard<T> : IMarkStandard where T : ScoreFeedBack, new()
    {
        public MarkStandardType MarkStandardType { get { return MarkStandardType.Rules; } }
        public List<MarkRule> Rules { get; set; } = new List<MarkRule>();

        public T Mark(List<object> answers)
        {
            var rules = Rules.OrderBy(x => x.InteractionSeq).ToList();
            float score = 0;
            var desc = new List<string>();
            for (int i = 0; i < rules.Count; i++)
            {
                bool ok = rules[i].IsMatch(i < answers.Count ? answers[i] as string : null);
                if (ok) score += rules[i].Points;
                desc.Add(string.Format("{0}:{1}", i + 1, ok ? "对" : "错"));
            }
            return new T { Score = score, MarkDescription = string.Join(";", desc), MarkReturnCode = 0 };
        }
    }

    /// <summary>
    /// 文件操作判卷：有 ScoreXml 的是程序设计题，由 002 按评分 XML 评考生目录，得分 = 满分 × 通过的得分点 / 得分点数；
    /// 没有的按 DetermineFiles 中存在的比例给分。DetermineFiles 里以 \ 或 / 结尾的是目录。
    /// </summary>
    [Serializable]
    public class FileOperationMarkStandard : IMarkStandard
    {
        [NonSerialized]
        private Quest _quest;
        private string _scoringResourcePath;

        public MarkStandardType MarkStandardType { get { return MarkStandardType.FileOperation; } }
        /// <summary>程序设计题的评分 XML（002 的格式）</summary>
        public string ScoreXml { get; set; }
        public float FullPoints { get; set; }
        public List<string> DetermineFiles { get; set; } = new List<string>();
        public MarkTypeEnum MarkType { get; private set; }

        /// <summary>判卷资源（ItemMarkStandard.SetResources 设置）</summary>
        internal List<ItemResource> Resources { get; set; }

        /// <summary>准备判卷：解析评分 XML。scoringResourcePath 为 null 时判卷时从判卷资源临时释放。</summary>
        public void InitializeMarkTool(string scoringResourcePath, MarkTypeEnum markType)
        {
            _scoringResourcePath = scoringResourcePath;
            MarkType = markType;
            _quest = null;
            GetQuest();
        }

        /// <summary>判卷前必须存在的文件：DetermineFiles，加上评分 XML 各得分组的 DetermineFile（为空时用 FileName）。每次返回新对象。</summary>
        public IEnumerable<DetermineFileEntry> GetMarkDetermineFiles()
        {
            var names = (DetermineFiles ?? new List<string>()).ToList();
            var quest = GetQuest();
            if (quest != null)
                names.AddRange(quest.SpGroupLst.Select(x => string.IsNullOrEmpty(x.DetermineFile) ? x.FileName : x.DetermineFile).Where(x => !string.IsNullOrEmpty(x)));
            return names.Distinct(StringComparer.OrdinalIgnoreCase).Select(x => new DetermineFileEntry
            {
                FullName = x.TrimEnd('\\', '/'),
                FileEntryType = x.EndsWith("\\") || x.EndsWith("/") ? DetermineFileEntry.EntryType.Directory : DetermineFileEntry.EntryType.File
            }).ToList();
        }

        public ScoreFeedBack Mark(string directory, FileOperationMarkOption option, IProgress<string> progress, CancellationTokenSource cts)
        {
            var token = cts == null ? CancellationToken.None : cts.Token;
            token.ThrowIfCancellationRequested();
            int passed = 0, total = 0;
            var desc = new StringBuilder();
            try
            {
                var quest = GetQuest();
                if (quest == null)
                {
                    foreach (var f in GetMarkDetermineFiles())
                    {
                        var path = Path.Combine(directory, f.FullName);
                        bool ok = f.FileEntryType == DetermineFileEntry.EntryType.Directory ? Directory.Exists(path) : File.Exists(path);
                        Report(ok, ref passed, ref total, f.FullName + (ok ? " 存在" : " 缺失"), desc, progress);
                    }
                }
                else
                {
                    string tempPath = null;
                    var resourcePath = _scoringResourcePath ?? (tempPath = ExtractResources());
                    try
                    {
                        foreach (var r in quest.Score(directory, resourcePath))
                        {
                            token.ThrowIfCancellationRequested();
                            Report(r.Passed, ref passed, ref total, string.Format("得分点{0}:{1} {2}", total + 1, r.Passed ? "通过" : "未通过", r.Description), desc, progress);
                        }
                    }
                    finally
                    {
                        if (tempPath != null) Directory.Delete(tempPath, true);
                    }
                }
            }
            catch (Exception ex) when (option != null && option.IgnoreErrors != 0 && !(ex is OperationCanceledException))
            {
                return new ScoreFeedBack { Score = 0, MarkDescription = ex.Message, MarkReturnCode = 1 };
            }
            return new ScoreFeedBack { Score = total == 0 ? 0 : FullPoints * passed / total, MarkDescription = desc.ToString(), MarkReturnCode = 0 };
        }

        static void Report(bool ok, ref int passed, ref int total, string line, StringBuilder desc, IProgress<string> progress)
        {
            total++;
            if (ok) passed++;
            desc.AppendLine(line);
            if (progress != null) progress.Report(line);
        }

        Quest GetQuest()
        {
            if (_quest == null && !string.IsNullOrEmpty(ScoreXml))
            {
                var doc = new XmlDocument();
                doc.LoadXml(ScoreXml);
                _quest = new ProgParseQuestScoreXml().ParseXml(doc);
            }
            return _quest;
        }

        /// <summary>把判卷资源释放到临时目录：zip 解开，其他按 Sid+FileExt 保存</summary>
        string ExtractResources()
        {
            var dir = Path.Combine(Path.GetTempPath(), "QBMark", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (var r in Resources ?? new List<ItemResource>())
            {
                if (string.Equals(r.FileExt, ".zip", StringComparison.OrdinalIgnoreCase))
                    r.ResourceDataObj.ExtractToPath(dir, MaterialExtractOption.None);
                else
                    r.ResourceDataObj.SaveDataToFile(Path.Combine(dir, r.Sid + r.FileExt));
            }
            return dir;
        }
    }

    public interface IInteractionReply
    {
        string Data { get; }
        bool IsEmpty();
    }

    [Serializable]
    public class InteractionTextReply : IInteractionReply
    {
        public InteractionTextReply(string data)
        {
            Data = data;
        }

        public string Data { get; private set; }

        public bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(Data);
        }
    }

    public enum FileOperationStatus { NotStarted, Operating, Done }

    /// <summary>文件操作的状态：目录有变化即为 Operating，空闲 IdleSeconds 后为 Done</summary>
    [Serializable]
    public class FileOperationState
    {
        internal string Snapshot;
        public FileOperationStatus Status { get; set; }
        public DateTime LastChangeTime { get; set; }

        /// <summary>每项一行（key=value），以换行结尾</summary>
        public string ConvertToString()
        {
            return string.Format("Status={0}\r\nLastChangeTime={1:yyyy-MM-dd HH:mm:ss}\r\n", Status, LastChangeTime);
        }
    }

    /// <summary>文件操作的作答：作答目录</summary>
    [Serializable]
    public class InteractionFileOperationReply : IInteractionReply
    {
        private readonly InteractionFileOperation _interaction;

        public InteractionFileOperationReply(InteractionFileOperation interaction, string directory)
        {
            _interaction = interaction;
            Directory = directory;
        }

        public string Directory { get; private set; }
        public string Data { get { return Directory; } }
        public FileOperationState State { get; private set; }

        public bool IsEmpty()
        {
            return _interaction.IsEmpty(Directory);
        }

        /// <summary>刷新操作状态，有变化时返回 true</summary>
        public bool UpdateReplyState()
        {
            var snapshot = InteractionFileOperation.Snapshot(Directory);
            var now = DateTime.Now;
            if (State == null)
            {
                State = new FileOperationState { Snapshot = snapshot, LastChangeTime = now, Status = IsEmpty() ? FileOperationStatus.NotStarted : FileOperationStatus.Operating };
                return true;
            }
            if (snapshot != State.Snapshot)
            {
                State.Snapshot = snapshot;
                State.LastChangeTime = now;
                State.Status = FileOperationStatus.Operating;
                return true;
            }
            if (State.Status == FileOperationStatus.Operating && (now - State.LastChangeTime).TotalSeconds >= _interaction.IdleSeconds)
            {
                State.Status = FileOperationStatus.Done;
                return true;
            }
            return false;
        }
    }
}
