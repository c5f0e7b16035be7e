// Stand-in for the question bank's domain model (SYNETOR.QB.DomainModel): concrete interactions and sub items, page timers, adaptive data, feedback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using SYNETOR.QB.DomainModel.Entity;
using SYNETOR.QB.DomainModel.Mark;

namespace SYNETOR.QB.DomainModel
{
    /// <summary>分段计时：页面 MinPageSeq..MaxPageSeq（含两端）的停留时间（秒）</summary>
    [Serializable]
    public class PaperPageTimer
    {
        public int Seq { get; set; }
        public string Name { get; set; }
        public int MinPageSeq { get; set; }
        public int MaxPageSeq { get; set; }
        public int MinTime { get; set; }
        public int MaxTime { get; set; }
    }

    public interface IAdaptiveParameter
    {
        string ConvertToString();
    }

    /// <summary>
    /// 选项顺序：Order[i] 是显示在第 i 位的原选项序号（从 0 起）。作答里的选项字母 A、B… 在原顺序和显示顺序之间换算。
    /// 字符串形式如 "2,0,1"。
    /// </summary>
    [Serializable]
    public class OrderAdaptiveParameter : IAdaptiveParameter
    {
        public List<int> Order { get; set; } = new List<int>();

        /// <summary>原顺序的作答 → 显示顺序的作答</summary>
        public string TransString(string text)
        {
            return Map(text, k => Order.IndexOf(k));
        }

        /// <summary>显示顺序的作答 → 原顺序的作答</summary>
        public string RestoreString(string text)
        {
            return Map(text, i => Order[i]);
        }

        public string ConvertToString()
        {
            return string.Join(",", Order);
        }

        public static OrderAdaptiveParameter Parse(string text)
        {
            return new OrderAdaptiveParameter { Order = text.Split(',').Select(x => int.Parse(x.Trim())).ToList() };
        }

        string Map(string text, Func<int, int> map)
        {
            if (text == null) return null;
            var sb = new StringBuilder(text);
            for (int i = 0; i < sb.Length; i++)
            {
                int k = char.ToUpperInvariant(sb[i]) - 'A';
                if (k >= 0 && k < Order.Count) sb[i] = (char)('A' + map(k));
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// 试卷的自适应数据。PartsAdaptiveData：部分 Sid → 块 Sid 的顺序；SectionsAdaptiveData：块 Sid → 试题 Sid 的顺序；
    /// ItemsAdaptiveData：交互 Sid → 交互的参数（OrderAdaptiveParameter 的字符串形式）。
    /// </summary>
    [Serializable]
    public class PaperAdaptiveData
    {
        public Dictionary<string, List<string>> PartsAdaptiveData { get; set; } = new Dictionary<string, List<string>>();
        public Dictionary<string, List<string>> SectionsAdaptiveData { get; set; } = new Dictionary<string, List<string>>();
        public Dictionary<string, List<string>> ItemsAdaptiveData { get; set; } = new Dictionary<string, List<string>>();

        /// <summary>交互 Sid → 交互的参数</summary>
        public Dictionary<string, List<IAdaptiveParameter>> GetItemsAdaptiveParameter()
        {
            return (ItemsAdaptiveData ?? new Dictionary<string, List<string>>())
                .ToDictionary(x => x.Key, x => x.Value.Select(y => (IAdaptiveParameter)OrderAdaptiveParameter.Parse(y)).ToList());
        }
    }

    /// <summary>判卷反馈，MarkReturnCode 为 0 表示正常判卷</summary>
    [Serializable]
    public class ScoreFeedBack
    {
        public float Score { get; set; }
        public string MarkDescription { get; set; }
        public int MarkReturnCode { get; set; }
    }

    [Serializable]
    public class ConcreteSubItem
    {
    }

    [Serializable]
    public class SubItemFileOperation : ConcreteSubItem
    {
        public SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData.FileOperationType FileOperationType { get; set; }
    }

    [Serializable]
    public abstract class ConcreteInteraction
    {
        public abstract InteractionType InteractionType { get; }

        /// <summary>判卷标准（客户端装配，不随 JSON 保存）</summary>
        [IgnoreDataMember]
        public IMarkStandard MarkStandard { get; set; }

        internal Interaction Owner { get; set; }

        /// <summary>按判卷规则生成参考作答（规则的第一个答案），没有时为 null</summary>
        public virtual string GenerateReplySample()
        {
            var rules = MarkStandard as RulesMarkStandard<ScoreFeedBack>;
            var rule = rules == null || Owner == null ? null : rules.Rules.FirstOrDefault(x => x.InteractionSeq == Owner.SeqInItem);
            return rule == null || rule.Keys == null ? null : rule.Keys.FirstOrDefault();
        }

        public virtual IInteractionReply CreateReply(string replyText)
        {
            return new InteractionTextReply(replyText);
        }
    }

    [Serializable]
    public class InteractionText : ConcreteInteraction
    {
        public override InteractionType InteractionType { get { return InteractionType.Text; } }
    }

    /// <summary>选择题：作答是选项字母</summary>
    [Serializable]
    public class InteractionChoice : ConcreteInteraction
    {
        public override InteractionType InteractionType { get { return InteractionType.Choice; } }
        public List<string> Options { get; set; } = new List<string>();
    }

    /// <summary>
    /// 文件操作交互：作答是作答目录里的文件。InitializeState 记下素材准备好后的目录状态，之后与它不同才算作答。
    /// </summary>
    [Serializable]
    public class InteractionFileOperation : ConcreteInteraction
    {
        private string _initialState;

        public override InteractionType InteractionType { get { return InteractionType.FileOperation; } }

        /// <summary>文件多久（秒）不再变化后操作状态自动变为完成</summary>
        public int IdleSeconds { get; set; } = 300;

        /// <param name="keepExisting">已有初始状态时保留它</param>
        public void InitializeState(string replyDirectory, bool keepExisting)
        {
            if (keepExisting && _initialState != null) return;
            _initialState = Snapshot(replyDirectory);
        }

        /// <summary>目录与初始状态相同（未记初始状态时：目录为空或不存在）</summary>
        public bool IsEmpty(string replyDirectory)
        {
            return Snapshot(replyDirectory) == (_initialState ?? "");
        }

        public override string GenerateReplySample()
        {
            return null;
        }

        public override IInteractionReply CreateReply(string replyText)
        {
            return new InteractionFileOperationReply(this, replyText);
        }

        /// <summary>目录下每个文件和目录的相对路径、长度和修改时间</summary>
        internal static string Snapshot(string dir)
        {
            var di = new DirectoryInfo(dir ?? "");
            if (string.IsNullOrEmpty(dir) || !di.Exists) return "";
            var sb = new StringBuilder();
            foreach (var e in di.EnumerateFileSystemInfos("*", SearchOption.AllDirectories).OrderBy(x => x.FullName, StringComparer.Ordinal))
            {
                sb.Append(e.FullName.Substring(di.FullName.Length));
                var f = e as FileInfo;
                if (f != null) sb.Append('|').Append(f.Length).Append('|').Append(f.LastWriteTimeUtc.Ticks);
                sb.Append('\n');
            }
            return sb.ToString();
        }
    }
}
